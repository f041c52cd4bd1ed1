/*
 * Runs a fingerprint clocking kiosk in one window. On load it either shows the organisational-ID
 * activation panel or builds the services and shows the start view. A one-minute timer reloads
 * today's schedules; outside every slot the kiosk is paused, otherwise a single capture loop sends
 * each scanned template to the clocking service and shows the result. The flags _isPaused,
 * _inAdmin and _isCapturing, together with the current _captureCts, decide whether that loop runs,
 * and most state changes cancel the current capture so the loop re-checks them. The admin panel,
 * three-scan enrollment and app reset all swap views in WorkArea and restart or stop the loop.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using NorviVik.Controls;
using NorviVik.Models;
using NorviVik.Services;
using NorviVik.Utilities;
using NorviVik.Views;

namespace NorviVik;

/// <summary>
/// Kiosk window: activation, the clock-in / clock-out screen and the admin panel, joined to the services.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Pause after each good enrollment scan before the next prompt appears.
    /// </summary>
    private const int EnrollmentScanPauseMs = 1000;
    /// <summary>
    /// How long the enrollment success or failure page stays before the dashboard returns.
    /// </summary>
    private const int EnrollmentResultDisplayMs = 3000;

    /// <summary>
    /// One instance shared by every service built in StartKioskAsync, which sets its
    /// OrganizationPin before creating them.
    /// </summary>
    private readonly AppConfiguration _config = new();
    private readonly LoggerService _logger = LoggerService.Instance;
    private readonly UsbDeviceMonitor _usbMonitor = new();
    /// <summary>
    /// Once started in StartKioskAsync, it reloads the schedule each minute so the kiosk pauses or
    /// resumes as slots begin and end; ResetApp and Window_Closed stop it.
    /// </summary>
    private readonly DispatcherTimer _scheduleTimer = new() { Interval = TimeSpan.FromMinutes(1) };

    // Views, made once and reused
    private readonly StartupView _startupView = new();
    private readonly FingerprintCapturedView _fingerprintCapturedView = new();
    private readonly AuthenticatingView _authenticatingView = new();
    private readonly QuestionResponseView _questionResponseView = new();
    private readonly AdminDashboardView _dashboardView = new();
    private readonly ApiConfigurationView _apiConfigurationView = new();
    private readonly FingerprintEnrollmentView _enrollmentView = new();
    private readonly EnrollmentStep3View _enrollmentStep3View = new();
    private readonly EnrollmentFailedView _enrollmentFailedView = new();

    // Services, made when the kiosk starts with an activated organisational ID
    private FingerprintService? _fingerprintService;
    private ClockingService? _clockingService;
    private AdminService? _adminService;
    private TranslationService? _translationService;
    private ResponseHandler? _responseHandler;

    /// <summary>
    /// The direction the next capture uses; it starts as clock-in to match the footer set in the
    /// constructor.
    /// </summary>
    private bool _isClockIn = true;
    /// <summary>
    /// Starts true so nothing captures until LoadScheduleAsync finds an active schedule slot.
    /// </summary>
    private bool _isPaused = true;
    /// <summary>
    /// _isCapturing stops a second capture loop from starting; _inAdmin keeps the loop stopped
    /// while the admin panel is open.
    /// </summary>
    private bool _isCapturing;
    private bool _inAdmin;
    /// <summary>
    /// Replaced on each capture round; cancelling it aborts the pending capture so the loop
    /// re-evaluates CanListen and picks up the direction.
    /// </summary>
    private CancellationTokenSource? _captureCts;
    private AdminSession? _adminSession;
    /// <summary>
    /// Cancelled when enrollment is abandoned (cancel button, admin exit, reset or close);
    /// EnrollUserAsync checks it after each await.
    /// </summary>
    private CancellationTokenSource? _enrollmentCts;

    public MainWindow()
    {
        InitializeComponent();

        // These handlers are attached once for the window's lifetime; the views are reused, so
        // nothing is detached.
        LanguageService.LanguageChanged += (_, _) => ApplyLanguage();
        ActivationKeyboard.TargetTextBox = OrgIdInput;
        OrgIdInput.GotFocus += (_, _) => ActivationKeyboard.IsKeyboardVisible = true;
        ActivationKeyboard.DonePressed += (_, _) => ActivationKeyboard.IsKeyboardVisible = false;

        _startupView.ClockInRequested += (_, _) => SetDirection(isClockIn: true);
        _startupView.ClockOutRequested += (_, _) => SetDirection(isClockIn: false);
        _startupView.AdminAccessRequested += (_, _) => OpenAdminPanel();
        _startupView.ScannerReconnectRequested += async (_, _) => await ReinitializeScannerAsync();
        _startupView.UpdateClockModeFooterMessage(true);

        // A device arrival reinitialises the scanner and restarts listening; a removal only
        // re-verifies it and cancels the capture if the scanner is gone.
        _usbMonitor.DeviceArrival += async (_, _) => await ReinitializeScannerAsync();
        _usbMonitor.DeviceRemoval += async (_, _) => await VerifyScannerAsync();
        _scheduleTimer.Tick += async (_, _) => await LoadScheduleAsync();

        // Admin panel pages
        _dashboardView.NavigationRequested += (_, e) => ShowAdminPage(e.RequestedPage);
        // Any sidebar activity refreshes the shared admin session both in the model and in that
        // view's sidebar.
        _dashboardView.UserActivity += (_, _) => { _adminSession?.RefreshSession(); _dashboardView.RefreshSession(); };
        _dashboardView.ResetAppRequested += (_, _) => ResetApp();
        _dashboardView.ExitRequested += async (_, _) => await ExitAdminPanelAsync();
        _dashboardView.EnrollmentRequested += async (_, phone) => await EnrollUserAsync(phone);
        _apiConfigurationView.NavigationRequested += (_, e) => ShowAdminPage(e.RequestedPage);
        _apiConfigurationView.UserActivity += (_, _) => { _adminSession?.RefreshSession(); _apiConfigurationView.RefreshSession(); };
        _apiConfigurationView.ResetAppRequested += (_, _) => ResetApp();
        _apiConfigurationView.ExitRequested += async (_, _) => await ExitAdminPanelAsync();
        // After API settings are saved, the live clocking and admin services re-read their
        // configuration instead of being rebuilt.
        _apiConfigurationView.ConfigurationSaved += (_, _) =>
        {
            _clockingService?.RefreshConfiguration();
            _adminService?.RefreshConfiguration();
        };
        // The token is cancelled first so the pending EnrollUserAsync returns without touching the
        // views; then the dashboard is shown.
        _enrollmentView.CancelRequested += (_, _) =>
        {
            _enrollmentCts?.Cancel();
            ShowAdminPage(AdminPage.Dashboard);
        };
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // The monitor is given the window here, once its native source exists, rather than in the
        // constructor.
        _usbMonitor.Start(this);
    }

    private void ApplyLanguage()
    {
        // Only the activation panel's texts live in this window; each view subscribes to
        // LanguageChanged itself.
        LanguageToggleButton.Content = LanguageService.Get("LangToggleLabel");
        ActivationTitleText.Text = LanguageService.Get("ActivateBiogate");
        ActivationPromptText.Text = LanguageService.Get("EnterOrgIdToBeginSetup");
        VerifyButtonText.Text = LanguageService.Get("VerifyAndContinue");
    }

    private void LanguageToggleButton_Click(object sender, RoutedEventArgs e)
    {
        // Toggles between the two languages and saves the choice; the LanguageChanged subscription
        // then redraws the texts.
        LanguageService.SetLanguage(LanguageService.IsYiddish ? AppLanguage.English : AppLanguage.Yiddish);
        LanguageService.SavePreference();
    }

    // ── Activation and start ────────────────────────────────────────────────

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // When the saved activation reports activated, its organisational ID starts the kiosk
        // directly; otherwise the activation panel is shown.
        ApplyLanguage();
        var activation = ActivationConfigurationModel.LoadFromFile();
        if (activation.CheckIsActivated())
            await StartKioskAsync(activation.OrganizationalId, afterActivation: false);
        else
            ShowActivationPanel();
    }

    private void ShowActivationPanel()
    {
        // Clearing WorkArea removes whatever view was showing, so only the activation panel
        // remains.
        WorkArea.Content = null;
        OrgIdInput.Text = string.Empty;
        ActivationMessageText.Text = string.Empty;
        ActivationPanel.Visibility = Visibility.Visible;
    }

    private async void VerifyButton_Click(object sender, RoutedEventArgs e)
    {
        string orgId = OrgIdInput.Text.Trim();
        // An empty or whitespace-only entry fails before Activate is tried; a false result from
        // Activate shows the same message.
        if (orgId.Length == 0 || !ActivationConfigurationModel.LoadFromFile().Activate(orgId))
        {
            ActivationMessageText.Text = LanguageService.Get("PleaseEnterValidOrgId");
            return;
        }

        ActivationMessageText.Text = LanguageService.Get("ActivatingKiosk");
        // The ID is also saved as the server configuration's organisation PIN before the kiosk
        // starts.
        var serverConfig = ServerConfigurationModel.LoadFromFile();
        serverConfig.OrganizationPin = orgId;
        serverConfig.SaveToFile();
        await _logger.InfoAsync("Activation", $"Kiosk activated for organization {orgId}");
        await StartKioskAsync(orgId, afterActivation: true);
    }

    private async Task StartKioskAsync(string orgId, bool afterActivation)
    {
        try
        {
            // Disposes any services from an earlier start, for example after a reset and
            // re-activation, so only one set is held.
            DisposeServices();
            _config.OrganizationPin = orgId;
            _fingerprintService = new FingerprintService(_config);
            _clockingService = new ClockingService(_config);
            _adminService = new AdminService(orgId);
            _translationService = new TranslationService();
            // The response handler shares the clocking service and the config, and receives the
            // granted, denied and question views it shows.
            _responseHandler = new ResponseHandler(_clockingService, _config, _translationService,
                new AudioService(_config), new VisualFeedbackService());
            _responseHandler.InitializeViews(new AccessGrantedView(), new AccessDeniedView(), _questionResponseView);

            ActivationPanel.Visibility = Visibility.Collapsed;
            // The start view appears before the scanner is initialised, so the screen is not blank
            // while initialisation runs.
            WorkArea.Content = _startupView;

            bool connected = await _fingerprintService.InitializeDeviceAsync();
            _startupView.UpdateConnectionStatus(connected);
            // A missing scanner only warns; startup continues so the schedule still loads and a
            // later device arrival can start listening.
            if (!connected)
            {
                MessageBox.Show(LanguageService.Get("PopupScannerError"), LanguageService.Get("PopupTitleScannerError"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // The first schedule load decides whether listening starts now; the timer repeats it
            // each minute.
            await LoadScheduleAsync();
            _scheduleTimer.Start();
        }
        catch (Exception ex)
        {
            // Popup wording depends on whether this run follows a fresh activation; the exception
            // message is formatted into it, and the timer stays stopped.
            await _logger.ErrorAsync("MainWindow", "Failed to start the kiosk", ex);
            MessageBox.Show(
                string.Format(LanguageService.Get(afterActivation ? "PopupActivationSuccessInitFailed" : "PopupInitFailed"), ex.Message),
                LanguageService.Get(afterActivation ? "PopupTitleActivationError" : "PopupTitleInitError"),
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    // ── Schedule and pause ──────────────────────────────────────────────────

    private async Task LoadScheduleAsync()
    {
        // Nothing to do before the kiosk has started.
        if (_clockingService == null) return;

        var result = await _clockingService.GetSchedulesAsync();
        if (ActivationPanel.Visibility == Visibility.Visible) return; // reset while the schedule was loading
        int now = TimeUtilities.GetCurrentTimeAsSeconds();
        // Takes the first schedule for today's weekday whose range contains the current time; on a
        // Monday, (int)DateTime.Now.DayOfWeek is 1, so only schedules with DayOfWeek 1 count. A
        // failed request counts as no schedule, so the kiosk pauses.
        var active = result.Success
            ? result.Schedules?.Where(s => s.DayOfWeek == (int)DateTime.Now.DayOfWeek).FirstOrDefault(s => s.IsTimeWithinSchedule(now))
            : null;

        // Pausing also blocks admin access on the start view and cancels a running capture, so the
        // loop ends on its next CanListen check.
        _isPaused = active == null;
        _startupView.SetAdminAccessBlocked(_isPaused);
        if (active == null)
        {
            _startupView.ShowPausedState(LanguageService.Get("Paused"), result.IsServerDown);
            _captureCts?.Cancel();
            return;
        }

        // Inside a slot, the ready state shows its hours and the live scanner status before
        // listening starts; StartListening returns at once if a loop already runs, so the minute
        // tick never starts a second one.
        _startupView.UpdateScheduleDisplay($"{active.StartTimeFormatted} - {active.EndTimeFormatted}", true);
        _startupView.ShowReadyState();
        _startupView.UpdateConnectionStatus(_fingerprintService?.IsDeviceConnected() == true);
        StartListening();
    }

    // ── Clocking ────────────────────────────────────────────────────────────

    private bool CanListen(FingerprintService scanner) =>
        !_isPaused && !_inAdmin && scanner == _fingerprintService && scanner.IsDeviceConnected();

    /// <summary>One capture loop at a time, clocking in the current direction while the kiosk is ready.</summary>
    private async void StartListening()
    {
        // Captured once so the loop stays bound to this instance; CanListen stops the loop if the
        // field changes.
        var scanner = _fingerprintService;
        if (_isCapturing || scanner == null || !CanListen(scanner)) return;

        // Set before the first await, so calls from timers or events that arrive while the loop
        // runs return immediately.
        _isCapturing = true;
        try
        {
            while (CanListen(scanner))
            {
                // A new source each round; SetDirection, pausing, admin entry and scanner events
                // cancel only the capture in flight.
                _captureCts = new CancellationTokenSource();
                // Read before capturing; a direction change cancels the capture, so a template is
                // clocked in the direction that was in force when its capture began.
                bool isClockIn = _isClockIn;
                var capture = await scanner.CaptureFingerprintAsync(_captureCts.Token);

                // Cancelled or timed-out captures just loop and re-check CanListen, which is how
                // pause or admin entry ends the loop.
                if (capture.IsCancelled || capture.IsTimeout)
                    continue;

                // A disconnection ends the loop; ReinitializeScannerAsync on device arrival starts
                // a new one.
                if (capture.IsHardwareDisconnection)
                {
                    _startupView.UpdateConnectionStatus(false);
                    break;
                }

                // Any other failed capture shows the error overlay for the denied display time,
                // then listening resumes.
                if (!capture.IsSuccessful || capture.TemplateData == null)
                {
                    await ShowResultAsync("error", capture.ErrorMessage ?? string.Empty, null);
                    continue;
                }

                // Awaited so the next capture starts only after the result overlay is hidden.
                await ClockAsync(capture.TemplateData, isClockIn);
            }
        }
        catch (Exception ex)
        {
            // An exception ends the loop, and the start view is restored unless the admin panel
            // now owns WorkArea; the finally clears the flag so a schedule tick or scanner event
            // can restart it.
            await _logger.ErrorAsync("MainWindow", "Clocking loop stopped", ex);
            if (!_inAdmin) WorkArea.Content = _startupView;
        }
        finally
        {
            _isCapturing = false;
        }
    }

    private void SetDirection(bool isClockIn)
    {
        _isClockIn = isClockIn;
        _startupView.UpdateClockModeFooterMessage(isClockIn);
        _captureCts?.Cancel(); // direction change: the loop captures again in the new direction
    }

    private async Task ClockAsync(byte[] template, bool isClockIn)
    {
        // Shows the captured view for the configured time, then the authenticating view with a
        // one-second elapsed-time ticker that runs during the server call.
        WorkArea.Content = _fingerprintCapturedView;
        await Task.Delay(_config.FingerprintCapturedDisplayMs);

        WorkArea.Content = _authenticatingView;
        _authenticatingView.StartAuthentication();
        _authenticatingView.SetAuthenticationStep(AuthenticationStep.Connecting);
        var elapsedTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        elapsedTimer.Tick += (_, _) => _authenticatingView.UpdateTimeElapsed();
        elapsedTimer.Start();

        ApiResponse response;
        try
        {
            _authenticatingView.SetAuthenticationStep(AuthenticationStep.SendingData);
            response = await _clockingService!.SubmitClockingAsync(template, isClockIn);
        }
        finally
        {
            // Stops the ticker even when the submission throws; the exception then ends the
            // capture loop.
            elapsedTimer.Stop();
        }
        _authenticatingView.SetAuthenticationStep(AuthenticationStep.ReceivingResult);
        _authenticatingView.SetAuthenticationStep(AuthenticationStep.Complete);

        // The handler shows its own views in WorkArea and returns the status and texts that
        // ShowResultAsync lays over the start view.
        var (status, message, additionalMessage) = await _responseHandler!.HandleResponseAsync(response, WorkArea, isClockIn: isClockIn);
        await ShowResultAsync(status, message, additionalMessage);
    }

    private async Task ShowResultAsync(string status, string? message, string? additionalMessage)
    {
        WorkArea.Content = _startupView;
        _startupView.ShowResultOverlay(status, message ?? string.Empty, additionalMessage);
        // Only the status "success" uses the granted display time; every other status, including
        // "error", uses the denied time.
        await Task.Delay(status == "success" ? _config.AccessGrantedDisplayMs : _config.AccessDeniedDisplayMs);
        _startupView.HideResultOverlay();
    }

    // ── Scanner ─────────────────────────────────────────────────────────────

    private async Task ReinitializeScannerAsync()
    {
        if (_fingerprintService == null) return;

        // Cancels any capture so a running loop stops waiting on the old connection; if that loop
        // is still running it continues on the re-initialised device and StartListening returns.
        _captureCts?.Cancel();
        bool connected = await _fingerprintService.InitializeDeviceAsync();
        _startupView.UpdateConnectionStatus(connected);
        StartListening();
    }

    private async Task VerifyScannerAsync()
    {
        if (_fingerprintService == null) return;

        // Any USB removal triggers this; only a lost connection cancels the capture, and the loop
        // then ends through CanListen.
        bool connected = await _fingerprintService.VerifyConnectionAsync();
        _startupView.UpdateConnectionStatus(connected);
        if (!connected)
            _captureCts?.Cancel();
    }

    // ── Admin panel ─────────────────────────────────────────────────────────

    private void OpenAdminPanel()
    {
        // The flag is set and the capture cancelled before the modal prompt, so no clocking
        // happens while it is open; declining undoes both.
        _inAdmin = true;
        _captureCts?.Cancel();

        if (MessageBox.Show(LanguageService.Get("PopupAdminAccess"), LanguageService.Get("PopupTitleAdminAccess"),
            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
        {
            _inAdmin = false;
            StartListening();
            return;
        }

        // A new session on each entry, named from the localised text current at that moment.
        _adminSession = new AdminSession { AdminName = LanguageService.Get("Administrator") };
        _adminSession.RefreshSession();
        // Both sidebars follow this session, so a timer left from an earlier session cannot end this one.
        _dashboardView.SetSession(_adminSession);
        _apiConfigurationView.SetSession(_adminSession);
        ShowAdminPage(AdminPage.Dashboard);
    }

    private void ShowAdminPage(AdminPage page)
    {
        // Navigation arriving after the session ended, such as a late sidebar event, is ignored.
        if (_adminSession == null) return;

        if (page == AdminPage.ApiConfiguration)
        {
            _apiConfigurationView.SetSession(_adminSession);
            // Re-reads the current configuration on each visit before the page is shown.
            _apiConfigurationView.LoadCurrentConfiguration();
            WorkArea.Content = _apiConfigurationView;
        }
        else
        {
            _dashboardView.SetSession(_adminSession);
            WorkArea.Content = _dashboardView;
        }
    }

    private async Task ExitAdminPanelAsync()
    {
        var session = _adminSession;
        if (session == null) return; // a sidebar timer of a panel that is not shown

        // Cleared first so a second exit request from the other sidebar returns at the null check;
        // enrollment is cancelled so its pending steps do not redraw admin pages.
        _adminSession = null;
        _enrollmentCts?.Cancel();
        // Only an expired session is announced; an exit while the session is still valid is
        // silent.
        if (!session.IsValid)
        {
            MessageBox.Show(LanguageService.Get("PopupSessionExpired"), LanguageService.Get("PopupTitleSessionExpired"),
                MessageBoxButton.OK, MessageBoxImage.Information);
        }

        _inAdmin = false;
        WorkArea.Content = _startupView;
        // Reloading the schedule decides whether listening resumes or the kiosk stays paused.
        await LoadScheduleAsync();
    }

    private async Task EnrollUserAsync(string phoneNumber)
    {
        // The ID is re-read from the activation file rather than taken from _config.
        string orgId = ActivationConfigurationModel.LoadFromFile().OrganizationalId;
        var scanner = _fingerprintService;
        if (string.IsNullOrWhiteSpace(orgId))
        {
            _dashboardView.ShowMessage(LanguageService.Get("OrgIdNotConfigured"), true);
            return;
        }
        if (scanner == null || !scanner.IsDeviceConnected())
        {
            _dashboardView.ShowMessage(LanguageService.Get("FingerprintScannerNotConnected"), true);
            return;
        }

        // A new token for this run; every await below is followed by a check, so an abandoned
        // enrollment changes no view. The capture loop is stopped by _inAdmin, so the scanner
        // serves only this run.
        var cts = _enrollmentCts = new CancellationTokenSource();
        _enrollmentView.ResetAllState();
        WorkArea.Content = _enrollmentView;

        // The user ID is a fresh GUID in "N" format, 32 hex digits without hyphens;
        // TemplatesCreated is fixed at 3 to match the loop below.
        var data = new UserEnrollmentData
        {
            UserId = Guid.NewGuid().ToString("N"),
            PhoneNumber = phoneNumber,
            OrganizationId = orgId,
            TemplatesCreated = 3
        };

        // Scan 1 fills the main template, scan 2 the verification template and scan 3 the third;
        // any failed scan ends enrollment on the failure page.
        for (int scan = 1; scan <= 3; scan++)
        {
            _enrollmentView.PrepareForScan(scan);
            var capture = await scanner.CaptureFingerprintAsync(cts.Token);
            // Checked before the capture result, because cancellation is what ends the capture
            // when the admin leaves.
            if (cts.IsCancellationRequested) return;
            if (!capture.IsSuccessful)
            {
                await ShowEnrollmentResultAsync(false, capture.ErrorMessage ?? string.Empty, cts);
                return;
            }

            _enrollmentView.ShowCapturedState(capture.QualityScore);
            _enrollmentView.MarkScanComplete(scan, capture.QualityScore);
            // Each good scan refreshes the admin session while enrollment is under way.
            _adminSession?.RefreshSession();
            switch (scan)
            {
                case 1: (data.FingerprintTemplate, data.FirstTemplateQuality) = (capture.TemplateData, capture.QualityScore); break;
                case 2: (data.VerificationTemplate, data.SecondTemplateQuality) = (capture.TemplateData, capture.QualityScore); break;
                default: (data.ThirdTemplate, data.ThirdTemplateQuality) = (capture.TemplateData, capture.QualityScore); break;
            }

            await Task.Delay(EnrollmentScanPauseMs);
            if (cts.IsCancellationRequested) return;
        }

        var result = await _adminService!.EnrollUserAsync(data);
        if (cts.IsCancellationRequested) return;
        if (result.Success)
            _enrollmentStep3View.SetEnrollmentDetails(result.RecordId ?? data.UserId, data.TemplatesCreated);
        await ShowEnrollmentResultAsync(result.Success, result.Message, cts);
    }

    /// <summary>Shows the enrollment result for a few seconds, then the Enroll New User page with its message.</summary>
    private async Task ShowEnrollmentResultAsync(bool success, string message, CancellationTokenSource cts)
    {
        // The message appears twice: on the failure page for errors, then on the dashboard's
        // message bar in red or green.
        if (!success)
            _enrollmentFailedView.SetErrorMessage(message);
        WorkArea.Content = success ? _enrollmentStep3View : _enrollmentFailedView;

        await Task.Delay(EnrollmentResultDisplayMs);
        // If enrollment was cancelled during the display, the dashboard is not forced back, since
        // exit or reset has already chosen the screen.
        if (cts.IsCancellationRequested) return;

        _adminSession?.RefreshSession();
        ShowAdminPage(AdminPage.Dashboard);
        _dashboardView.ShowMessage(message, !success);
    }

    private void ResetApp()
    {
        try
        {
            // Only a successful deactivation clears state; the services stay built until the next
            // StartKioskAsync disposes them.
            if (!ActivationConfigurationModel.LoadFromFile().Deactivate())
            {
                MessageBox.Show(LanguageService.Get("PopupResetFailed"), LanguageService.Get("PopupTitleResetFailed"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show(LanguageService.Get("PopupResetSuccess"), LanguageService.Get("PopupTitleResetComplete"),
                MessageBoxButton.OK, MessageBoxImage.Information);
            // Pausing, stopping the timer and cancelling both tokens end the capture loop,
            // schedule reloads and any enrollment before the activation panel replaces the view.
            _isPaused = true;
            _scheduleTimer.Stop();
            _captureCts?.Cancel();
            _enrollmentCts?.Cancel();
            _adminSession = null;
            _inAdmin = false;
            ShowActivationPanel();
        }
        catch (Exception ex)
        {
            MessageBox.Show(string.Format(LanguageService.Get("PopupResetError"), ex.Message), LanguageService.Get("PopupTitleResetError"),
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    // ── Shutdown ────────────────────────────────────────────────────────────

    private void Window_Closed(object? sender, EventArgs e)
    {
        // Cancellation and the timer stop come first, then the monitor and the services are
        // released.
        _captureCts?.Cancel();
        _enrollmentCts?.Cancel();
        _scheduleTimer.Stop();
        _usbMonitor.Dispose();
        DisposeServices();
    }

    private void DisposeServices()
    {
        // Disposes the four disposable services and nulls all five references; the response
        // handler is only dropped. The null fields make CanListen and the handlers treat the kiosk
        // as not started.
        _fingerprintService?.Dispose();
        _clockingService?.Dispose();
        _adminService?.Dispose();
        _translationService?.Dispose();
        _fingerprintService = null;
        _clockingService = null;
        _adminService = null;
        _translationService = null;
        _responseHandler = null;
    }
}
