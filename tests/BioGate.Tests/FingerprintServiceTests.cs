using NorviVik.Models;
using NorviVik.Services;

namespace BioGate.Tests;

public class FingerprintServiceTests
{
    /// <summary>
    /// 600 ms is the capture timeout, so the no-finger test waits about this long.
    /// </summary>
    private static AppConfiguration Config() => new() { FingerprintCaptureTimeoutMs = 600 };

    [Fact]
    public async Task Initialize_finds_no_scanner_without_a_sensor_and_connects_once_one_is_plugged_in()
    {
        Environment.SetEnvironmentVariable("SECUGEN_STANDIN_DIR", null);
        using var service = new FingerprintService(Config());
        Assert.False(await service.InitializeDeviceAsync());
        Assert.False(service.IsDeviceConnected());

        using var sensor = new SensorFolder();
        Assert.True(await service.InitializeDeviceAsync());
        Assert.True(service.IsDeviceConnected());
        Assert.True(await service.VerifyConnectionAsync());
    }

    [Fact]
    public async Task Capture_returns_the_template_trimmed_to_its_iso_length_with_its_quality()
    {
        using var sensor = new SensorFolder();
        using var service = new FingerprintService(Config());
        Assert.True(await service.InitializeDeviceAsync());

        sensor.Place(SensorFolder.Finger(1, darkPercent: 70));
        var first = await service.CaptureFingerprintAsync();
        sensor.Place(SensorFolder.Finger(1, darkPercent: 70));
        var again = await service.CaptureFingerprintAsync();

        Assert.True(first.IsSuccessful);
        Assert.Equal(70, first.QualityScore);
        byte[] template = first.TemplateData!;
        Assert.Equal("FMR\0 20\0", System.Text.Encoding.ASCII.GetString(template, 0, 8));
        int isoLength = (template[8] << 24) | (template[9] << 16) | (template[10] << 8) | template[11];
        Assert.Equal(isoLength, template.Length);
        // The same image hashes to the same digest, so two captures of it are expected to give
        // byte-equal templates.
        Assert.Equal(template, again.TemplateData);
    }

    [Fact]
    public async Task A_pale_image_is_refused_as_quality_too_low()
    {
        using var sensor = new SensorFolder();
        using var service = new FingerprintService(Config());
        await service.InitializeDeviceAsync();

        sensor.Place(SensorFolder.Finger(2, darkPercent: 20));
        var result = await service.CaptureFingerprintAsync();

        Assert.False(result.IsSuccessful);
        Assert.False(result.IsTimeout);
        // A 20% dark image scores 20. The test expects it to be refused with that score named and
        // not reported as a timeout.
        Assert.Contains("quality too low (20)", result.ErrorMessage);
    }

    [Fact]
    public async Task No_finger_times_out()
    {
        using var sensor = new SensorFolder();
        using var service = new FingerprintService(Config());
        await service.InitializeDeviceAsync();

        // No finger.raw is placed, so each poll sees no finger until the 600 ms timeout. The
        // scanner is expected to stay connected afterwards.
        var result = await service.CaptureFingerprintAsync();

        Assert.True(result.IsTimeout);
        Assert.StartsWith("Timeout waiting for fingerprint", result.ErrorMessage);
        Assert.True(service.IsDeviceConnected());
    }

    [Fact]
    public async Task Cancelling_ends_the_capture_as_cancelled()
    {
        using var sensor = new SensorFolder();
        using var service = new FingerprintService(new AppConfiguration { FingerprintCaptureTimeoutMs = 10000 });
        await service.InitializeDeviceAsync();

        // The token fires after 300 ms while the capture timeout is 10 s. Ending within 5 s
        // therefore shows that the capture watches the token rather than waiting out the timeout.
        using var cts = new CancellationTokenSource(300);
        var started = DateTime.UtcNow;
        var result = await service.CaptureFingerprintAsync(cts.Token);

        Assert.True(result.IsCancelled);
        Assert.False(result.IsTimeout);
        Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(5));

        // A template made before the cancellation is seen is kept
        sensor.Place(SensorFolder.Finger(3));
        // The token is already cancelled here, yet a finger is waiting, so the capture is expected
        // to succeed and not report cancellation.
        var captured = await service.CaptureFingerprintAsync(cts.Token);
        Assert.True(captured.IsSuccessful);
        Assert.False(captured.IsCancelled);
    }

    [Fact]
    public async Task Five_hardware_errors_in_a_row_mark_the_scanner_disconnected()
    {
        // Disposed by hand at the end, because its folder is deleted in the middle of the capture.
        var sensor = new SensorFolder();
        using var service = new FingerprintService(new AppConfiguration { FingerprintCaptureTimeoutMs = 10000 });
        await service.InitializeDeviceAsync();

        var capture = service.CaptureFingerprintAsync();
        await Task.Delay(250);
        Directory.Delete(sensor.Path, true);
        var result = await capture;
        sensor.Dispose();

        Assert.True(result.IsHardwareDisconnection);
        Assert.False(service.IsDeviceConnected());
        // VerifyConnectionAsync is expected to agree with IsDeviceConnected that the scanner is
        // gone.
        Assert.False(await service.VerifyConnectionAsync());
    }

    [Fact]
    public async Task Capture_without_a_connected_scanner_fails_at_once()
    {
        // InitializeDeviceAsync is never called, so the capture is expected to fail with a
        // "Scanner not connected" message instead of timing out.
        Environment.SetEnvironmentVariable("SECUGEN_STANDIN_DIR", null);
        using var service = new FingerprintService(Config());

        var result = await service.CaptureFingerprintAsync();

        Assert.False(result.IsSuccessful);
        Assert.False(result.IsTimeout);
        Assert.StartsWith("Scanner not connected", result.ErrorMessage);
    }
}
