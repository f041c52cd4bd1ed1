using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Media.Imaging;
using NorviVik.Services;

namespace NorviVik.Views;

/// <summary>
/// Enrollment Step 2 view: second fingerprint capture for verification.
/// Shows the quality badge from Step 1 and a verifying state.
/// </summary>
public partial class EnrollmentStep2View : UserControl
{
    public event EventHandler? CancelRequested;

    /// <summary>
    /// Raised when the second scan is completed.
    /// The byte[] argument contains the second template data.
    /// </summary>
    public event EventHandler<byte[]>? VerificationCompleted;

    public EnrollmentStep2View()
    {
        InitializeComponent();
        LoadCompanyLogo();
        LoadFingerprintIcon();

        // There is no Loaded handler here because this step has no pulsing animation to start.
        LanguageService.LanguageChanged += (_, _) => ApplyLanguage();
    }

    private void ApplyLanguage()
    {
    }

    private void LoadCompanyLogo()
    {
        try
        {
            // This uses the same lookup as Step 1: a file beside the executable wins over the
            // embedded resource, and failures leave the image empty.
            string logoPath = Path.Combine(AppContext.BaseDirectory, "Resources", "AldeRo-icon.ico");
            if (File.Exists(logoPath))
            {
                HeaderLogoImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(logoPath, UriKind.Absolute));
            }
            else
            {
                HeaderLogoImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/AldeRo-icon.ico", UriKind.Absolute));
            }
        }
        catch { }
    }

    private void LoadFingerprintIcon()
    {
        try
        {
            string iconPath = Path.Combine(AppContext.BaseDirectory, "Resources", "google-material-design-fingerprint-icon.png");
            if (File.Exists(iconPath))
            {
                FingerprintIconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(iconPath, UriKind.Absolute));
            }
            else
            {
                FingerprintIconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/google-material-design-fingerprint-icon.png", UriKind.Absolute));
            }
        }
        catch { }
    }

    /// <summary>
    /// Sets the quality badge value from Step 1.
    /// </summary>
    public void SetFirstScanQuality(int qualityScore)
    {
        // Clamped to 0–100, so 104 shows as "Quality: 100%".
        qualityScore = Math.Clamp(qualityScore, 0, 100);

        // The badge text is fixed English, unlike the localized prompt in ShowVerifyingState.
        QualityBadgeText.Text = $"Quality: {qualityScore}%";

        AutomationProperties.SetName(QualityBadge,
            $"First scan quality score: {qualityScore} percent. Good quality.");
    }

    /// <summary>
    /// Updates the prompt text to guide the user.
    /// </summary>
    public void UpdateStatus(string message)
    {
        StatusText.Text = message;
        // The name is set on the text block itself so assistive tools read the current prompt.
        AutomationProperties.SetName(StatusText, $"Status: {message}");
    }

    /// <summary>
    /// Transitions to the verifying state.
    /// </summary>
    public void ShowVerifyingState()
    {
        // This only reveals the verifying panel. No method here hides it again.
        VerifyingStatePanel.Visibility = Visibility.Visible;
        // This replaces any message set through UpdateStatus, but the automation name on
        // StatusText keeps the earlier message.
        StatusText.Text = LanguageService.Get("HoldFingerVerify");

        AutomationProperties.SetName(VerifyingStatePanel,
            "Verification in progress. Comparing with first scan template. Please hold still.");
    }

    /// <summary>
    /// Raises the VerificationCompleted event.
    /// </summary>
    public void RaiseVerificationCompleted(byte[] templateData)
    {
        // Handlers get the caller's array. Without subscribers the call does nothing.
        VerificationCompleted?.Invoke(this, templateData);
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        CancelRequested?.Invoke(this, EventArgs.Empty);
    }
}
