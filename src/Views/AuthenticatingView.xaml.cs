/*
 * Drives a status screen shown while authentication runs. A caller first invokes
 * StartAuthentication to reset the clock and clear the display. It then reports stages through
 * SetAuthenticationStep or the finer Update methods, and polls UpdateTimeElapsed to refresh the
 * waiting text. Each progress update writes the same clamped value to both progress bars and the
 * percentage label, and status and progress changes also refresh accessibility names. Texts come
 * from LanguageService, and two fixed labels are retranslated whenever the language changes.
 */
using System;
using System.Windows.Controls;
using NorviVik.Services;

namespace NorviVik.Views
{
    /// <summary>
    /// AuthenticatingView giving feedback during authentication.
    /// Shows progress bars and detailed status updates.
    /// </summary>
    public partial class AuthenticatingView : UserControl
    {
        /// <summary>
        /// Set by StartAuthentication. Until then it holds DateTime's default value, so
        /// UpdateTimeElapsed would compute a very large elapsed time and show the seconds format.
        /// </summary>
        private DateTime _startTime;

        public AuthenticatingView()
        {
            InitializeComponent();
            LoadCompanyLogo();
            // The handler re-applies only the two fixed labels. Status, detail and elapsed texts
            // already shown keep their earlier language until the next update writes them.
            LanguageService.LanguageChanged += (_, _) => ApplyLanguage();
            ApplyLanguage();
        }

        private void ApplyLanguage()
        {
            AuthenticatingText.Text       = LanguageService.Get("Authenticating");
            SecureTerminalText.Text       = LanguageService.Get("SecureKioskTerminalFooter2");
        }

        private void LoadCompanyLogo()
        {
            try
            {
                // The file next to the executable is tried first, and the packed application
                // resource is used if that file is absent. Any exception from either load is
                // swallowed, leaving the header image unset without stopping construction.
                string logoPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "AldeRo-icon.ico");
                if (System.IO.File.Exists(logoPath))
                {
                    HeaderLogoImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(logoPath, UriKind.Absolute));
                }
                else
                {
                    HeaderLogoImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/AldeRo-icon.ico", UriKind.Absolute));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Updates the step message.
        /// </summary>
        /// <param name="message">Main status message (e.g., "Connecting to Server...")</param>
        public void UpdateStatus(string message)
        {
            StatusText.Text = message;
            // Update automation property for accessibility
            System.Windows.Automation.AutomationProperties.SetName(StatusText, $"Status: {message}");
        }

        /// <summary>
        /// Updates the detailed progress text.
        /// </summary>
        /// <param name="details">Detailed info (e.g., "Encrypting biometric data")</param>
        public void UpdateDetailedStatus(string details)
        {
            // The null check means details passed while the named element is null are dropped
            // without error.
            if (DetailedStatusText != null)
            {
                DetailedStatusText.Text = details;
            }
        }

        /// <summary>
        /// Updates the progress bar values.
        /// </summary>
        /// <param name="percentage">Progress percentage (0-100)</param>
        public void UpdateProgress(int percentage)
        {
            // Out-of-range input is pinned rather than rejected: 150 shows as 100% and -5 as 0%.
            percentage = Math.Clamp(percentage, 0, 100);
            AuthProgressBar.Value = percentage;
            TopProgressBar.Value = percentage;
            ProgressPercentageText.Text = $"{percentage}%";
            
            // Update automation property for accessibility
            System.Windows.Automation.AutomationProperties.SetName(AuthProgressBar, $"Progress: {percentage} percent");
        }

        /// <summary>
        /// Sets both status message and progress simultaneously.
        /// </summary>
        public void UpdateStatusAndProgress(string message, int percentage)
        {
            UpdateStatus(message);
            UpdateProgress(percentage);
        }

        /// <summary>
        /// Marks the start of authentication (resets timer).
        /// </summary>
        public void StartAuthentication()
        {
            _startTime = DateTime.Now;
            UpdateProgress(0);
            UpdateStatus(LanguageService.Get("ConnectingToServer"));
            // Clearing the detail text keeps a message from a previous run from appearing beside
            // the fresh 0% state.
            UpdateDetailedStatus("");
            TimeElapsedText.Text = LanguageService.Get("PleaseWait");
        }

        /// <summary>
        /// Updates the time elapsed display (call every ~1 second).
        /// </summary>
        public void UpdateTimeElapsed()
        {
            // Below 5 s the first waiting text shows, and from 5 s up to 10 s the second. From 10
            // s on, the whole seconds are formatted into the elapsed text, with fractions
            // truncated, so 12.8 s becomes 12.
            var elapsed = DateTime.Now - _startTime;
            if (elapsed.TotalSeconds < 5)
            {
                TimeElapsedText.Text = LanguageService.Get("PleaseWait");
            }
            else if (elapsed.TotalSeconds < 10)
            {
                TimeElapsedText.Text = LanguageService.Get("ThisIsTakingAMoment");
            }
            else
            {
                TimeElapsedText.Text = string.Format(LanguageService.Get("ElapsedSecondsFormat"), (int)elapsed.TotalSeconds);
            }
        }

        /// <summary>
        /// Sets the current authentication step with automatic status and progress updates.
        /// </summary>
        public void SetAuthenticationStep(AuthenticationStep step)
        {
            // Each step maps to a fixed percentage (10, 30, 50, 70, 90, 100) plus a status and a
            // detail text. A value not listed matches no case and leaves the display unchanged.
            switch (step)
            {
                case AuthenticationStep.Connecting:
                    UpdateStatusAndProgress(LanguageService.Get("ConnectingToServer"), 10);
                    UpdateDetailedStatus(LanguageService.Get("EstablishingEncryptedConn"));
                    break;
                case AuthenticationStep.SendingData:
                    UpdateStatusAndProgress(LanguageService.Get("SendingFingerprintData"), 30);
                    UpdateDetailedStatus(LanguageService.Get("UploadingEncryptedBiometric"));
                    break;
                case AuthenticationStep.Processing:
                    UpdateStatusAndProgress(LanguageService.Get("ProcessingVerification"), 50);
                    UpdateDetailedStatus(LanguageService.Get("ServerAnalyzingFingerprint"));
                    break;
                case AuthenticationStep.WaitingResponse:
                    UpdateStatusAndProgress(LanguageService.Get("WaitingForResponse"), 70);
                    UpdateDetailedStatus(LanguageService.Get("ServerPreparingResponse"));
                    break;
                case AuthenticationStep.ReceivingResult:
                    UpdateStatusAndProgress(LanguageService.Get("ReceivingResult"), 90);
                    UpdateDetailedStatus(LanguageService.Get("ProcessingServerResponse"));
                    break;
                case AuthenticationStep.Complete:
                    UpdateStatusAndProgress(LanguageService.Get("AuthComplete"), 100);
                    // Clearing the detail text on completion leaves only the completion status
                    // visible.
                    UpdateDetailedStatus("");
                    break;
            }
        }

        /// <summary>
        /// Returns the FeedbackBorder for inactivity event registration in MainWindow.
        /// </summary>
        public System.Windows.Controls.Border GetFeedbackBorder()
        {
            // Exposes the named border so a caller can attach its own event handlers to it.
            return FeedbackBorder;
        }
    }
}
