/*
 * Shows why an enrollment failed. SetErrorMessage stores and displays a caller-supplied reason and
 * updates accessibility names. A language change retranslates the heading and shows a translated
 * default reason only when no message has been stored.
 */
using System;
using System.Windows.Controls;
using NorviVik.Services;

namespace NorviVik.Views
{
    /// <summary>
    /// EnrollmentFailedView showing the reason an enrollment failed.
    /// </summary>
    public partial class EnrollmentFailedView : UserControl
    {
        /// <summary>
        /// Remembers the last message given to SetErrorMessage so ApplyLanguage does not overwrite
        /// it with the default text. A null or empty message lets the default return on the next
        /// language change.
        /// </summary>
        private string _lastErrorMessage = string.Empty;

        public EnrollmentFailedView()
        {
            InitializeComponent();
            LoadCompanyLogo();
            LanguageService.LanguageChanged += (_, _) => ApplyLanguage();
            ApplyLanguage();
        }

        private void ApplyLanguage()
        {
            EnrollmentFailedHeadingText.Text = LanguageService.Get("EnrollmentFailed");
            if (string.IsNullOrEmpty(_lastErrorMessage))
            {
                ErrorMessageText.Text = LanguageService.Get("CouldNotCaptureTemplate");
            }
        }

        private void LoadCompanyLogo()
        {
            try
            {
                // A local file is preferred and the packed resource is the fallback. Any failure
                // is swallowed and leaves no logo.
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
        /// Sets the error message displayed to user.
        /// </summary>
        /// <param name="message">Classified error message (e.g., "Poor quality finger placement: move higher")</param>
        public void SetErrorMessage(string message)
        {
            _lastErrorMessage = message;
            ErrorMessageText.Text = message;
            // Update automation property for accessibility
            System.Windows.Automation.AutomationProperties.SetName(ErrorMessageText, $"Error details: {message}");
            // The whole control is also named with the message, so the failure and its reason are
            // announced together.
            System.Windows.Automation.AutomationProperties.SetName(this, $"Enrollment Failed - {message}");
        }
    }
}
