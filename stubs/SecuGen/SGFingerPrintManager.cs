// Stand-in for the SecuGen FDx SDK Pro for Windows (SecuGen.FDxSDKPro.Windows), the vendor's scanner
// driver, which no package registry serves. It holds only the members FingerprintService calls and
// behaves as one USB scanner so that the kiosk's own capture logic runs on real input:
//   - the sensor is the folder named by the SECUGEN_STANDIN_DIR environment variable; no variable or
//     no folder means no device;
//   - a finger on the glass is the file finger.raw in that folder (8-bit grey pixels, row by row);
//     reading it lifts the finger (the file is deleted).
// A real kiosk replaces this project with the vendor's DLL.
using System.Security.Cryptography;
using System.Text;

namespace SecuGen.FDxSDKPro.Windows;

public enum SGFPMDeviceName
{
    DEV_AUTO = 255
}

public enum SGFPMTemplateFormat
{
    ISO19794 = 0x0300
}

public enum SGFDxErrorCode
{
    SGFDX_ERROR_NONE = 0
}

public class SGFPMDeviceInfoParam
{
    public int ImageWidth;
    public int ImageHeight;
    public byte[] DeviceSN = Array.Empty<byte>();
}

public class SGFingerPrintManager : IDisposable
{
    private const int ErrorDeviceNotFound = 55;
    private const int ErrorNoFinger = 57;
    private const int ErrorInvalidParam = 3;
    private const int ImageWidth = 260;
    private const int ImageHeight = 300;
    private const int RecordHeaderLength = 12;
    private const int MaxTemplateSize = 400;

    private bool _isOpen;
    private int _lastImageQuality;

    public int NumberOfDevice { get; private set; }

    private static string? SensorDirectory
    {
        get
        {
            string? dir = Environment.GetEnvironmentVariable("SECUGEN_STANDIN_DIR");
            return !string.IsNullOrEmpty(dir) && Directory.Exists(dir) ? dir : null;
        }
    }

    public int EnumerateDevice()
    {
        NumberOfDevice = SensorDirectory == null ? 0 : 1;
        return 0;
    }

    public int Init(SGFPMDeviceName deviceName) => SensorDirectory == null ? ErrorDeviceNotFound : 0;

    public int OpenDevice(int devicePort)
    {
        _isOpen = SensorDirectory != null;
        return _isOpen ? 0 : ErrorDeviceNotFound;
    }

    public int CloseDevice()
    {
        _isOpen = false;
        return 0;
    }

    public int GetDeviceInfo(SGFPMDeviceInfoParam info)
    {
        if (!_isOpen || SensorDirectory == null) return ErrorDeviceNotFound;
        info.ImageWidth = ImageWidth;
        info.ImageHeight = ImageHeight;
        info.DeviceSN = Encoding.ASCII.GetBytes("SGSTANDIN0001");
        return 0;
    }

    public int SetTemplateFormat(SGFPMTemplateFormat format) => 0;

    public int GetMaxTemplateSize(ref int size)
    {
        size = MaxTemplateSize;
        return 0;
    }

    public void EnableSmartCapture(bool enable) { }

    public void BeginGetImage() { }

    public void EndGetImage() { }

    public int GetImage(byte[] buffer)
    {
        string? dir = SensorDirectory;
        if (!_isOpen || dir == null) return ErrorDeviceNotFound;

        string finger = Path.Combine(dir, "finger.raw");
        if (!File.Exists(finger)) return ErrorNoFinger;

        byte[] pixels = File.ReadAllBytes(finger);
        File.Delete(finger);
        Array.Fill(buffer, (byte)255);
        Array.Copy(pixels, buffer, Math.Min(pixels.Length, buffer.Length));
        _lastImageQuality = Quality(buffer, buffer.Length);
        return 0;
    }

    public int GetImageQuality(int width, int height, byte[] image, ref int quality)
    {
        if (width * height > image.Length) return ErrorInvalidParam;
        quality = Quality(image, width * height);
        return 0;
    }

    public int GetLastImageQuality(ref int quality)
    {
        quality = _lastImageQuality;
        return 0;
    }

    /// <summary>Writes an ISO 19794-2 record: "FMR\0", " 20\0", the big-endian total length, a SHA-256 of the image.</summary>
    public int CreateTemplate(object? fingerInfo, byte[] image, byte[] template)
    {
        byte[] digest = SHA256.HashData(image);
        int length = RecordHeaderLength + digest.Length;
        if (template.Length < length) return ErrorInvalidParam;

        Encoding.ASCII.GetBytes("FMR\0 20\0").CopyTo(template, 0);
        template[8] = (byte)(length >> 24);
        template[9] = (byte)(length >> 16);
        template[10] = (byte)(length >> 8);
        template[11] = (byte)length;
        digest.CopyTo(template, RecordHeaderLength);
        return 0;
    }

    public void Dispose() => _isOpen = false;

    private static int Quality(byte[] image, int count)
    {
        if (count <= 0) return 0;
        int dark = 0;
        for (int i = 0; i < count; i++)
            if (image[i] < 128) dark++;
        return dark * 100 / count;
    }
}
