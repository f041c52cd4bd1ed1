/*
 * Provides the admin page for enrolling a user by phone number and for installing an application
 * update from a URL. Sidebar events are re-raised as this view's own events for the window to
 * handle, and each button press first raises UserActivity so the session is refreshed. A phone
 * number that passes the digit-count checks is passed on as typed through EnrollmentRequested, and
 * the window runs the capture. An update is downloaded, a silent install with restart is
 * scheduled, and the application shuts down.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NorviVik.Controls;
using NorviVik.Models;
using NorviVik.Services;

namespace NorviVik.Views
{
    /// <summary>
    /// Administrator "Enroll New User" page (AdminPage.Dashboard): phone number entry for enrollment
    /// and the application update installer.
    /// </summary>
    public partial class AdminDashboardView : UserControl
    {
        /// <summary>
        /// Used only by the install button, to download the installer and schedule its
        /// installation.
        /// </summary>
        private readonly AppUpdateService _updateService = new();

        public event EventHandler<AdminNavigationEventArgs>? NavigationRequested;
        public event EventHandler? ExitRequested;
        public event EventHandler? ResetAppRequested;
        public event EventHandler? UserActivity;

        /// <summary>
        /// Event triggered when a valid phone number is entered and capture is started; carries the phone number as typed.
        /// </summary>
        public event EventHandler<string>? EnrollmentRequested;

        public AdminDashboardView()
        {
            InitializeComponent();

            // Sidebar events are forwarded with this view as sender, so the window handles both
            // admin pages the same way.
            SidebarControl.NavigationRequested += (s, e) => NavigationRequested?.Invoke(this, e);
            SidebarControl.ExitRequested += (s, e) => ExitRequested?.Invoke(this, e);
            SidebarControl.ResetAppRequested += (s, e) => ResetAppRequested?.Invoke(this, e);
            SidebarControl.UserActivity += (s, e) => UserActivity?.Invoke(this, e);
            // Marks Dashboard as this sidebar's current page, since the sidebar only appears on
            // this view.
            SidebarControl.SetCurrentPage(AdminPage.Dashboard);

            // One shared keyboard retargets on focus: numeric for the phone field, full for the
            // URL field.
            PhoneNumberInput.GotFocus += (s, e) => ShowKeyboard(PhoneNumberInput, numericOnly: true);
            UpdateInstallerUrlInput.GotFocus += (s, e) => ShowKeyboard(UpdateInstallerUrlInput, numericOnly: false);
            VKeyboard.DonePressed += (s, e) => VKeyboard.IsKeyboardVisible = false;

            // Texts are re-applied on every language change and once now for the current language.
            LanguageService.LanguageChanged += (_, _) => ApplyLanguage();
            ApplyLanguage();
        }

        private void ApplyLanguage()
        {
            UserEnrollmentTitleText.Text = LanguageService.Get("UserEnrollment");
            EnrollDescriptionText.Text = LanguageService.Get("EnrollDescription");
            IdentityInformationHeader.Text = LanguageService.Get("IdentityInformation");
            PhoneNumberLabel.Text = LanguageService.Get("PhoneNumber");
            PhoneInputHintText.Text = LanguageService.Get("PhoneInputHint");
            BiometricEnrollmentHeader.Text = LanguageService.Get("BiometricEnrollment");
            PlaceUserFingerLine1Text.Text = LanguageService.Get("PlaceUserFingerLine1");
            PlaceUserFingerLine2Text.Text = LanguageService.Get("PlaceUserFingerLine2");
            StartCaptureBtnText.Text = LanguageService.Get("StartCapture");
            ApplicationUpdatesHeader.Text = LanguageService.Get("ApplicationUpdates");
            UpdateDescriptionText.Text = LanguageService.Get("UpdateDescription");
            UpdateInstallerUrlLabel.Text = LanguageService.Get("UpdateInstallerUrl");
            UpdateInstallerUrlHintText.Text = LanguageService.Get("UpdateInstallerUrlHint");
            InstallUpdateBtnText.Text = LanguageService.Get("InstallLatestUpdate");
        }

        /// <summary>
        /// The window hands the current admin session here on entry and on each navigation to this
        /// page.
        /// </summary>
        public void SetSession(AdminSession session)
        {
            SidebarControl.SetSession(session);
        }

        public void RefreshSession()
        {
            SidebarControl.RefreshSession();
        }

        private void ShowKeyboard(TextBox target, bool numericOnly)
        {
            VKeyboard.TargetTextBox = target;
            VKeyboard.IsNumericOnly = numericOnly;
            VKeyboard.IsKeyboardVisible = true;
        }

        private void StartCaptureButton_Click(object sender, RoutedEventArgs e)
        {
            UserActivity?.Invoke(this, EventArgs.Empty);
            string phone = PhoneNumberInput.Text;
            // Only digits are counted, so separators pass and are ignored: "555-123-4567" has 10
            // digits and is accepted, while fewer than 7 or more than 15 show an error. The text
            // is sent as typed, not stripped.
            int digits = phone.Count(char.IsDigit);

            // Whitespace-only input is reported as missing before the digit checks run.
            if (string.IsNullOrWhiteSpace(phone))
                ShowMessage(LanguageService.Get("PhoneRequiredBeforeCapture"), true);
            else if (digits < 7)
                ShowMessage(LanguageService.Get("PhoneTooShort"), true);
            else if (digits > 15)
                ShowMessage(LanguageService.Get("PhoneInvalidRange"), true);
            else
            {
                // Hides any earlier message before handing off; the enrollment result comes back
                // through ShowMessage.
                MessageBar.Visibility = Visibility.Collapsed;
                EnrollmentRequested?.Invoke(this, phone);
            }
        }

        private async void InstallUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            UserActivity?.Invoke(this, EventArgs.Empty);
            // The normalised URI, not the raw text, is downloaded; an invalid or null result stops
            // before the confirmation.
            if (!AppUpdateService.TryNormalizeInstallerUrl(UpdateInstallerUrlInput.Text, out var installerUri) || installerUri == null)
            {
                ShowMessage(LanguageService.Get("UpdateUrlInvalid"), true);
                return;
            }

            // No is the default answer, so the update starts only on an explicit Yes.
            if (MessageBox.Show(LanguageService.Get("PopupUpdateConfirm"), LanguageService.Get("PopupTitleUpdateConfirm"),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            try
            {
                // Disabled during the download so a second press cannot start another one.
                InstallUpdateButton.IsEnabled = false;
                ShowMessage(LanguageService.Get("UpdateDownloading"), false);
                string installerPath = await _updateService.DownloadInstallerAsync(installerUri.ToString());
                await LoggerService.Instance.InfoAsync("AppUpdate", $"Installer downloaded to {installerPath}");

                MessageBox.Show(LanguageService.Get("PopupUpdateInstalling"), LanguageService.Get("PopupTitleUpdateInstalling"),
                    MessageBoxButton.OK, MessageBoxImage.Information);
                // The install is scheduled with the current executable path, or an empty string
                // when it is unknown, and the application then shuts down.
                _updateService.ScheduleSilentInstallAndRestart(installerPath, Environment.ProcessPath ?? string.Empty);
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                await LoggerService.Instance.ErrorAsync("AppUpdate", "Update failed", ex);
                // Failures are logged and shown in the red bar with the exception message
                // formatted into the localised text; the finally re-enables the button.
                ShowMessage(string.Format(LanguageService.Get("UpdateFailed"), ex.Message), true);
            }
            finally
            {
                InstallUpdateButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Displays a status bar notification (red for errors, green otherwise).
        /// </summary>
        public void ShowMessage(string message, bool isError)
        {
            // Builds new brushes on each call: red (204, 0, 0) for errors, green (23, 191, 99)
            // otherwise, both with white text.
            MessageBar.Background = isError
                ? new SolidColorBrush(Color.FromRgb(204, 0, 0))
                : new SolidColorBrush(Color.FromRgb(23, 191, 99));
            MessageText.Text = message;
            MessageText.Foreground = new SolidColorBrush(Colors.White);
            MessageBar.Visibility = Visibility.Visible;
        }
    }
}
