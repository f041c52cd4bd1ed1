/*
 * Drives the admin panel's side menu. It relabels itself from LanguageService whenever the
 * language changes, marks the active page, and turns button clicks into events for a host to act
 * on. Every click first raises UserActivity, then raises the navigation, exit or reset event.
 * After SetSession, a one-second DispatcherTimer redraws the countdown. Once the session is no
 * longer valid, the timer stops and raises ExitRequested, so expiry and the exit button reach the
 * host through the same event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NorviVik.Models;
using NorviVik.Services;

namespace NorviVik.Controls
{
    public partial class AdminSidebarControl : UserControl
    {
        /// <summary>
        /// Created anew by each StartSessionTimer call; null until the first SetSession.
        /// </summary>
        private DispatcherTimer? _sessionTimer;
        /// <summary>
        /// Holds the session so the timer, the language refresh and RefreshSession can read its
        /// name, remaining time and validity. It is null until SetSession, and every reader checks
        /// for that.
        /// </summary>
        private AdminSession? _currentSession;

        public event EventHandler<AdminNavigationEventArgs>? NavigationRequested;
        public event EventHandler? ExitRequested;
        public event EventHandler? ResetAppRequested;
        public event EventHandler? UserActivity;

        public AdminSidebarControl()
        {
            InitializeComponent();
            StartClockTimer();
            LanguageService.LanguageChanged += (_, _) => ApplyLanguage();
            // Runs once now so the labels are filled before the first language change.
            ApplyLanguage();
        }

        private void ApplyLanguage()
        {
            AdminPanelAuthText.Text = LanguageService.Get("AdminPanelAuthenticated");
            SessionExpiresLabel.Text = LanguageService.Get("SessionExpires");
            NavEnrollUserText.Text = LanguageService.Get("AdminEnrollNewUser");
            NavApiConfigText.Text = LanguageService.Get("ApiConfiguration");
            NavResetAppText.Text = LanguageService.Get("ResetApp");
            NavExitText.Text = LanguageService.Get("ExitAdminPanel");
            StatusBadgeText.Text = LanguageService.Get("StatusAuthenticated");
            // The name line is only rebuilt once a session exists; before that, SetSession writes
            // it.
            if (_currentSession != null)
                AdminNameText.Text = LanguageService.Get("AdminPrefix") + _currentSession.AdminName;
        }

        public void SetSession(AdminSession session)
        {
            _currentSession = session;
            AdminNameText.Text = LanguageService.Get("AdminPrefix") + session.AdminName;
            // The countdown restarts before it is drawn once, so the remaining time shows right
            // away instead of after the first one-second tick.
            StartSessionTimer();
            UpdateSessionTimerDisplay();
        }

        public void SetCurrentPage(AdminPage page)
        {
            // Both markers are cleared first so only one page is highlighted; a page other than
            // these two leaves neither highlighted.
            DashboardActiveBar.Visibility = Visibility.Collapsed;
            ApiConfigActiveBar.Visibility = Visibility.Collapsed;
            NavEnrollUserText.FontWeight = FontWeights.Normal;
            NavApiConfigText.FontWeight = FontWeights.Normal;

            switch (page)
            {
                // The Dashboard page is marked through the enroll-user label.
                case AdminPage.Dashboard:
                    DashboardActiveBar.Visibility = Visibility.Visible;
                    NavEnrollUserText.FontWeight = FontWeights.SemiBold;
                    break;
                case AdminPage.ApiConfiguration:
                    ApiConfigActiveBar.Visibility = Visibility.Visible;
                    NavApiConfigText.FontWeight = FontWeights.SemiBold;
                    break;
            }
        }

        public void SetTerminalId(string? terminalId) { }

        public void RefreshSession()
        {
            // Extends the held session and redraws the countdown at once; does nothing before
            // SetSession.
            if (_currentSession != null)
            {
                _currentSession.RefreshSession();
                UpdateSessionTimerDisplay();
            }
        }

        private void DashboardButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseUserActivity();
            NavigationRequested?.Invoke(this, new AdminNavigationEventArgs(AdminPage.Dashboard));
        }

        private void ApiConfigButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseUserActivity();
            NavigationRequested?.Invoke(this, new AdminNavigationEventArgs(AdminPage.ApiConfiguration));
        }

        private void ExitAdminButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseUserActivity();
            ExitRequested?.Invoke(this, EventArgs.Empty);
        }

        private void ResetAppButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseUserActivity();
            // The default button is No, so the reset event fires only when Yes is chosen
            // explicitly.
            if (MessageBox.Show(LanguageService.Get("PopupResetConfirm"), LanguageService.Get("PopupTitleResetConfirm"),
                MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                ResetAppRequested?.Invoke(this, EventArgs.Empty);
        }

        private void StartClockTimer() { }

        private void StartSessionTimer()
        {
            // Stopping the previous timer keeps a second SetSession from leaving two timers
            // running against the same session.
            _sessionTimer?.Stop();
            _sessionTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _sessionTimer.Tick += SessionTimer_Tick;
            _sessionTimer.Start();
        }

        private void SessionTimer_Tick(object? sender, EventArgs e)
        {
            UpdateSessionTimerDisplay();
            // The display is drawn first so the final value is shown, then the timer stops before
            // ExitRequested is raised, so expiry is reported once.
            if (_currentSession != null && !_currentSession.IsValid)
            {
                _sessionTimer?.Stop();
                ExitRequested?.Invoke(this, EventArgs.Empty);
            }
        }

        private void UpdateSessionTimerDisplay()
        {
            if (_currentSession != null)
            {
                var remaining = _currentSession.TimeRemaining;
                // Minutes are shown with seconds padded to two digits, e.g. 4 min 7 s remaining
                // shows 4:07. The automation name gives screen readers the same value as words.
                SessionTimerText.Text = $"{remaining.Minutes}:{remaining.Seconds:D2}";
                System.Windows.Automation.AutomationProperties.SetName(SessionTimerText,
                    $"{remaining.Minutes} minutes and {remaining.Seconds} seconds remaining");
            }
        }

        private void RaiseUserActivity() => UserActivity?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Carries the page chosen in the sidebar to NavigationRequested handlers; the value is fixed
    /// at construction.
    /// </summary>
    public class AdminNavigationEventArgs : EventArgs
    {
        public AdminPage RequestedPage { get; }
        public AdminNavigationEventArgs(AdminPage page) { RequestedPage = page; }
    }
}
