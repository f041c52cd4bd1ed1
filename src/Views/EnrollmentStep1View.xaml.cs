using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NorviVik.Services;

namespace NorviVik.Views;

/// <summary>
/// Enrollment Step 1 view: first fingerprint capture.
/// Shows a waiting state initially; transitions to scanning and then captured.
/// </summary>
public partial class EnrollmentStep1View : UserControl
{
    private Storyboard? _pulsingAnimation;

    public event EventHandler? CancelRequested;

    /// <summary>
    /// Raised when a fingerprint scan is completed successfully.
    /// The byte[] argument contains the template data.
    /// </summary>
    public event EventHandler<byte[]>? ScanCompleted;

    public EnrollmentStep1View()
    {
        // InitializeComponent must run first because the loaders below assign to named elements it
        // creates.
        InitializeComponent();
        LoadCompanyLogo();
        LoadFingerprintIcon();
        Loaded += OnViewLoaded;
        LanguageService.LanguageChanged += (_, _) => ApplyLanguage();
    }

    private void ApplyLanguage()
    {
    }

    private void LoadCompanyLogo()
    {
        // Any load failure is swallowed, so the header shows no image instead of construction
        // failing.
        try
        {
            // A file beside the executable takes precedence; otherwise the copy embedded in the
            // assembly is used.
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

    private void OnViewLoaded(object sender, RoutedEventArgs e)
    {
        // FindResource throws on a missing key and the cast throws on a non-Storyboard, so the
        // null check only covers a null resource value. Loaded can fire again when the view is
        // re-added, which restarts the pulse.
        _pulsingAnimation = (Storyboard)FindResource("PulsingDotAnimation");
        _pulsingAnimation?.Begin();
    }

    /// <summary>
    /// Updates the status text shown while the scanner is waiting for a finger.
    /// </summary>
    public void UpdateStatus(string message)
    {
        StatusText.Text = message;

        // Mirrors the status into the automation name so screen readers announce the change.
        System.Windows.Automation.AutomationProperties.SetName(WaitingStatePanel, $"Scanner status: {message}");
    }

    /// <summary>
    /// Transitions the UI into the scanning state.
    /// </summary>
    public void ShowScanningState()
    {
        // The pulse belongs to the waiting panel, which is hidden from here on. No method here
        // restarts it.
        _pulsingAnimation?.Stop();
        WaitingStatePanel.Visibility = Visibility.Collapsed;
        ScanningStatePanel.Visibility = Visibility.Visible;
        CapturedStatePanel.Visibility = Visibility.Collapsed;

        System.Windows.Automation.AutomationProperties.SetName(ScanningStatePanel, "Scanning in progress. Hold your finger steady on the scanner.");
    }

    /// <summary>
    /// Transitions the UI into the captured state (status text + quality score).
    /// </summary>
    public void ShowCapturedState(int qualityScore)
    {
        // Keeps the displayed percentage in range. For example, 130 shows as 100% and -4 shows as
        // 0%.
        qualityScore = Math.Clamp(qualityScore, 0, 100);

        // Unlike ShowScanningState, this does not stop the pulse animation.
        WaitingStatePanel.Visibility = Visibility.Collapsed;
        ScanningStatePanel.Visibility = Visibility.Collapsed;
        CapturedStatePanel.Visibility = Visibility.Visible;

        CapturedStatusText.Text = LanguageService.Get("Captured");
        QualityScoreText.Text = $"{LanguageService.Get("QualityScoreLabel")}: {qualityScore}%";

        System.Windows.Automation.AutomationProperties.SetName(CapturedStatePanel, $"Fingerprint captured successfully. Quality score: {qualityScore} percent.");
    }

    /// <summary>
    /// Raises the ScanCompleted event.
    /// </summary>
    public void RaiseScanCompleted(byte[] templateData)
    {
        // Subscribers receive the caller's array instance. Without subscribers the call does
        // nothing.
        ScanCompleted?.Invoke(this, templateData);
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        CancelRequested?.Invoke(this, EventArgs.Empty);
    }
}
