// Substituto do host Android para rodar aqui: não é o Android.
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace Microsoft.Maui;

// O processo do app: cria a Application, que monta o MauiApp.
public abstract class MauiApplication
{
    protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
    {
    }

    public static MauiApplication Current { get; private set; }

    public IApplication Application { get; private set; }

    internal IMauiContext MauiContext { get; private set; }

    protected abstract MauiApp CreateMauiApp();

    public virtual void OnCreate()
    {
        Current = this;
        var mauiApp = CreateMauiApp();
        MauiContext = new MauiContext(mauiApp.Services);
        Application = mauiApp.Services.GetRequiredService<IApplication>();
    }
}

// A activity: pega a janela da Application e mostra a sua página; a tela é o console.
public class MauiAppCompatActivity
{
    private Window janela;
    private string tela;

    public virtual void OnCreate()
    {
        var app = MauiApplication.Current;
        janela = (Window)app.Application.CreateWindow(new ActivationState(app.MauiContext));
        var handler = new HostHandler();
        handler.SetMauiContext(app.MauiContext);
        janela.Handler = handler;
        if (janela.Page is Shell shell)
            ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
        ((IWindow)janela).Created();
        ((Looper)Dispatcher.GetForCurrentThread()).Idle += Desenhar;
        Desenhar();
    }

    private void Desenhar()
    {
        // Instead of drawing views, the stub prints the top page's type and label texts, only when
        // they change.
        var pagina = janela.Page.Navigation.ModalStack.LastOrDefault() ?? (janela.Page as Shell)?.CurrentPage ?? janela.Page;
        var textos = pagina.GetVisualTreeDescendants().OfType<Label>().Select(label => label.Text);
        var agora = $"[{pagina.GetType().Name}] {string.Join(" | ", textos)}";
        if (agora != tela)
            Console.WriteLine(tela = agora);
    }
}

internal sealed class HostHandler : ElementHandler<IElement, object>
{
    public HostHandler()
        : base(new PropertyMapper<IElement, HostHandler>())
    {
    }

    /// <summary>
    /// The platform element is a bare object here, not a native Android view as in MAUI.
    /// </summary>
    protected override object CreatePlatformElement() => new();
}
