// Substituto do host Android para rodar aqui: não é o Android.
using System.Reflection;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.Dispatching;

namespace Android.App;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ApplicationAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public string Theme { get; set; }
    public bool MainLauncher { get; set; }
    public LaunchMode LaunchMode { get; set; }
    public ConfigChanges ConfigurationChanges { get; set; }
}

// O início do processo: prepara a thread de UI, cria a [Application] e a activity MainLauncher.
public static class ActivityThread
{
    public static void Main()
    {
        Launch();
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Launch()
    {
        var looper = new Looper();
        DispatcherProvider.SetCurrent(looper);
        var tipos = typeof(ActivityThread).Assembly.GetTypes();
        looper.DispatchAsync(() =>
        {
            // Unlike Android, which creates the Application named in the manifest, this stub picks
            // the one [Application] type by reflection and passes a zero handle.
            var app = (MauiApplication)Activator.CreateInstance(tipos.Single(t => t.IsDefined(typeof(ApplicationAttribute))), IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            app.OnCreate();
            var activity = (MauiAppCompatActivity)Activator.CreateInstance(tipos.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
            activity.OnCreate();
        }).GetAwaiter().GetResult();
    }
}
