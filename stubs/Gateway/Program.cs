// Stand-in for the product's gateway server, written from the client's calls.
using System.Configuration;

namespace Jallavex.Gateway.Stub;

public static class Program
{
    // Runs until Enter or Ctrl-C. With no terminal input (stdin at its end) it runs until killed.
    public static int Main(string[] args)
    {
        var settings = GatewaySettings.FromAppSettings(ConfigurationManager.AppSettings, AppDomain.CurrentDomain.BaseDirectory);
        var host = new GatewayHost(settings);
        host.Start();
        Console.WriteLine($"Gateway stand-in serving {settings.ServiceAddress}, repository {host.Repository.Root}, " +
                          $"instant messages to {settings.ListenerAddress}. Enter or Ctrl-C stops it.");
        var quit = new ManualResetEvent(false);
        Console.CancelKeyPress += (o, e) => { e.Cancel = true; quit.Set(); };
        new Thread(() => { try { if (Console.ReadLine() != null) quit.Set(); } catch { } }) { IsBackground = true }.Start();
        quit.WaitOne();
        host.Stop();
        return 0;
    }
}
