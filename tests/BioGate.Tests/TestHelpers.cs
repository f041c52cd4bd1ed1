using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using NorviVik.Models;

namespace BioGate.Tests;

/// <summary>The SecuGen stand-in's sensor folder: a finger is placed by writing finger.raw into it.</summary>
internal sealed class SensorFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("biogate-sensor-").FullName;

    /// <summary>
    /// The variable is process-wide, which is why the assembly disables test parallelisation.
    /// </summary>
    public SensorFolder() => Environment.SetEnvironmentVariable("SECUGEN_STANDIN_DIR", Path);

    public void Place(byte[] image) => File.WriteAllBytes(System.IO.Path.Combine(Path, "finger.raw"), image);

    /// <summary>A 260 x 300 grey image in which darkPercent of the pixels, spread by the seed, are ridges.</summary>
    public static byte[] Finger(int seed, int darkPercent = 70)
    {
        var image = new byte[260 * 300];
        // 260 x 300 = 78000 pixels; at 70% the first 54600 are dark before shuffling.
        int dark = image.Length * darkPercent / 100;
        for (int i = 0; i < image.Length; i++)
            image[i] = i < dark ? (byte)20 : (byte)230;
        // A seeded shuffle keeps the same seed giving the same image, while different seeds share
        // the dark count but not the layout.
        new Random(seed).Shuffle(image);
        return image;
    }

    public void Dispose()
    {
        // Cleared so later tests do not read a deleted folder.
        Environment.SetEnvironmentVariable("SECUGEN_STANDIN_DIR", null);
        if (Directory.Exists(Path)) Directory.Delete(Path, true);
    }
}

/// <summary>A local HTTP server that answers every request with one scripted status and body, and keeps what it was sent.</summary>
internal sealed class ScriptedServer : IDisposable
{
    private readonly HttpListener _listener = new();
    /// <summary>
    /// HttpListener prefixes must end in a slash.
    /// </summary>
    public string Url { get; } = $"http://127.0.0.1:{TestEnvironment.FreePort()}/";
    public List<string> Requests { get; } = new();

    public ScriptedServer(int status, string body)
    {
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose closes the listener, the pending wait throws and the loop ends.
                try { context = await _listener.GetContextAsync(); }
                catch { return; }
                // The body is recorded before the response goes out, so it is in Requests once the
                // client has its answer.
                using (var reader = new StreamReader(context.Request.InputStream))
                    Requests.Add(await reader.ReadToEndAsync());
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });
    }

    /// <summary>
    /// Closing makes the background wait fail, which stops the loop.
    /// </summary>
    public void Dispose() => _listener.Close();
}

internal static class Servers
{
    /// <summary>Points server-config.json (as the kiosk's services read it) at the given address.</summary>
    public static void PointConfigAt(string baseUrl, string orgPin = "123456789") =>
        Assert.True(new ServerConfigurationModel { BaseApiUrl = baseUrl, OrganizationPin = orgPin }.SaveToFile());

    /// <summary>Starts the time-clock stand-in in-process on a free loopback port.</summary>
    public static async Task<(WebApplication App, string Url)> StartStandInAsync()
    {
        string url = $"http://127.0.0.1:{TestEnvironment.FreePort()}/";
        var app = await TimeclockServer.StandInServer.StartAsync(new[] { "--urls", url });
        return (app, url);
    }
}

/// <summary>
/// A loopback HTTPS server that sends one body for every path. Its self-signed localhost certificate is
/// trusted in the user's root store only while the server runs.
/// </summary>
internal sealed class HttpsServer : IAsyncDisposable
{
    private readonly X509Certificate2 _certificate;
    private readonly WebApplication _app;
    public string Url { get; } = $"https://localhost:{TestEnvironment.FreePort()}/";

    private HttpsServer(string body)
    {
        // Hostname checks match the subject alternative name, so localhost is added there as well
        // as in the CN.
        var request = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        // Starting the validity a day back tolerates clock skew; it lapses after a day.
        _certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(Url).ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = _certificate));
        _app = builder.Build();
        _app.Run(context => context.Response.WriteAsync(body));
    }

    public static async Task<HttpsServer> StartAsync(string body)
    {
        var server = new HttpsServer(body);
        // The app starts before the certificate is trusted, so a failed start leaves nothing in
        // the root store.
        await server._app.StartAsync();
        using (var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser, OpenFlags.ReadWrite))
            root.Add(X509CertificateLoader.LoadCertificate(server._certificate.RawData));
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        // The server stops before trust is withdrawn, and the key is disposed last.
        await _app.DisposeAsync();
        using (var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser, OpenFlags.ReadWrite))
            root.Remove(_certificate);
        _certificate.Dispose();
    }
}
