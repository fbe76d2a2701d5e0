/*
 * Runs a room-use countdown on the page and lets other devices control it over HTTP on port 8080.
 * SimpleHttpServer, started by the page constructor, maps /start, /stop and /status to the page's
 * public methods and posts start and stop to the main thread. Each one-second tick also runs on
 * the main thread. It updates the label, pushes warning modals at 15 and 5 minutes, and at zero
 * pushes a lock page that is never popped.
 */
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace SalaOverlayApp;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Counts down one second per tick. GetCountdownStatus reports it only while the timer is
    /// enabled.
    /// </summary>
    private TimeSpan remainingTime;
    private System.Timers.Timer countdownTimer;

    private SimpleHttpServer server;

    /// <summary>
    /// Each warning fires once per countdown, because StartCountdown resets both flags.
    /// </summary>
    private bool aviso15minutosMostrado = false;
    private bool aviso5minutosMostrado = false;
    /// <summary>
    /// True from a modal push until its pop. The final lock page never resets it, so the server
    /// keeps running under that page.
    /// </summary>
    private bool modalPorCima = false;

    public MainPage()
    {
        InitializeComponent();

        // The + prefix makes HttpListener accept requests for any host name on port 8080.
        server = new SimpleHttpServer("http://+:8080/", this);
        server.Start();
    }

    public void StartCountdown(TimeSpan duration)
    {
        // Stopping first keeps a restart from leaving two timers ticking.
        StopCountdown();

        aviso15minutosMostrado = false;
        aviso5minutosMostrado = false;
        remainingTime = duration;

        // Elapsed fires on a thread-pool thread every 1000 ms. With a 30-minute start, the first
        // tick shows 00:29:59.
        countdownTimer = new System.Timers.Timer(1000);
        countdownTimer.Elapsed += OnTimerElapsed;
        countdownTimer.Start();
    }

    public void StopCountdown()
    {
        countdownTimer?.Stop();
        countdownTimer = null;
        TimerLabel.Text = "00:00:00";
    }

    private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        // A descida acontece na thread principal, como StartCountdown; um tique do timer antigo não conta.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (sender != countdownTimer) return;
            remainingTime = remainingTime.Subtract(TimeSpan.FromSeconds(1));
            TimerLabel.Text = remainingTime.ToString(@"hh\:mm\:ss");

            // 🕒 Mostrar aviso 15 minutos antes
            if (!aviso15minutosMostrado && remainingTime.TotalMinutes <= 15)
            {
                aviso15minutosMostrado = true;
                // Each tick is its own main-thread callback. While this one awaits the 30-second
                // alert, later ticks keep counting down.
                await ShowAlert("FALTA 15 MINUTOS DO USO DA SALA");
            }

            // ⏰ Mostrar aviso 5 minutos antes
            if (!aviso5minutosMostrado && remainingTime.TotalMinutes <= 5)
            {
                aviso5minutosMostrado = true;
                await ShowAlert("FALTA 5 MINUTOS! CANTE SUA ÚLTIMA MÚSICA");
            }

            if (remainingTime.TotalSeconds <= 0)
            {
                // The timer is stopped but not cleared, so Enabled turns false and /status reports
                // no active countdown while the lock page shows.
                countdownTimer.Stop();
                await ShowFinalLockScreen();
            }
        });
    }

    private async Task ShowAlert(string message)
    {
        modalPorCima = true;
        await Navigation.PushModalAsync(new AlertPage(message));
        // The alert stays up for 30 seconds before it is popped.
        await Task.Delay(30000);
        await Navigation.PopModalAsync();
        modalPorCima = false;
    }

    private async Task ShowFinalLockScreen()
    {
        modalPorCima = true;
        await Navigation.PushModalAsync(new FinalLockPage());
    }

    public string GetCountdownStatus()
    {
        if (countdownTimer != null && countdownTimer.Enabled)
            return $"Tempo restante: {remainingTime:hh\\:mm\\:ss}";
        else
            return "Sem contagem ativa.";
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Um aviso ou o bloqueio por cima não tira a MainPage: o servidor continua.
        if (!modalPorCima)
            server?.Stop();
    }
}

// Simples HTTP Server
public class SimpleHttpServer
{
    private readonly HttpListener listener;
    private readonly MainPage mainPage;

    public SimpleHttpServer(string prefix, MainPage page)
    {
        listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        mainPage = page;
    }

    public void Start()
    {
        listener.Start();
        // The accept loop runs on a thread-pool task, so Start returns at once.
        Task.Run(() => HandleIncomingConnections());
    }

    private async Task HandleIncomingConnections()
    {
        while (listener.IsListening)
        {
            var ctx = await listener.GetContextAsync();
            var req = ctx.Request;
            var response = ctx.Response;

            // Um cliente que cai antes da resposta, ou um pedido que falha, não derruba o laço: a conexão é abortada.
            try
            {
                string responseString = "";

                // Trimming slashes and lowering the case make /Start/ and /start both match
                // "start".
                string path = req.Url.AbsolutePath.Trim('/').ToLower();

                if (path == "status")
                {
                    responseString = mainPage.GetCountdownStatus();
                }
                else if (path == "start")
                {
                    int minutos = 30; // padrão 30 minutos

                    // Other HTTP methods skip the query and keep the 30-minute default.
                    if (req.HttpMethod == "GET" || req.HttpMethod == "POST")
                    {
                        // "minutos" takes precedence over "time". A missing, non-numeric, zero or
                        // negative value keeps 30, so ?time=0 starts 30 minutes.
                        var minutosQuery = req.QueryString["minutos"] ?? req.QueryString["time"];
                        if (!string.IsNullOrEmpty(minutosQuery) && int.TryParse(minutosQuery, out int tempo) && tempo > 0)
                        {
                            minutos = tempo;
                        }
                    }

                    // The reply is written before this queued start actually runs on the main
                    // thread.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        mainPage.StartCountdown(TimeSpan.FromMinutes(minutos));
                    });

                    responseString = $"Timer iniciado com {minutos} minutos!";
                }
                else if (path == "stop")
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        mainPage.StopCountdown();
                    });
                    responseString = "Timer parado!";
                }
                else
                {
                    // Matched commands keep the default 200 status.
                    response.StatusCode = 404;
                    responseString = "Comando não encontrado.";
                }

                var buffer = Encoding.UTF8.GetBytes(responseString);
                response.ContentType = "text/plain";
                // The length is set from the UTF-8 bytes, not the character count, because
                // accented replies take more bytes than characters.
                response.ContentLength64 = buffer.Length;
                await response.OutputStream.WriteAsync(buffer, 0, buffer.Length);
                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }
    }

    public void Stop()
    {
        listener.Stop();
    }
}
