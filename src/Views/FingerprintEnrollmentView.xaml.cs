/*
 * Runs a three-scan fingerprint enrollment screen by switching its XAML between a waiting, a
 * scanning and a captured panel as callers invoke the public state methods. ResetAllState returns
 * every scan indicator to pending. PrepareForScan, ShowScanningState, ShowCapturedState and
 * MarkScanComplete each set one step of a scan, and MarkScanComplete also widens a progress bar in
 * thirds. Texts come from LanguageService, and ApplyLanguage reads what is currently on screen to
 * decide which texts to translate again. The pulsing-dot storyboard is fetched on Loaded into a
 * field that the state methods start and stop, and Cancel is only reported through
 * CancelRequested.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace NorviVik.Views
{
    public partial class FingerprintEnrollmentView : UserControl
    {
        /// <summary>
        /// Null until OnViewLoaded fetches it, so state methods that run before the view is loaded
        /// reach it through the null-conditional and skip the animation.
        /// </summary>
        private Storyboard? _pulsingAnimation;

        /// <summary>
        /// Raised when the admin cancels the enrollment process.
        /// </summary>
        public event EventHandler? CancelRequested;

        public FingerprintEnrollmentView()
        {
            // Must run first, because the image loaders and ApplyLanguage assign to named elements
            // that it creates.
            InitializeComponent();
            LoadCompanyLogo();
            LoadFingerprintIcon();

            // Start pulsing animation when loaded
            this.Loaded += OnViewLoaded;
            // The handler translates the texts again on every language change, and the call right
            // after it fills them in the current language before any change happens.
            NorviVik.Services.LanguageService.LanguageChanged += (_, _) => ApplyLanguage();
            ApplyLanguage();
        }

        private void ApplyLanguage()
        {
            // These fixed labels are always translated; the blocks below only touch texts whose
            // current content or panel visibility shows which state they belong to.
            AdminLabelText.Text = NorviVik.Services.LanguageService.Get("Administrator");
            ScanIndicatorLabel1.Text = NorviVik.Services.LanguageService.Get("ScanLabel1");
            ScanIndicatorLabel2.Text = NorviVik.Services.LanguageService.Get("ScanLabel2");
            ScanIndicatorLabel3.Text = NorviVik.Services.LanguageService.Get("ScanLabel3");
            ScanningStatusText.Text = NorviVik.Services.LanguageService.Get("Scanning");
            HoldSteadyText.Text = NorviVik.Services.LanguageService.Get("HoldFingerSteady");
            HardwareStatusLabel.Text = NorviVik.Services.LanguageService.Get("HardwareStatus");
            ConnectedStatusText.Text = NorviVik.Services.LanguageService.Get("Connected");

            if (CancelButton.Template != null)
            {
                // The label lives inside the button's control template, so it is found by name in
                // that template, and it is left unchanged when the lookup finds nothing.
                var label = CancelButton.Template.FindName("CancelLabelText", CancelButton) as TextBlock;
                if (label != null)
                    label.Text = NorviVik.Services.LanguageService.Get("Cancel");
            }

            // Update dynamic states if visible
            if (WaitingStatePanel.Visibility == Visibility.Visible)
            {
                StatusText.Text = NorviVik.Services.LanguageService.Get("WaitingForFinger");
                StatusSubText.Text = NorviVik.Services.LanguageService.Get("EnsureFingerFlat");
            }

            // Update title text with format like "Scan 1 of 3" / "פֿון"
            if (ScanTitleText.Text.Contains("of 3") || ScanTitleText.Text.Contains("פֿון 3"))
            {
                // Extract counter number safely
                var parts = ScanCounterText.Text.Split('/');
                // The counter keeps the "n/3" form, so "2/3" splits to "2", parses to 2 and the
                // title is formatted again with 2; if parsing fails the title is kept.
                if (parts.Length > 0 && int.TryParse(parts[0].Trim(), out int currentStep))
                {
                    ScanTitleText.Text = string.Format(NorviVik.Services.LanguageService.Get("ScanNof3"), currentStep);
                }
            }

            // Update instruction text if it's currently the default prompt
            string instructionStr = InstructionText.Text;
            // The current text is compared with the English literal and with the current-language
            // string, and any other instruction text is left as it is.
            if (instructionStr == "PLACE YOUR RIGHT INDEX FINGER" || instructionStr == NorviVik.Services.LanguageService.Get("PlaceRightIndexFinger"))
            {
                InstructionText.Text = NorviVik.Services.LanguageService.Get("PlaceRightIndexFinger");
            }
            else if (instructionStr == "LIFT AND REPLACE YOUR FINGER" || instructionStr == NorviVik.Services.LanguageService.Get("LiftAndReplaceFingerShort"))
            {
                InstructionText.Text = NorviVik.Services.LanguageService.Get("LiftAndReplaceFingerShort");
            }

            // The captured text is translated again only while its panel is showing;
            // ShowCapturedState sets it anyway each time it runs.
            if (CapturedStatePanel.Visibility == Visibility.Visible)
            {
                CapturedStatusText.Text = NorviVik.Services.LanguageService.Get("Captured");
            }
        }

        /// <summary>
        /// Load company logo
        /// </summary>
        private void LoadCompanyLogo()
        {
            // Any exception from the file check or the image creation is swallowed, so the view
            // still builds with no logo.
            try
            {
                // A file in a Resources folder next to the executable is used first.
                string logoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "AldeRo-icon.ico");
                if (File.Exists(logoPath))
                {
                    HeaderLogoImage.Source = new BitmapImage(new Uri(logoPath, UriKind.Absolute));
                }
                else
                {
                    // Otherwise the image is taken from the application's pack resources.
                    HeaderLogoImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/AldeRo-icon.ico", UriKind.Absolute));
                }
            }
            catch { }
        }

        /// <summary>
        /// Load fingerprint icon image
        /// </summary>
        private void LoadFingerprintIcon()
        {
            // Same lookup order as the logo: a file beside the executable, then the pack resource,
            // with all errors swallowed.
            try
            {
                string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "google-material-design-fingerprint-icon.png");
                if (File.Exists(iconPath))
                {
                    FingerprintIconImage.Source = new BitmapImage(new Uri(iconPath, UriKind.Absolute));
                }
                else
                {
                    FingerprintIconImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/google-material-design-fingerprint-icon.png", UriKind.Absolute));
                }
            }
            catch { }
        }

        private void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            // Start the pulsing animation for the waiting state
            _pulsingAnimation = (Storyboard)FindResource("PulsingDotAnimation");
            // Starting it here covers a waiting state shown before load, since ShowWaitingState
            // found the field still null at that point.
            _pulsingAnimation?.Begin();
        }

        #region State Management Methods

        /// <summary>
        /// Reset the view to its initial state for a new enrollment session.
        /// </summary>
        public void ResetAllState()
        {
            // Reset to scan 1 of 3
            ScanTitleText.Text = string.Format(NorviVik.Services.LanguageService.Get("ScanNof3"), 1);
            // Kept in "n/3" form because ApplyLanguage parses the number before the slash.
            ScanCounterText.Text = "1/3";
            InstructionText.Text = NorviVik.Services.LanguageService.Get("PlaceRightIndexFinger");

            // Reset progress bar
            ProgressBarFill.Width = 0;
            // A width of 0 means no scans are complete, and the screen-reader label is reset to
            // match.
            System.Windows.Automation.AutomationProperties.SetName(ProgressBarFill, "Progress bar: 0 of 3 scans complete");

            // Reset scan indicators
            Scan1PendingIndicator.Visibility = Visibility.Visible;
            Scan1CompleteIndicator.Visibility = Visibility.Collapsed;
            Scan1QualityText.Visibility = Visibility.Collapsed;

            Scan2PendingIndicator.Visibility = Visibility.Visible;
            Scan2CompleteIndicator.Visibility = Visibility.Collapsed;
            Scan2QualityText.Visibility = Visibility.Collapsed;

            Scan3PendingIndicator.Visibility = Visibility.Visible;
            Scan3CompleteIndicator.Visibility = Visibility.Collapsed;
            Scan3QualityText.Visibility = Visibility.Collapsed;

            // Show waiting state
            ShowWaitingState();
        }

        /// <summary>
        /// Prepare the view for the next scan.
        /// </summary>
        public void PrepareForScan(int scanNumber)
        {
            // Out-of-range numbers are pinned, so 0 becomes 1 and 7 becomes 3.
            scanNumber = Math.Clamp(scanNumber, 1, 3);

            ScanTitleText.Text = string.Format(NorviVik.Services.LanguageService.Get("ScanNof3"), scanNumber);
            ScanCounterText.Text = $"{scanNumber}/3";

            // Only the first scan asks the user to place the finger; scans 2 and 3 ask to lift and
            // replace it.
            if (scanNumber == 1)
            {
                InstructionText.Text = NorviVik.Services.LanguageService.Get("PlaceRightIndexFinger");
            }
            else
            {
                InstructionText.Text = NorviVik.Services.LanguageService.Get("LiftAndReplaceFingerShort");
            }

            // Each scan starts from the waiting state, which also restarts the pulse.
            ShowWaitingState();

            // Update the accessibility label for screen readers with the next instruction
            System.Windows.Automation.AutomationProperties.SetName(this,
                $"Fingerprint Enrollment - Scan {scanNumber} of 3. " +
                (scanNumber == 1 ? "Place your right index finger on the scanner." : "Lift and replace your finger on the scanner."));
        }

        /// <summary>
        /// Show the waiting state - fingerprint icon waiting for finger.
        /// </summary>
        public void ShowWaitingState()
        {
            // Each state method makes exactly one of the three panels visible.
            WaitingStatePanel.Visibility = Visibility.Visible;
            ScanningStatePanel.Visibility = Visibility.Collapsed;
            CapturedStatePanel.Visibility = Visibility.Collapsed;

            // These texts are set here and translated again by ApplyLanguage while the waiting
            // panel is visible.
            StatusText.Text = NorviVik.Services.LanguageService.Get("WaitingForFinger");
            StatusSubText.Text = NorviVik.Services.LanguageService.Get("EnsureFingerFlat");

            // Resume pulsing animation
            _pulsingAnimation?.Begin();

            // Update accessibility label for screen readers
            System.Windows.Automation.AutomationProperties.SetName(WaitingStatePanel,
                "Scanner status: Waiting for finger. Ensure your finger is flat on the scanner surface.");
        }

        /// <summary>
        /// Show the scanning state - actively capturing fingerprint.
        /// </summary>
        public void ShowScanningState()
        {
            // Stop pulsing animation
            _pulsingAnimation?.Stop();

            // The pulse is stopped first, so it does not run while the waiting panel is hidden.
            WaitingStatePanel.Visibility = Visibility.Collapsed;
            ScanningStatePanel.Visibility = Visibility.Visible;
            CapturedStatePanel.Visibility = Visibility.Collapsed;

            // Update accessibility label for screen readers
            System.Windows.Automation.AutomationProperties.SetName(ScanningStatePanel,
                "Scanning in progress. Hold your finger steady on the scanner.");
        }

        /// <summary>
        /// Show the captured state with quality score.
        /// </summary>
        public void ShowCapturedState(int qualityScore)
        {
            // The score is pinned to 0 to 100, so 130 shows as 100 and -4 shows as 0.
            qualityScore = Math.Clamp(qualityScore, 0, 100);

            WaitingStatePanel.Visibility = Visibility.Collapsed;
            ScanningStatePanel.Visibility = Visibility.Collapsed;
            CapturedStatePanel.Visibility = Visibility.Visible;

            CapturedStatusText.Text = NorviVik.Services.LanguageService.Get("Captured");
            // For example, a score of 87 shows as the translated label, a colon and then "87%".
            QualityScoreText.Text = $"{NorviVik.Services.LanguageService.Get("QualityScoreLabel")}: {qualityScore}%";

            // Update accessibility label for screen readers with quality result
            System.Windows.Automation.AutomationProperties.SetName(CapturedStatePanel,
                $"Fingerprint captured successfully. Quality score: {qualityScore} percent.");
        }

        /// <summary>
        /// Mark a scan as complete with its quality score.
        /// </summary>
        public void MarkScanComplete(int scanNumber, int qualityScore)
        {
            // Clamped in the same way as in ShowCapturedState.
            qualityScore = Math.Clamp(qualityScore, 0, 100);

            // Only scans 1, 2 and 3 have indicators; each case hides the pending mark, shows the
            // complete mark and shows the percent.
            switch (scanNumber)
            {
                case 1:
                    Scan1PendingIndicator.Visibility = Visibility.Collapsed;
                    Scan1CompleteIndicator.Visibility = Visibility.Visible;
                    Scan1QualityText.Text = $"{qualityScore}%";
                    Scan1QualityText.Visibility = Visibility.Visible;
                    break;
                case 2:
                    Scan2PendingIndicator.Visibility = Visibility.Collapsed;
                    Scan2CompleteIndicator.Visibility = Visibility.Visible;
                    Scan2QualityText.Text = $"{qualityScore}%";
                    Scan2QualityText.Visibility = Visibility.Visible;
                    break;
                case 3:
                    Scan3PendingIndicator.Visibility = Visibility.Collapsed;
                    Scan3CompleteIndicator.Visibility = Visibility.Visible;
                    Scan3QualityText.Text = $"{qualityScore}%";
                    Scan3QualityText.Visibility = Visibility.Visible;
                    break;
            }

            // Update progress bar
            UpdateProgressBar(scanNumber);
        }

        /// <summary>
        /// The argument is read as a count of finished scans; MarkScanComplete passes the scan
        /// number, so finishing scan n fills n thirds.
        /// </summary>
        private void UpdateProgressBar(int completedScans)
        {
            // The parent Grid's measured width is used once layout has given it one; before that,
            // a width of 200 is assumed, so one scan gives about 66.7.
            if (ProgressBarFill.Parent is Grid progressContainer && progressContainer.ActualWidth > 0)
            {
                // For example, a 300-wide container with two scans done gives 200.
                var targetWidth = (progressContainer.ActualWidth * completedScans) / 3;
                ProgressBarFill.Width = targetWidth;
            }
            else
            {
                // Fallback if not measured yet - use approximate container width of 200
                ProgressBarFill.Width = (200.0 * completedScans) / 3;
            }

            // Update accessibility label for screen readers
            System.Windows.Automation.AutomationProperties.SetName(ProgressBarFill,
                $"Progress bar: {completedScans} of 3 scans complete");
        }

        #endregion

        #region Event Handlers

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Only raises the event; what happens to the view after cancelling is left to the
            // subscribers.
            CancelRequested?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
