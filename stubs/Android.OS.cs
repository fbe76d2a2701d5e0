// Substituto do host Android para rodar aqui: não é o Android.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Android.OS;

// A thread de UI: executa em ordem o que o Dispatcher, o MainThread e os awaits lhe mandam.
public sealed class Looper : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> fila = new();
    private readonly Thread thread;

    // Chamado depois de cada item, como um quadro da tela.
    public event Action Idle;

    public Looper()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    private void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var acao in fila.GetConsumingEnumerable())
        {
            acao();
            Idle?.Invoke();
        }
    }

    public override void Post(SendOrPostCallback d, object state) => fila.Add(() => d(state));

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        fila.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => fila.Add(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

    public IDispatcher GetForCurrentThread() => IsDispatchRequired ? null : this;
}
