/*
 * Tests the running app end to end: a class fixture starts it once through the stub host's launch
 * path, then tests call its HTTP server on localhost:8080 and read the screen on the UI thread.
 * The screen is the top modal page, or else the Shell's current page, with its label texts joined
 * by " | ". All tests share the one app and its state and run in source order.
 */
using System.Net;
using System.Text.RegularExpressions;
using Android.App;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace SalaOverlayApp.Tests;

// O app abre uma vez, pelo mesmo início que `dotnet run`, e atende em localhost:8080.
public sealed class AppAberto
{
    public AppAberto() => ActivityThread.Launch();
}

// Os testes dividem o app e rodam na ordem em que estão escritos.
public sealed class OrdemDoArquivo : ITestCaseOrderer
{
    /// <summary>
    /// Metadata tokens follow declaration order, and all cases of one theory share a token, so the
    /// stable OrderBy keeps their relative order.
    /// </summary>
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
        testCases.OrderBy(t => t.TestMethod.Method.ToRuntimeMethod().MetadataToken);
}

/// <summary>
/// The orderer is found by these type and assembly name strings, so renaming its class or namespace
/// must update them.
/// </summary>
[TestCaseOrderer("SalaOverlayApp.Tests.OrdemDoArquivo", "SalaOverlayApp.Tests")]
public class MainPageTests : IClassFixture<AppAberto>
{
    private static readonly HttpClient http = new() { BaseAddress = new Uri("http://localhost:8080/"), Timeout = TimeSpan.FromSeconds(5) };

    private static async Task<string> Get(string caminho, HttpStatusCode esperado = HttpStatusCode.OK)
    {
        var resposta = await http.GetAsync(caminho);
        // The status is checked before the body is read, so a wrong status fails even if the text
        // matches.
        Assert.Equal(esperado, resposta.StatusCode);
        return await resposta.Content.ReadAsStringAsync();
    }

    // A página que a janela mostra (a modal de cima, se houver) e os textos dos seus labels.
    private static Task<string> Tela() => MainThread.InvokeOnMainThreadAsync(() =>
    {
        var shell = (Shell)Application.Current.Windows[0].Page;
        var pagina = shell.Navigation.ModalStack.LastOrDefault() ?? shell.CurrentPage;
        return $"{pagina.GetType().Name}: {string.Join(" | ", pagina.GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text))}";
    });

    private static async Task EsperarTela(string padrao, int segundos = 5)
    {
        var limite = DateTime.UtcNow.AddSeconds(segundos);
        string tela;
        // The screen is read at least once before the deadline is checked; with the default 5
        // seconds that is about 50 polls 100 ms apart.
        while (!Regex.IsMatch(tela = await Tela(), padrao) && DateTime.UtcNow < limite)
            await Task.Delay(100);
        // Reports the last screen text read when the deadline passes without a match.
        Assert.Matches(padrao, tela);
    }

    [Fact]
    public async Task AoAbrirMostraMainPageSemContagem()
    {
        Assert.Equal("MainPage: 01:00:00", await Tela());
        Assert.Equal("Sem contagem ativa.", await Get("status"));
    }

    [Theory]
    [InlineData("start?minutos=25", 25)]
    [InlineData("start?time=40", 40)]
    [InlineData("start?minutos=abc", 30)]
    [InlineData("start?time=0", 30)]
    public async Task StartIniciaComOsMinutosPedidosOuTrinta(string caminho, int minutos)
    {
        Assert.Equal($"Timer iniciado com {minutos} minutos!", await Get(caminho));
    }

    [Fact]
    public async Task ContagemDesceNoLabelENoStatus()
    {
        await Get("start?minutos=90");
        // 90 minutes starts at 01:30:00; 5[0-8] requires the label to have ticked at least 2
        // seconds down, within the 5-second wait.
        await EsperarTela(@"^MainPage: 01:29:5[0-8]$");
        Assert.Matches(@"^Tempo restante: 01:29:5\d$", await Get("status"));
    }

    [Fact]
    public async Task StopParaAContagem()
    {
        await Get("start?minutos=20");
        // Waiting for a visible count makes the stop hit an active timer rather than racing the
        // start.
        await EsperarTela(@"^MainPage: 00:19:5\d$");
        Assert.Equal("Timer parado!", await Get("stop"));
        await EsperarTela("^MainPage: 00:00:00$");
        Assert.Equal("Sem contagem ativa.", await Get("status"));
    }

    [Fact]
    public async Task CaminhoDesconhecidoDa404()
    {
        Assert.Equal("Comando não encontrado.", await Get("qualquer", HttpStatusCode.NotFound));
    }

    [Fact]
    public async Task ClienteQueCaiAntesDaRespostaNaoDerrubaOServidor()
    {
        using (var cliente = new System.Net.Sockets.TcpClient("localhost", 8080))
        {
            // Linger on with a zero timeout makes disposal reset the connection, so the server's
            // reply goes to a closed socket; the status call after the delay shows it still
            // answers.
            cliente.LingerState = new System.Net.Sockets.LingerOption(true, 0);
            await cliente.GetStream().WriteAsync("GET /status HTTP/1.1\r\nHost: localhost\r\n\r\n"u8.ToArray());
        }
        await Task.Delay(500);
        Assert.Equal("Sem contagem ativa.", await Get("status"));
    }

    // Fica por último: o bloqueio não sai mais da tela.
    [Fact]
    public async Task AvisosSaemEmTrintaSegundosEOZeroBloqueia()
    {
        await Get("start?minutos=1");
        // With 1 minute left, the 15-minute warning is due at once.
        await EsperarTela("^AlertPage: FALTA 15 MINUTOS DO USO DA SALA$");
        Assert.StartsWith("Tempo restante: 00:00:5", await Get("status"));
        await EsperarTela("^AlertPage: FALTA 5 MINUTOS! CANTE SUA ÚLTIMA MÚSICA$");
        // After 25 seconds the alert must still be up, since warnings last 30 seconds.
        await Task.Delay(25000);
        Assert.StartsWith("AlertPage", await Tela());
        // The alert closes with about 20 to 39 seconds left, hence 00:00:[23].
        await EsperarTela("^MainPage: 00:00:[23]", 10);
        await EsperarTela("^FinalLockPage: TEMPO ESGOTADO$", 35);
        Assert.Equal("Sem contagem ativa.", await Get("status"));
        // After the lock the status is idle again and a new start is still accepted.
        Assert.Equal("Timer iniciado com 20 minutos!", await Get("start?minutos=20"));
    }
}
