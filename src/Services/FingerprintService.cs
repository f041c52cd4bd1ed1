using SecuGen.FDxSDKPro.Windows;
using NorviVik.Models;
using System.Text;
using System.Diagnostics;

namespace NorviVik.Services;

/// <summary>
/// Service for interacting with SecuGen fingerprint scanner hardware.
/// Reads AppConfiguration values (FingerprintCaptureTimeoutMs, MinimumFingerprintQuality) directly.
/// </summary>
public class FingerprintService : IDisposable
{
    private readonly SGFingerPrintManager _fingerprintManager;
    private int _imageWidth;
    private int _imageHeight;
    private bool _isDeviceOpen;
    private SGFPMDeviceName _connectedDeviceName;
    private readonly AppConfiguration _config;
    private readonly LoggerService _logger;
    /// <summary>
    /// Fallback template buffer size, used until InitializeDeviceAsync replaces it with the size
    /// the SDK reports.
    /// </summary>
    private int _maxTemplateSize = 1500;

    public FingerprintService(AppConfiguration config)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        // The logger drops every message until its InitializeAsync has run, so constructor
        // messages only reach the file if the logger was initialized first.
        _logger = LoggerService.Instance;

        try
        {
            _fingerprintManager = new SGFingerPrintManager();
            _logger.DebugAsync("FingerprintService", "SecuGen fingerprint manager created successfully").Wait();
        }
        catch (Exception ex)
        {
            _logger.ErrorAsync("FingerprintService", "Failed to create fingerprint manager - SDK may be missing or incompatible", ex).Wait();
            // A null manager means the SDK is unavailable. Every public member checks for null and
            // reports failure instead of throwing.
            _fingerprintManager = null!;
        }
    }

    /// <summary>
    /// Initialize connection to fingerprint scanner device (async for non-blocking UI)
    /// </summary>
    public async Task<bool> InitializeDeviceAsync()
    {
        if (_fingerprintManager == null)
        {
            await _logger.WarningAsync("Scanner", "Fingerprint manager not initialized. SDK may be missing.");
            return false;
        }

        try
        {
            await _logger.InfoAsync("Scanner", "Initializing fingerprint scanner device...");

            // Always close any existing device before re-configuring it.
            try { _fingerprintManager.CloseDevice(); } catch { /* best-effort — device may not be open */ }
            // The flag is cleared before any early return, so a failed re-initialization leaves
            // the service reporting disconnected.
            _isDeviceOpen = false;

            // Enumerate devices
            int result = _fingerprintManager.EnumerateDevice();
            // The SDK returns 0 for success; any other value is treated as a failure here.
            if (result != 0)
            {
                await _logger.WarningAsync("Scanner", $"Device enumeration failed. Error code: {result}");
                return false;
            }

            int deviceCount = _fingerprintManager.NumberOfDevice;
            if (deviceCount == 0)
            {
                await _logger.WarningAsync("Scanner", "No SecuGen fingerprint scanners detected. Please connect a scanner.");
                return false;
            }

            await _logger.InfoAsync("Scanner", $"Found {deviceCount} SecuGen device(s)");

            // Init with auto-detected device
            _connectedDeviceName = SGFPMDeviceName.DEV_AUTO;
            result = _fingerprintManager.Init(_connectedDeviceName);
            if (result != 0)
            {
                await _logger.ErrorAsync("Scanner", $"Device initialization failed. Error code: {result}", null);
                return false;
            }

            // Open device (USB_AUTO_DETECT = 597)
            result = _fingerprintManager.OpenDevice(597);
            if (result != 0)
            {
                await _logger.ErrorAsync("Scanner", $"Device open failed. Error code: {result}", null);
                return false;
            }

            // Get device information
            SGFPMDeviceInfoParam deviceInfo = new SGFPMDeviceInfoParam();
            // Image size and template size are only set when this call succeeds. Capture relies on
            // both to size its buffers.
            result = _fingerprintManager.GetDeviceInfo(deviceInfo);
            if (result == 0)
            {
                _imageWidth = deviceInfo.ImageWidth;
                _imageHeight = deviceInfo.ImageHeight;
                string serialNumber = System.Text.Encoding.ASCII.GetString(deviceInfo.DeviceSN);
                await _logger.InfoAsync("Scanner", $"Device connected successfully - Model: {_connectedDeviceName}, Image size: {_imageWidth}x{_imageHeight}px, Serial: {serialNumber}");

                // Set the template format to ISO 19794-2 so CreateTemplate returns
                // an ISO template rather than the proprietary SG400 format.
                int tmplResult = _fingerprintManager.SetTemplateFormat(SGFPMTemplateFormat.ISO19794);
                // A template format failure only logs a warning; initialization still succeeds.
                if (tmplResult == 0)
                {
                    await _logger.InfoAsync("Scanner", "Template format set to ISO 19794-2");
                }
                else
                {
                    await _logger.WarningAsync("Scanner",
                        $"SetTemplateFormat to ISO 19794-2 failed (error code: {tmplResult}). " +
                        "Templates may not be compatible with the server.");
                }

                // Query the actual maximum template buffer size from the SDK.
                int tplSizeResult = _fingerprintManager.GetMaxTemplateSize(ref _maxTemplateSize);
                // The size is taken from the SDK only when the call succeeds and the value is
                // positive. Otherwise it is reset to 1500 bytes.
                if (tplSizeResult != 0 || _maxTemplateSize <= 0)
                {
                    // Fall back to a 1500-byte template buffer.
                    _maxTemplateSize = 1500;
                    await _logger.WarningAsync("Scanner",
                        $"GetMaxTemplateSize failed (error: {tplSizeResult}). " +
                        $"Using fallback buffer size: {_maxTemplateSize} bytes.");
                }
                else
                {
                    await _logger.InfoAsync("Scanner", $"Maximum ISO 19794-2 template buffer size: {_maxTemplateSize} bytes");
                }

                // The flag is set last, so capture never runs before image dimensions and template
                // size are known.
                _isDeviceOpen = true;
                await _logger.InfoAsync("Scanner", "Scanner initialization complete and ready for use");
                return true;
            }

            await _logger.ErrorAsync("Scanner", $"Failed to get device info. Error code: {result}", null);
            // The device was opened but cannot be described, so it is closed. The open flag is
            // still false from the start of the method.
            _fingerprintManager.CloseDevice();
            return false;
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("Scanner", "Exception during device initialization", ex);
            _isDeviceOpen = false;
            return false;
        }
    }

    /// <summary>
    /// Capture fingerprint from the scanner. Returns as soon as a valid template is created.
    /// The <paramref name="cancellationToken"/> allows direction changes / idle timeouts
    /// to interrupt the capture window.
    /// </summary>
    public async Task<FingerprintCaptureResult> CaptureFingerprintAsync(CancellationToken cancellationToken = default)
    {
        // The result starts unsuccessful. Each exit path below sets exactly one of success,
        // cancel, hardware disconnection or timeout/quality.
        var result = new FingerprintCaptureResult();

        if (_fingerprintManager == null || !_isDeviceOpen)
        {
            await _logger.WarningAsync("Scanner", "Capture attempt failed - Scanner not connected");
            result.IsSuccessful = false;
            result.ErrorMessage = "Scanner not connected. Please ensure the device is plugged in.";
            return result;
        }

        try
        {
            await _logger.DebugAsync("Scanner", "Starting fingerprint capture...");

            // The buffer holds one byte per pixel; for example, a 300 x 400 image needs 120000
            // bytes.
            byte[] fingerprintImage = new byte[_imageWidth * _imageHeight];
            // Use the SDK-reported max buffer size — NOT a hardcoded constant.
            // _maxTemplateSize was already queried (or fell back to 1500) in InitializeDeviceAsync.
            byte[] template = new byte[_maxTemplateSize];
            int imageQuality = 0;
            bool templateCreated = false;

            // Timeout is read from persisted configuration — never hardcoded
            Stopwatch stopwatch = Stopwatch.StartNew();
            // The timeout is read once per capture, so a configuration change only applies to the
            // next capture.
            int timeoutMs = _config.FingerprintCaptureTimeoutMs;

            // Track consecutive non-success errors from GetImage separately from the overall timeout,
            // to distinguish "no finger yet" (57) from "hardware gone".
            int consecutiveHardwareErrors = 0;

            // BeginGetImage is paired with EndGetImage in the finally block. The capture session
            // is ended on every exit path, including break and exceptions.
            _fingerprintManager.EnableSmartCapture(true);
            _fingerprintManager.BeginGetImage();

            await _logger.DebugAsync("Scanner", "Waiting for finger placement...");

            try
            {
                // This is a do-while loop, so GetImage is polled at least once even if the token
                // is already cancelled or the timeout is zero.
                do
                {
                    // Get fingerprint image from device
                    int errorCode = _fingerprintManager.GetImage(fingerprintImage);

                    if (errorCode == (int)SGFDxErrorCode.SGFDX_ERROR_NONE)
                    {
                        // Successful image capture resets the hardware error streak
                        consecutiveHardwareErrors = 0;

                        // Some models support direct image quality retrieval
                        if (_connectedDeviceName == (SGFPMDeviceName)19)
                            _fingerprintManager.GetLastImageQuality(ref imageQuality);
                        else
                            _fingerprintManager.GetImageQuality(_imageWidth, _imageHeight, fingerprintImage, ref imageQuality);

                        // A quality equal to the minimum passes. A lower quality polls again, and
                        // imageQuality keeps the last measured value for the error message after
                        // the loop.
                        if (imageQuality >= _config.MinimumFingerprintQuality)
                        {
                            errorCode = _fingerprintManager.CreateTemplate(null, fingerprintImage, template);
                            if (errorCode == (int)SGFDxErrorCode.SGFDX_ERROR_NONE)
                            {
                                // CreateTemplate fills a buffer of _maxTemplateSize bytes.
                                // Bytes 8-11 are a big-endian uint32 containing the real template length;
                                // the template is trimmed to that length before it is sent.
                                int actualLength = template.Length;
                                if (template.Length >= 12)
                                {
                                    // The four bytes are read as a big-endian length; for example,
                                    // 00 00 01 F4 gives 500, so only the first 500 bytes are sent.
                                    int isoLen = (template[8] << 24) | (template[9] << 16)
                                               | (template[10] << 8) | template[11];
                                    // A zero length, a length larger than the buffer, or a
                                    // negative one (top byte at or above 0x80) leaves the full
                                    // buffer in use.
                                    if (isoLen > 0 && isoLen <= template.Length)
                                        actualLength = isoLen;
                                }

                                // When the length fills the whole buffer, the buffer itself is
                                // returned without copying.
                                if (actualLength < template.Length)
                                {
                                    var trimmed = new byte[actualLength];
                                    Array.Copy(template, trimmed, actualLength);
                                    result.TemplateData = trimmed;
                                }
                                else
                                {
                                    result.TemplateData = template;
                                }

                                await _logger.InfoAsync("Scanner",
                                    $"Fingerprint template created successfully - Quality: {imageQuality}, " +
                                    $"Template size: {actualLength} bytes");
                                // Setting this ends the loop. The cancellation check below is
                                // skipped, so a created template is never discarded by a late
                                // cancel.
                                templateCreated = true;
                                result.IsSuccessful = true;
                                result.QualityScore = imageQuality;
                            }
                            else
                            {
                                await _logger.WarningAsync("Scanner", $"Template creation failed. Error code: {errorCode}");
                            }
                        }
                        else
                        {
                            await _logger.DebugAsync("Scanner",
                                $"Image quality ({imageQuality}) below minimum ({_config.MinimumFingerprintQuality})");
                        }
                    }
                    else if (errorCode == 57)
                    {
                        // Normal idle poll — no finger yet, not an error
                        consecutiveHardwareErrors = 0;
                    }
                    else
                    {
                        // Any other error code counts as a hardware fault;
                        // a streak of these signals the scanner is gone — not just waiting for a finger.
                        consecutiveHardwareErrors++;
                        await _logger.DebugAsync("Scanner",
                            $"GetImage error: {errorCode} (consecutive: {consecutiveHardwareErrors})");

                        // With the 100 ms poll delay, five failures in a row take roughly half a
                        // second plus the SDK call time. A success or a "no finger" result resets
                        // the count.
                        if (consecutiveHardwareErrors >= 5)
                        {
                            // 5 consecutive hardware errors — the device is unresponsive.
                            // Bail immediately and flag it as a hardware disconnection.
                            await _logger.WarningAsync("Scanner",
                                $"GetImage returned {consecutiveHardwareErrors} consecutive hardware errors " +
                                $"(code: {errorCode}) — scanner hardware is no longer responding. " +
                                "Marking device as disconnected.");
                            // The device is not closed here. Clearing the flag makes later
                            // captures fail immediately until InitializeDeviceAsync runs again.
                            _isDeviceOpen = false;
                            result.IsHardwareDisconnection = true;
                            result.IsSuccessful = false;
                            result.ErrorMessage = "Scanner hardware disconnected during capture.";
                            break;
                        }
                    }

                    // Small delay between polls
                    await Task.Delay(100);

                    // Cancellation takes priority over timeout, but not over a template already created
                    if (!templateCreated && cancellationToken.IsCancellationRequested)
                    {
                        // The token is only checked after the poll delay, so a cancel is noticed
                        // within about 100 ms plus one GetImage call.
                        result.IsCancelled = true;
                        result.IsSuccessful = false;
                        await _logger.DebugAsync("Scanner", "Fingerprint capture cancelled by direction change");
                        break;
                    }

                    // Capture timeout
                    if (stopwatch.ElapsedMilliseconds > timeoutMs)
                    {
                        // The comparison is strictly greater-than, so the loop may run one poll
                        // past the configured timeout.
                        await _logger.DebugAsync("Scanner", $"Fingerprint capture timed out after {timeoutMs}ms");
                        break;
                    }

                } while (!templateCreated);
            }
            finally
            {
                // This runs on every exit from the loop, including exceptions, before the outer
                // catch logs them.
                _fingerprintManager.EndGetImage();
                stopwatch.Stop();
            }

            // Set proper error message for timeout
            if (!result.IsSuccessful && !result.IsCancelled && !result.IsHardwareDisconnection)
            {
                // A measured image below the minimum is reported as low quality rather than a
                // timeout. A template creation failure at sufficient quality falls through to the
                // timeout message.
                if (imageQuality > 0 && imageQuality < _config.MinimumFingerprintQuality)
                {
                    result.ErrorMessage = $"Fingerprint quality too low ({imageQuality}). Please press finger firmly and try again.";
                    await _logger.DebugAsync("Scanner", result.ErrorMessage);
                }
                else
                {
                    result.IsTimeout = true;
                    result.ErrorMessage = "Timeout waiting for fingerprint. Please try again.";
                    await _logger.DebugAsync("Scanner", result.ErrorMessage);
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            // The open flag is left unchanged here. Only the hardware error streak and
            // VerifyConnectionAsync mark the device disconnected.
            await _logger.ErrorAsync("Scanner", "Exception during fingerprint capture", ex);
            result.IsSuccessful = false;
            result.ErrorMessage = $"Scanner error: {ex.Message}";
            return result;
        }
    }

    public bool IsDeviceConnected()
    {
        // This only reflects cached state and makes no call to the device; VerifyConnectionAsync
        // does.
        return _isDeviceOpen && _fingerprintManager != null;
    }

    /// <summary>
    /// Sends a lightweight SDK keep-alive ping to the open device.
    /// Failures are only logged.
    /// </summary>
    public void KeepAlive()
    {
        if (!_isDeviceOpen || _fingerprintManager == null) return;
        try
        {
            SGFPMDeviceInfoParam info = new SGFPMDeviceInfoParam();
            // The return code is ignored and the open flag is never changed here. Only exceptions
            // are logged.
            _fingerprintManager.GetDeviceInfo(info);
        }
        catch (Exception ex)
        {
            _logger.DebugAsync("Scanner", $"Keep-alive ping failed: {ex.Message}").Wait();
        }
    }

    /// <summary>
    /// Performs a real SDK call to verify the USB device is still reachable.
    /// Returns true if the device responds, false if it has been unplugged or crashed.
    /// </summary>
    public async Task<bool> VerifyConnectionAsync()
    {
        if (!_isDeviceOpen || _fingerprintManager == null)
            return false;

        try
        {
            SGFPMDeviceInfoParam info = new SGFPMDeviceInfoParam();
            int errorCode = _fingerprintManager.GetDeviceInfo(info);

            if (errorCode != (int)SGFDxErrorCode.SGFDX_ERROR_NONE)
            {
                await _logger.WarningAsync("Scanner",
                    $"Scanner verify ping returned error code {errorCode} — marking as disconnected");
                // After a failed ping the device is closed best-effort, and InitializeDeviceAsync
                // must run again before capturing.
                _isDeviceOpen = false;
                try { _fingerprintManager.CloseDevice(); } catch { }
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            await _logger.WarningAsync("Scanner",
                $"Scanner verify ping threw an exception — marking as disconnected: {ex.Message}");
            _isDeviceOpen = false;
            try { _fingerprintManager.CloseDevice(); } catch { }
            return false;
        }
    }

    public void Dispose()
    {
        try
        {
            // CloseDevice is only called when the device is marked open. The manager itself is
            // disposed in either case.
            if (_isDeviceOpen && _fingerprintManager != null)
            {
                _fingerprintManager.CloseDevice();
                _isDeviceOpen = false;
                _logger.InfoAsync("Scanner", "Fingerprint scanner disconnected successfully").Wait();
            }
            _fingerprintManager?.Dispose();
        }
        catch (Exception ex)
        {
            _logger.ErrorAsync("Scanner", "Error during fingerprint service disposal", ex).Wait();
        }
    }
}
