/*
 * Code-behind for the start screen, which shows a ticking clock, the Clock In and Clock Out
 * buttons, a waiting-for-scan panel, a result overlay, and status text for connection, mode and
 * schedule. User clicks raise the events declared at the end, and outside code pushes state back
 * in through the public setters. Each setter caches the last values it received, so ApplyLanguage
 * can rebuild the localized text whenever LanguageService raises LanguageChanged. The button of
 * the current mode is kept disabled, and that mode is remembered so the overlay and ready-state
 * methods can restore it.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using NorviVik.Services;

namespace NorviVik.Views
{
    public partial class StartupView : UserControl
    {
        /// <summary>
        /// Shared, static backgrounds for the result overlay card; ShowResultOverlay picks one by
        /// overlay type.
        /// </summary>
        private static readonly System.Windows.Media.SolidColorBrush OverlaySuccessBrush =
            new(System.Windows.Media.Color.FromRgb(0x00, 0x64, 0x00)); // #006400
        private static readonly System.Windows.Media.SolidColorBrush OverlayErrorBrush =
            new(System.Windows.Media.Color.FromRgb(0xB4, 0x00, 0x00)); // #B40000
        private static readonly System.Windows.Media.SolidColorBrush OverlayWarningBrush =
            new(System.Windows.Media.Color.FromRgb(0x99, 0x3D, 0x00)); // #993D00

        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so the tick handler can write to the text blocks
        /// directly.
        /// </summary>
        private readonly DispatcherTimer _clockTimer;

        // Cached state for re-applying on language change
        private string? _lastDeviceName;
        /// <summary>
        /// A null value means no mode has been chosen, and the footer then shows the "select Clock
        /// In or Out" text. The field starts null even though the constructor sets the buttons to
        /// clock-in mode.
        /// </summary>
        private bool? _lastIsClockInMode;
        /// <summary>
        /// Left empty until UpdateScheduleDisplay runs, and ApplyLanguage skips the schedule while
        /// it is empty.
        /// </summary>
        private string _lastScheduleText = "";
        private bool _lastScheduleIsActive = true;
        private bool _lastIsConnected = true;
        /// <summary>
        /// Non-null while paused. ApplyLanguage then shows this message unchanged instead of
        /// rebuilding the connection text, and UpdateConnectionStatus clears it.
        /// </summary>
        private string? _lastPausedMessage;
        /// <summary>
        /// Restored by HideResultOverlay and ShowReadyState after other calls have changed the
        /// buttons.
        /// </summary>
        private bool _currentModeIsClockIn = true;
        /// <summary>
        /// While true, clicks on the schedule panel do not raise AdminAccessRequested.
        /// </summary>
        private bool _isAdminAccessBlocked = false;

        public StartupView()
        {
            InitializeComponent();
            // Fills the clock at once; otherwise it would stay blank until the first tick a second
            // later.
            UpdateClockAndDate();

            _clockTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _clockTimer.Tick += ClockTimer_Tick;
            _clockTimer.Start();

            // Later language switches re-run ApplyLanguage. The direct call on the next line fills
            // the labels for the current language.
            LanguageService.LanguageChanged += (_, _) => ApplyLanguage();
            ApplyLanguage();
            ApplyModeButtonState(isClockIn: true);
        }

        /// <summary>
        /// Apply current language to all static labels and re-format any dynamic
        /// status text using the cached values. Safe to call at any time.
        /// </summary>
        private void ApplyLanguage()
        {
            ClockInButtonText.Text = LanguageService.Get("ClockIn");
            ClockInSubText.Text    = LanguageService.Get("ClockInArrow");
            ClockOutButtonText.Text = LanguageService.Get("ClockOut");
            ClockOutSubText.Text    = LanguageService.Get("ClockOutArrow");

            // Re-format dynamic labels using cached values
            if (_lastPausedMessage != null)
                ConnectionText.Text = _lastPausedMessage;
            else
                UpdateConnectionStatus(_lastIsConnected, _lastDeviceName);
            // Passes the cached mode through, including null, so the footer is re-localized in
            // whatever state it was last set to.
            UpdateClockModeFooterMessage(_lastIsClockInMode);
            if (!string.IsNullOrEmpty(_lastScheduleText))
                UpdateScheduleDisplay(_lastScheduleText, _lastScheduleIsActive);
        }

        private void ClockTimer_Tick(object? sender, EventArgs e) => UpdateClockAndDate();

        private void UpdateClockAndDate()
        {
            var now = DateTime.Now;
            // 12-hour time with seconds, for example "2:05:09 PM".
            ClockText.Text = now.ToString("h:mm:ss tt");
            DateText.Text = now.ToString("dddd, MMMM d");
        }

        private void ClockInButton_Click(object sender, RoutedEventArgs e)
        {
            // The mode is set and the waiting panel shown before the event is raised, so handlers
            // see the updated UI.
            ApplyModeButtonState(isClockIn: true);
            ShowWaitingForScan(LanguageService.Get("ClockingInPlaceFinger"));
            ClockInRequested?.Invoke(this, EventArgs.Empty);
        }

        private void ClockOutButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyModeButtonState(isClockIn: false);
            ShowWaitingForScan(LanguageService.Get("ClockingOutPlaceFinger"));
            ClockOutRequested?.Invoke(this, EventArgs.Empty);
        }

        private void SchedulePanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_isAdminAccessBlocked)
                return;

            AdminAccessRequested?.Invoke(this, EventArgs.Empty);
        }

        private void ScannerReloadButton_Click(object sender, RoutedEventArgs e)
        {
            ScannerReconnectRequested?.Invoke(this, EventArgs.Empty);
        }

        public void SetAdminAccessBlocked(bool blocked)
        {
            _isAdminAccessBlocked = blocked;
        }

        // ── Modal setters ───────────────────────────────────────────────────

        public void SetButtonsEnabled(bool enabled)
        {
            // Enabling sets both buttons enabled and hides the waiting panel. This overrides the
            // one-disabled state from ApplyModeButtonState until that method runs again. Disabling
            // dims both buttons to 0.55.
            ClockInButton.IsEnabled = enabled;
            ClockOutButton.IsEnabled = enabled;
            var opacity = enabled ? 1.0 : 0.55;
            ClockInButton.Opacity = opacity;
            ClockOutButton.Opacity = opacity;

            if (enabled)
                HideWaitingForScan();
        }

        /// <summary>
        /// The button for the chosen mode is disabled and dimmed, and the other is enabled. For
        /// example, isClockIn true leaves only Clock Out clickable.
        /// </summary>
        public void ApplyModeButtonState(bool isClockIn)
        {
            _currentModeIsClockIn = isClockIn;
            if (isClockIn)
            {
                ClockInButton.IsEnabled = false;
                ClockInButton.Opacity = 0.55;
                ClockOutButton.IsEnabled = true;
                ClockOutButton.Opacity = 1.0;
            }
            else
            {
                ClockOutButton.IsEnabled = false;
                ClockOutButton.Opacity = 0.55;
                ClockInButton.IsEnabled = true;
                ClockInButton.Opacity = 1.0;
            }
        }

        private void ShowWaitingForScan(string message)
        {
            WaitingText.Text = message;
            WaitingForScanPanel.Visibility = Visibility.Visible;
            // Sets the automation name to the message so screen readers announce the current
            // prompt.
            AutomationProperties.SetName(WaitingForScanPanel, message);
        }

        private void HideWaitingForScan()
        {
            WaitingForScanPanel.Visibility = Visibility.Collapsed;
        }

        public void ShowResultOverlay(string overlayType, string message, string? detail = null)
        {
            string badgeLabel;
            System.Windows.Media.SolidColorBrush badgeBrush;
            // The comparison ignores case. Any value other than success or warning, including an
            // unknown string, gets the Denied badge and the error brush. A null overlayType throws
            // from ToLowerInvariant.
            switch (overlayType.ToLowerInvariant())
            {
                case "success":
                    badgeLabel = LanguageService.Get("Success");
                    badgeBrush = OverlaySuccessBrush;
                    break;
                case "warning":
                    badgeLabel = LanguageService.Get("Warning");
                    badgeBrush = OverlayWarningBrush;
                    break;
                default:
                    badgeLabel = LanguageService.Get("Denied");
                    badgeBrush = OverlayErrorBrush;
                    break;
            }

            OverlayCard.Background = badgeBrush;
            OverlayBadgeText.Text = badgeLabel;
            OverlayMessageText.Text = message;

            // A null or whitespace detail collapses the detail line instead of showing an empty
            // one.
            if (!string.IsNullOrWhiteSpace(detail))
            {
                OverlayDetailText.Text = detail;
                OverlayDetailText.Visibility = Visibility.Visible;
            }
            else
            {
                OverlayDetailText.Visibility = Visibility.Collapsed;
            }

            ResultOverlayGrid.Visibility = Visibility.Visible;
            // Gives screen readers one combined name built from the localized badge and the
            // message.
            AutomationProperties.SetName(ResultOverlayGrid, $"Result: {badgeLabel} - {message}");
        }

        public void HideResultOverlay()
        {
            ResultOverlayGrid.Visibility = Visibility.Collapsed;
            // Restores the remembered mode's button state and hides the waiting panel, so the
            // screen returns to its idle layout after a result.
            ApplyModeButtonState(_currentModeIsClockIn);
            HideWaitingForScan();
        }

        // ── Dynamic text setters ─────────────────────────────────────────────

        public void UpdateConnectionStatus(bool isConnected, string? deviceName = null)
        {
            // Clears the paused message, so calling this method is also how the screen leaves the
            // paused text.
            _lastIsConnected = isConnected;
            _lastDeviceName = deviceName;
            _lastPausedMessage = null;

            if (isConnected)
            {
                // Connected with a name shows "<name> <localized Connected>"; connected without a
                // name shows a generic localized line. When disconnected, a non-empty deviceName
                // is shown as given.
                ConnectionText.Text = !string.IsNullOrEmpty(deviceName)
                    ? $"{deviceName} {LanguageService.Get("Connected")}"
                    : LanguageService.Get("FingerprintReaderConnected");
            }
            else
            {
                ConnectionText.Text = !string.IsNullOrEmpty(deviceName)
                    ? deviceName
                    : LanguageService.Get("ScannerNotConnectedBase");
            }
        }

        public void UpdateTerminalId(string terminalId) { }

        public void UpdateClockModeFooterMessage(bool? isClockInMode)
        {
            // Cached so ApplyLanguage can re-render this footer later.
            _lastIsClockInMode = isClockInMode;

            string text;
            string accessibilityText;

            if (isClockInMode == true)
            {
                text = LanguageService.Get("ModeClockIn");
                // The screen-reader text is fixed English and is not taken from LanguageService.
                accessibilityText = "Current clock mode: Clock In. Fingerprint scans will be processed as clock in.";
            }
            else if (isClockInMode == false)
            {
                text = LanguageService.Get("ModeClockOut");
                accessibilityText = "Current clock mode: Clock Out. Fingerprint scans will be processed as clock out.";
            }
            else
            {
                text = LanguageService.Get("ModeSelectClockInOrOut");
                accessibilityText = "Current clock mode: Not selected. Tap Clock In or Clock Out to continue.";
            }

            ClockModeTopText.Text = text;
            AutomationProperties.SetName(ClockModeTopText, accessibilityText);
        }

        public void UpdateVersion(string version) { }

        public void UpdateScheduleDisplay(string scheduleText, bool isActive)
        {
            _lastScheduleText = scheduleText;
            _lastScheduleIsActive = isActive;

            // Only the prefix is localized; scheduleText is appended as given and cached in that
            // form.
            ScheduleText.Text = LanguageService.Get("TodaysSchedulePrefix") + scheduleText;
            // Active uses blue (#0035A0) and inactive uses orange. A new brush is created on each
            // call.
            SchedulePanel.BorderBrush = isActive
                ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x00, 0x35, 0xA0))
                : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xCC, 0x66, 0x00));
            AutomationProperties.SetName(SchedulePanel, $"Schedule status: {scheduleText}");
        }

        public void ShowPausedState(string message, bool isServerDown)
        {
            // Stores the message so ApplyLanguage keeps showing it, disables both buttons, and
            // marks the schedule inactive with text chosen by isServerDown.
            ConnectionText.Text = _lastPausedMessage = message;
            SetButtonsEnabled(false);
            UpdateScheduleDisplay(
                isServerDown
                    ? LanguageService.Get("ScheduleServerUnreachable")
                    : LanguageService.Get("ScheduleNoSchedules"),
                isActive: false);
        }

        public void ShowReadyState()
        {
            // Passes no device name, so the generic connected text appears and the paused message
            // is cleared. Re-applying the mode then re-enables only the non-current button after a
            // paused SetButtonsEnabled(false).
            UpdateConnectionStatus(true);
            ApplyModeButtonState(_currentModeIsClockIn);
        }

        // ── Events ──────────────────────────────────────────────────────────

        public event EventHandler? ClockInRequested;
        /// <summary>
        /// Each of these events is raised with this view as sender and EventArgs.Empty.
        /// </summary>
        public event EventHandler? ClockOutRequested;
        public event EventHandler? AdminAccessRequested;
        public event EventHandler? ScannerReconnectRequested;
    }
}
