/*
 * Admin page for editing the server base URL and the enrollment, clock-in and clock-out endpoints.
 * LoadCurrentConfiguration copies the stored server configuration into four text boxes, the test
 * button sends one GET to the typed base URL, and the save button checks that URL and writes a new
 * configuration that keeps the stored values it does not edit. The sidebar's navigation, exit,
 * reset and activity events are re-raised from this view, so hosts subscribe here rather than to
 * the sidebar. The message bar is the single status area that every action writes to through
 * ShowMessage.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using NorviVik.Models;
using NorviVik.Services;
using NorviVik.Controls;
using System.Windows.Media;

namespace NorviVik.Views
{
    /// <summary>
    /// View for Administrator API Configuration.
    /// Provides the UI and logic for server configuration.
    /// </summary>
    public partial class ApiConfigurationView : UserControl
    {
        /// <summary>
        /// Assigned once in the constructor from LoggerService.Instance and used by the load, test
        /// and save paths.
        /// </summary>
        private readonly LoggerService _logger;

        /// <summary>
        /// Event triggered when navigation to a different admin page is requested.
        /// </summary>
        public event EventHandler<AdminNavigationEventArgs>? NavigationRequested;

        /// <summary>
        /// Event triggered when the administrator exits back to the kiosk.
        /// </summary>
        public event EventHandler? ExitRequested;

        /// <summary>
        /// Event triggered when the administrator requests an application reset.
        /// </summary>
        public event EventHandler? ResetAppRequested;

        /// <summary>
        /// Event triggered when user activity occurs in the admin panel.
        /// </summary>
        public event EventHandler? UserActivity;

        /// <summary>
        /// Event triggered when configuration has been saved successfully.
        /// </summary>
        public event EventHandler? ConfigurationSaved;

        /// <summary>
        /// ApiConfigurationView constructor.
        /// Initializes components, logger, sidebar and virtual keyboard.
        /// </summary>
        public ApiConfigurationView()
        {
            // Must run before any named control is touched, because the sidebar, inputs and
            // keyboard below are created by the XAML load.
            InitializeComponent();

            _logger = LoggerService.Instance;

            // Hook sidebar events
            SidebarControl.NavigationRequested += (s, e) => NavigationRequested?.Invoke(this, e);
            // Each handler replaces the sidebar as sender with this view, so subscribers see the
            // page they attached to.
            SidebarControl.ExitRequested += (s, e) => ExitRequested?.Invoke(this, e);
            SidebarControl.ResetAppRequested += (s, e) => ResetAppRequested?.Invoke(this, e);
            SidebarControl.UserActivity += (s, e) => UserActivity?.Invoke(this, e);

            // Set current page
            SidebarControl.SetCurrentPage(AdminPage.ApiConfiguration);

            // Only these four boxes get the on-screen keyboard, and each focus change retargets
            // the one shared keyboard to the box that gained focus.
            foreach (var tb in new[]
            {
                PrimaryServerUrlInput, EnrollmentEndpointInput,
                ClockInEndpointInput, ClockOutEndpointInput
            })
            {
                tb.GotFocus += (s, e) =>
                {
                    VKeyboard.TargetTextBox = s as TextBox;
                    VKeyboard.IsKeyboardVisible = true;
                };
            }
            // Done only hides the keyboard; TargetTextBox stays set until another box gains focus.
            VKeyboard.DonePressed += (s, e) => VKeyboard.IsKeyboardVisible = false;

            // The subscription re-labels the page on every language switch, and the direct call
            // after it sets the labels for the language already active at construction.
            LanguageService.LanguageChanged += (_, _) => ApplyLanguage();
            ApplyLanguage();
        }

        /// <summary>
        /// Each label is fetched by a fixed key, so adding a label means adding a line here and a
        /// key in LanguageService.
        /// </summary>
        private void ApplyLanguage()
        {
            BreadcrumbAdminText.Text = LanguageService.Get("Administration");
            BreadcrumbApiConfigText.Text = LanguageService.Get("ApiConfiguration");
            ApiConfigTitleText.Text = LanguageService.Get("ApiConfigTitle");
            ServerEndpointsHeader.Text = LanguageService.Get("ServerEndpoints");
            PrimaryServerUrlLabel.Text = LanguageService.Get("PrimaryServerUrl");
            EnrollmentEndpointLabel.Text = LanguageService.Get("EnrollmentEndpoint");
            ClockInEndpointLabel.Text = LanguageService.Get("ClockInEndpoint");
            ClockOutEndpointLabel.Text = LanguageService.Get("ClockOutEndpoint");
            TestConnectionBtnText.Text = LanguageService.Get("TestConnection");
            SaveSettingsBtnText.Text = LanguageService.Get("SaveSettings");
        }

        /// <summary>
        /// Updates session from external authenticated login.
        /// </summary>
        /// <param name="session">The active admin session.</param>
        public void SetSession(AdminSession session)
        {
            // Session state lives in the sidebar; this view only forwards it.
            SidebarControl.SetSession(session);
        }

        /// <summary>
        /// Refreshes the header session display.
        /// </summary>
        public void RefreshSession()
        {
            SidebarControl.RefreshSession();
        }

        /// <summary>
        /// Fetches active server configurations and populates the UI input fields.
        /// </summary>
        public void LoadCurrentConfiguration()
        {
            try
            {
                // Null configuration fields become empty text, so the boxes never show stale
                // values from an earlier load.
                var config = ServerConfigurationModel.LoadFromFile();
                
                PrimaryServerUrlInput.Text = config.BaseApiUrl ?? string.Empty;
                EnrollmentEndpointInput.Text = config.EnrollmentEndpoint ?? string.Empty;
                ClockInEndpointInput.Text = config.ClockInEndpoint ?? string.Empty;
                ClockOutEndpointInput.Text = config.ClockOutEndpoint ?? string.Empty;
                
                // Hide message bar initially
                MessageBar.Visibility = Visibility.Collapsed;
                
                // Wait blocks the calling thread until the log write finishes, so this method
                // returns only after logging.
                _logger.InfoAsync("ApiConfig", "Configuration loaded into form fields").Wait();
            }
            catch (Exception ex)
            {
                _logger.ErrorAsync("ApiConfig", "Error loading configuration", ex).Wait();
                // The boxes keep whatever they held before, since the failure happens before or
                // during the assignments.
                ShowMessage("Failed to load current configuration.", true);
            }
        }

        /// <summary>
        /// Each click first reports user activity, then disables the button so a second test cannot
        /// start while one is running.
        /// </summary>
        private async void TestConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseUserActivity();
            try
            {
                TestConnectionButton.IsEnabled = false;
                ShowMessage("Testing connection...", false);

                // Only presence is checked here; unlike Save, the scheme is not validated, so text
                // such as "abc" reaches GetAsync and fails there.
                string serverUrl = PrimaryServerUrlInput.Text?.Trim() ?? string.Empty;
                if (string.IsNullOrWhiteSpace(serverUrl))
                {
                    ShowMessage("Please enter a Primary Server URL first.", true);
                    // Returning inside try still runs the finally block, which re-enables the
                    // button.
                    return;
                }

                await _logger.InfoAsync("ApiConfig", $"Testing connection to: {serverUrl}");

                bool success = false;
                // A fresh client per test with a 5-second limit; when the limit passes, GetAsync
                // throws TaskCanceledException.
                using var testClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                try
                {
                    // ResponseHeadersRead completes once headers arrive, so the body is never
                    // downloaded.
                    var response = await testClient.GetAsync(serverUrl, HttpCompletionOption.ResponseHeadersRead);
                    // GetAsync does not throw on error status codes, so a 404 or 500 reply still
                    // counts as reachable; only the logged status shows the difference.
                    success = true; // Any non-throwing response means server is alive
                    await _logger.InfoAsync("ApiConfig", $"Connection test result: {response.StatusCode}");
                }
                catch (TaskCanceledException)
                {
                    // Timeout leaves success false, which leads to the "not reachable" message
                    // below.
                    await _logger.WarningAsync("ApiConfig", "Connection test timed out (5s)");
                }
                catch (HttpRequestException ex)
                {
                    // DNS, refused-connection and TLS failures arrive here and also leave success
                    // false.
                    await _logger.WarningAsync("ApiConfig", $"Connection test failed: {ex.Message}");
                }

                if (success)
                {
                    ShowMessage("Connection successful! The server is reachable.", false);
                }
                else
                {
                    ShowMessage("Connection failed. The server is not reachable. Please check the URL.", true);
                }
            }
            catch (Exception ex)
            {
                // Reached by exceptions the inner catches don't handle, for example the exception
                // GetAsync throws when it is given a relative URL such as "abc".
                await _logger.ErrorAsync("ApiConfig", "Error during connection test", ex);
                ShowMessage($"Connection test error: {ex.Message}", true);
            }
            finally
            {
                TestConnectionButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Checks the base URL, then builds and writes a whole new configuration. Nothing is
        /// written when the URL check fails.
        /// </summary>
        private async void SaveSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseUserActivity();
            try
            {
                string url = PrimaryServerUrlInput.Text?.Trim() ?? string.Empty;
                
                if (string.IsNullOrWhiteSpace(url))
                {
                    ShowMessage("Primary Server URL is required.", true);
                    return;
                }

                if (!Uri.TryCreate(url, UriKind.Absolute, out var uriResult) ||
                    (uriResult.Scheme != Uri.UriSchemeHttps && uriResult.Scheme != Uri.UriSchemeHttp))
                {
                    ShowMessage("Primary Server URL must be a valid web address (starting with https:// or http://).", true);
                    return;
                }

                // Load existing config to retain other values (like timeout, maxRetries)
                var existingConfig = ServerConfigurationModel.LoadFromFile();
                // Read only to pick the organization value written as OrganizationPin below.
                var activationConfig = ActivationConfigurationModel.LoadFromFile();

                // Prefer the activation organizational ID, falling back to the stored organization PIN
                string currentOrgId;
                // A blank activation ID falls back to the stored PIN, and then to empty when that
                // PIN is null, so the saved PIN is never null.
                if (string.IsNullOrWhiteSpace(activationConfig.OrganizationalId))
                {
                    currentOrgId = existingConfig.OrganizationPin ?? string.Empty;
                }
                else
                {
                    currentOrgId = activationConfig.OrganizationalId;
                }

                // Create new configuration object
                var newConfig = new ServerConfigurationModel
                {
                    BaseApiUrl = url.EndsWith("/") ? url : url + "/",
                    EnrollmentEndpoint = EnrollmentEndpointInput.Text?.Trim() ?? string.Empty,
                    ClockInEndpoint = ClockInEndpointInput.Text?.Trim() ?? string.Empty,
                    ClockOutEndpoint = ClockOutEndpointInput.Text?.Trim() ?? string.Empty,
                    OrganizationPin = currentOrgId,
                    ConnectionTimeoutSeconds = existingConfig.ConnectionTimeoutSeconds,
                    MaxRetryAttempts = existingConfig.MaxRetryAttempts,
                    ScheduleEndpoint = existingConfig.ScheduleEndpoint,
                    UserManagementEndpoint = existingConfig.UserManagementEndpoint
                };

                if (newConfig.SaveToFile())
                {
                    await _logger.InfoAsync("ApiConfig", $"Configuration saved - Base URL: {newConfig.BaseApiUrl}, " +
                        $"Clock-In: {newConfig.ClockInEndpoint}, " +
                        $"Clock-Out: {newConfig.ClockOutEndpoint}, " +
                        $"Enrollment: {newConfig.EnrollmentEndpoint}");
                    ShowMessage("Settings saved successfully! Changes will take effect immediately.", false);
                    // Raised only after a successful write, so subscribers can reload knowing the
                    // file holds the new values.
                    ConfigurationSaved?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // No exception exists on this path, so null is passed in its place.
                    await _logger.ErrorAsync("ApiConfig", "Failed to save configuration file", null);
                    ShowMessage("Failed to save settings to disk. Please try again.", true);
                }
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("ApiConfig", "Error saving configuration", ex);
                ShowMessage($"Error saving settings: {ex.Message}", true);
            }
        }

        /// <summary>
        /// Displays a status bar notification.
        /// </summary>
        /// <param name="message">The notification text.</param>
        /// <param name="isError">Whether it is an error (red) or success (green).</param>
        public void ShowMessage(string message, bool isError)
        {
            // Red for errors and green otherwise, with white text in both cases. A new brush is
            // built on every call.
            MessageBar.Background = isError 
                ? new SolidColorBrush(Color.FromRgb(204, 0, 0)) // #CC0000
                : new SolidColorBrush(Color.FromRgb(23, 191, 99)); // #17BF63
                
            MessageText.Text = message;
            MessageText.Foreground = new SolidColorBrush(Colors.White);
            // The bar stays visible until LoadCurrentConfiguration collapses it again after a
            // successful load.
            MessageBar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Used by both button handlers so the host sees button presses as activity, not only
        /// sidebar use.
        /// </summary>
        private void RaiseUserActivity()
        {
            UserActivity?.Invoke(this, EventArgs.Empty);
        }
    }
}
