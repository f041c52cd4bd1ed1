/*
 * Downloads an update installer over HTTPS into a per-user updates folder under local application
 * data. It then starts a hidden PowerShell process that checks the installer's Authenticode
 * signature, runs the installer silently with elevation and relaunches the application.
 * ScheduleSilentInstallAndRestart needs an existing installer file, normally the path that
 * DownloadInstallerAsync returns.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;

namespace NorviVik.Services;

public sealed class AppUpdateService
{
    /// <summary>
    /// A single static client shared by every instance of this service, with a ten-minute timeout.
    /// </summary>
    private static readonly HttpClient HttpClient = new()
    {
        Timeout = TimeSpan.FromMinutes(10)
    };

    public static bool TryNormalizeInstallerUrl(string? installerUrl, out Uri? normalizedUri)
    {
        normalizedUri = null;
        string rawUrl = (installerUrl ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(rawUrl))
        {
            return false;
        }

        if (!rawUrl.Contains("://", StringComparison.Ordinal))
        {
            rawUrl = "https://" + rawUrl;
        }

        if (!Uri.TryCreate(rawUrl, UriKind.Absolute, out Uri? parsedUri))
        {
            return false;
        }

        if (parsedUri.Scheme != Uri.UriSchemeHttps)
        {
            return false;
        }

        normalizedUri = parsedUri;
        return true;
    }

    public async Task<string> DownloadInstallerAsync(string installerUrl, CancellationToken cancellationToken = default)
    {
        if (!TryNormalizeInstallerUrl(installerUrl, out var uri) || uri == null)
        {
            throw new ArgumentException("A valid HTTPS installer URL is required.", nameof(installerUrl));
        }

        string baseDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "AldeRo",
            "BioGate",
            "Updates");

        Directory.CreateDirectory(baseDirectory);

        // Takes the last path segment of the URL, and any segment not ending in .exe is replaced
        // by a fixed file name. The UTC timestamp prefix gives each download its own file unless
        // two downloads start within the same second.
        string fileName = Path.GetFileName(uri.LocalPath);
        if (string.IsNullOrWhiteSpace(fileName) || !fileName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
        {
            fileName = "AldeRo-BioGate-Update.exe";
        }

        string targetPath = Path.Combine(baseDirectory, $"{DateTime.UtcNow:yyyyMMddHHmmss}-{fileName}");

        using var response = await HttpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();

        await using var sourceStream = await response.Content.ReadAsStreamAsync(cancellationToken);
        await using var targetStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true);
        await sourceStream.CopyToAsync(targetStream, cancellationToken);
        await targetStream.FlushAsync(cancellationToken);

        var fileInfo = new FileInfo(targetPath);
        // A zero-length result is reported as a failed download by throwing rather than returning
        // the path.
        if (fileInfo.Length <= 0)
        {
            throw new InvalidOperationException("The downloaded installer file is empty.");
        }

        return targetPath;
    }

    public void ScheduleSilentInstallAndRestart(string installerPath, string applicationPath)
    {
        // Starts the script and returns at once without waiting for it; the script pauses two
        // seconds before it checks the signature and installs.
        if (!File.Exists(installerPath))
        {
            throw new FileNotFoundException("Installer file was not found.", installerPath);
        }

        if (string.IsNullOrWhiteSpace(applicationPath))
        {
            throw new ArgumentException("Application path is required.", nameof(applicationPath));
        }

        // Each path is placed inside a single-quoted PowerShell string, where a quote is escaped
        // by doubling it: C:\a'b\setup.exe becomes C:\a''b\setup.exe.
        var escapedInstaller = installerPath.Replace("'", "''");
        var escapedApplication = applicationPath.Replace("'", "''");

        // If the signature status is anything other than Valid, the installer is skipped and the
        // existing application is relaunched. Otherwise the application restarts only after the
        // installer process exits and only if its path still exists.
        string scriptContent =
            $"$installer = '{escapedInstaller}'; " +
            $"$app = '{escapedApplication}'; " +
            "Start-Sleep -Seconds 2; " +
            "if ((Get-AuthenticodeSignature -FilePath $installer).Status -ne 'Valid') { if (Test-Path $app) { Start-Process -FilePath $app }; exit 1 } " +
            "Unblock-File -Path $installer -ErrorAction SilentlyContinue; " +
            "$process = Start-Process -FilePath $installer -ArgumentList '/SP-','/VERYSILENT','/SUPPRESSMSGBOXES','/NORESTART' -Verb RunAs -PassThru; " +
            "if ($process -ne $null) { " +
            "    $process.WaitForExit(); " +
            "    Start-Sleep -Seconds 2; " +
            "    if (Test-Path $app) { Start-Process -FilePath $app } " +
            "}";

        var startInfo = new ProcessStartInfo
        {
            FileName = "powershell.exe",
            Arguments = $"-NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -Command \"{scriptContent}\"",
            UseShellExecute = true,
            WindowStyle = ProcessWindowStyle.Hidden
        };

        Process.Start(startInfo);
    }
}
