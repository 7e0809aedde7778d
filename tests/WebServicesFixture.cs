using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Starts the outside servers' stand-in (stubs/WebServices, copied beside the tests by the build)
/// on 127.0.0.1:18765, the port the plug-in's settings name, and stops it when the collection is
/// done. Tests that need it are marked [Collection("WebServices")].
/// </summary>
public sealed class WebServicesFixture : IDisposable
{
    public const string Server = "127.0.0.1";
    public const int Port = 18765;
    public static readonly string BaseUrl = "http://" + Server + ":" + Port;

    private readonly Process process;

    public WebServicesFixture()
    {
        if (AlreadyRunning())
            return; // started by hand (e.g. to try the example host): used as it is and left running
        string exe = Path.Combine(Path.GetDirectoryName(typeof(WebServicesFixture).Assembly.Location), "WebServices.exe");
        bool mono = Type.GetType("Mono.Runtime") != null;
        var start = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + Port)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        process = Process.Start(start);
        Task<string> errors = process.StandardError.ReadToEndAsync();
        // The stand-in prints one line once it listens; end of output means it could not start.
        Task<string> ready = process.StandardOutput.ReadLineAsync();
        if (!ready.Wait(TimeSpan.FromSeconds(30)) || ready.Result == null)
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit(10000);
            throw new InvalidOperationException("WebServices stand-in did not start on port " + Port + ": " + errors.Result);
        }
    }

    private static bool AlreadyRunning()
    {
        try
        {
            var probe = WebRequest.Create(BaseUrl + "/callback");
            probe.Timeout = 2000;
            using (var response = probe.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd().Contains("PCQO_Authorize");
        }
        catch (WebException)
        {
            return false;
        }
    }

    public void Dispose()
    {
        if (process == null)
            return;
        try
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit(10000);
        }
        catch (InvalidOperationException) { }
        process.Dispose();
    }
}

[CollectionDefinition("WebServices")]
public class WebServicesCollection : ICollectionFixture<WebServicesFixture> { }
