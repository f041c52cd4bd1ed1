using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using NorviVik.Models;
using NorviVik.Services;

namespace NorviVik;

public partial class App : Application
{
    private LoggerService _logger = null!;
    private static System.Threading.Mutex? _singleInstanceMutex;
    /// <summary>
    /// Static and seeded from the command line, so the count carries across restarted processes.
    /// </summary>
    private static int _restartCount = 0;
    private const int MAX_RESTART_ATTEMPTS = 3;
    private const int RESTART_WINDOW_MINUTES = 5;
    private DateTime _applicationStartTime;

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        _applicationStartTime = DateTime.Now;
        // Reads the value after "--restart-count"; with no such argument TryParse gets null and
        // leaves 0. Example: "--restart-count 2" gives 2.
        int.TryParse(e.Args.SkipWhile(arg => arg != "--restart-count").Skip(1).FirstOrDefault(), out _restartCount);

        // ── Language: initialise before any window/dialog is shown ────────
        LanguageService.Initialize();
        LanguageService.LoadPreference();

        // ── Single instance enforcement ────────────────────────────────────
        const string mutexName = "NorviVik_SingleInstance_Mutex_282821488";
        // With createdNew true, this UI thread owns the mutex until ReleaseMutex. A mutex can only
        // be released by its owning thread, so every release goes through the UI thread.
        _singleInstanceMutex = new System.Threading.Mutex(initiallyOwned: true, name: mutexName, out bool createdNew);

        if (!createdNew)
        {
            // Another instance of the application is already running
            MessageBox.Show(
                LanguageService.Get("PopupAlreadyRunning"),
                LanguageService.Get("PopupTitleAlreadyRunning"),
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            // This instance does not own the mutex, so it must not release it on exit
            _singleInstanceMutex.Dispose();
            _singleInstanceMutex = null;

            // OnExit still runs; the mutex field is already null, so nothing is released there.
            Shutdown();
            return;
        }

        try
        {
            // Initialize logger first
            _logger = LoggerService.Instance;
            // If initialization fails, the start entries are skipped but the logger is still kept
            // and used by later calls.
            if (await _logger.InitializeAsync())
            {
                await _logger.LogApplicationStartAsync(new AppConfiguration().AppVersion);
                await _logger.InfoAsync("Application", $"Restart count: {_restartCount}");
            }

            // Set up global exception handling
            SetupGlobalExceptionHandlers();
        }
        catch (Exception ex)
        {
            // _logger is null here only when the exception came before its assignment.
            if (_logger != null)
            {
                await _logger.FatalAsync("Application", "Critical error during application startup", ex);
            }
            
            HandleCriticalError(ex, "Critical startup error");
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Clean shutdown
        if (_logger != null)
        {
            // OnExit cannot be awaited, so the shutdown entry is written synchronously before the
            // logger is disposed.
            _logger.LogApplicationShutdownAsync().Wait();
            _logger.Dispose();
        }

        // ── Release single-instance mutex ─────────────────────────────────────
        if (_singleInstanceMutex != null)
        {
            _singleInstanceMutex.ReleaseMutex();
            _singleInstanceMutex.Dispose();
            _singleInstanceMutex = null;
        }

        base.OnExit(e);
    }

    private void SetupGlobalExceptionHandlers()
    {
        // Handle exceptions on the UI thread
        DispatcherUnhandledException += OnDispatcherUnhandledException;

        // Handle exceptions on background threads
        AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;

        // Handle exceptions from async/await
        TaskScheduler.UnobservedTaskException += OnTaskSchedulerUnobservedTaskException;
    }

    private async void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        // Handled must be set before the first await returns control to the dispatcher;
        // critical exceptions are then closed by HandleCriticalError (restart or shutdown)
        e.Handled = true;

        // Log the exception
        if (_logger != null)
        {
            await _logger.FatalAsync("Application", 
                $"Unhandled UI thread exception: {e.Exception.Message}", 
                e.Exception);
        }

        // Check if this is a critical exception that warrants restart
        if (IsCriticalException(e.Exception))
        {
            await (_logger?.ErrorAsync("Application", "Critical exception detected - attempting automatic restart", null) ?? Task.CompletedTask);
            HandleCriticalError(e.Exception, "Critical UI thread exception");
        }
        else
        {
            // For non-critical exceptions, show error but don't exit
            MessageBox.Show(
                string.Format(LanguageService.Get("PopupAppError"), e.Exception.Message),
                LanguageService.Get("PopupTitleAppError"),
                MessageBoxButton.OK,
                MessageBoxImage.Error
            );
        }
    }

    private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        if (e.ExceptionObject is Exception exception)
        {
            // Log the exception
            if (_logger != null)
            {
                // Blocking waits are used because the process terminates once this handler
                // returns, so anything still pending would be lost.
                _logger.FatalAsync("Application", 
                    $"Unhandled background thread exception: {exception.Message}", 
                    exception).Wait();
                
                _logger.ErrorAsync("Application", "Background thread exception detected - attempting automatic restart", null).Wait();
            }

            // The mutex and Shutdown belong to the UI thread; the process ends when this handler returns
            Dispatcher.Invoke(() => HandleCriticalError(exception, "Critical background thread exception"));
        }
    }

    private async void OnTaskSchedulerUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        // Mark as observed before the first await returns control, to prevent application crash
        e.SetObserved();

        // Log the unobserved task exception
        if (_logger != null && e.Exception != null)
        {
            await _logger.ErrorAsync("Application", 
                $"Unobserved task exception: {e.Exception.Message}", 
                e.Exception);
        }
    }

    /// <summary>
    /// Only these types lead to a restart; any other UI exception shows a dialog and the
    /// application keeps running.
    /// </summary>
    private bool IsCriticalException(Exception exception)
    {
        // Define what constitutes a critical exception that should trigger restart
        return exception is OutOfMemoryException ||
               exception is StackOverflowException ||
               exception is System.TypeInitializationException ||
               exception is System.Threading.ThreadAbortException;
    }

    private void HandleCriticalError(Exception exception, string errorContext)
    {
        // If logging, the dialog or the restart throws, the process is closed anyway: Shutdown
        // first, then Environment.Exit(1) if that throws too.
        try
        {
            // Log the critical error
            _logger?.FatalAsync("Application", $"{errorContext}: {exception.Message}", exception).Wait();

            // Show user-friendly error message
            MessageBox.Show(
                string.Format(LanguageService.Get("PopupCriticalError"), exception.Message),
                LanguageService.Get("PopupTitleCriticalError"),
                MessageBoxButton.OK,
                MessageBoxImage.Error
            );

            // Attempt to restart the application
            TryRestartApplication();
        }
        catch
        {
            // If all else fails, just shut down
            try
            {
                Shutdown();
            }
            catch
            {
                // Last resort - force exit
                Environment.Exit(1);
            }
        }
    }

    private void TryRestartApplication()
    {
        try
        {
            // Check if we haven't exceeded the restart limit
            if ((DateTime.Now - _applicationStartTime).TotalMinutes > RESTART_WINDOW_MINUTES)
            {
                // Reset counter if enough time has passed
                _restartCount = 0;
                _logger?.InfoAsync("Application", "Restart counter reset - sufficient time has passed since last restart").Wait();
            }

            // Counts 0, 1 and 2 lead to a restart, and the new instances receive 1, 2 and 3. An
            // instance started with 3 that fails again within 5 minutes shuts down instead.
            if (_restartCount >= MAX_RESTART_ATTEMPTS)
            {
                _logger?.FatalAsync("Application",
                    $"Restart loop detected - {_restartCount} restarts within {RESTART_WINDOW_MINUTES} minutes. " +
                    $"Automatic restart disabled.", null).Wait();

                MessageBox.Show(
                    LanguageService.Get("PopupRestartLoop"),
                    LanguageService.Get("PopupTitleRestartLoop"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning
                );

                Shutdown();
                return;
            }

            // Release the mutex before restart so the new instance can acquire it
            _restartCount++;
            _logger?.InfoAsync("Application", $"Attempting automatic restart (restart #{_restartCount} of {MAX_RESTART_ATTEMPTS})").Wait();

            // Release and dispose mutex so the new instance (and its MainWindow) can acquire it cleanly
            if (_singleInstanceMutex != null)
            {
                // Released before Process.Start, so the new instance sees createdNew true rather
                // than the "already running" dialog. Nulling the field keeps OnExit from releasing
                // it a second time.
                _singleInstanceMutex.ReleaseMutex();
                _singleInstanceMutex.Dispose();
                _singleInstanceMutex = null;
            }

            // Restart the application
            string appPath = Process.GetCurrentProcess().MainModule?.FileName ?? System.Reflection.Assembly.GetExecutingAssembly().Location;
            
            var processInfo = new ProcessStartInfo
            {
                FileName = appPath,
                Arguments = $"--restart-count {_restartCount}",
                UseShellExecute = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };

            Process.Start(processInfo);
            
            _logger?.InfoAsync("Application", "New application instance started - shutting down current instance").Wait();
            Shutdown();
        }
        catch (Exception ex)
        {
            _logger?.FatalAsync("Application", "Failed to restart application", ex).Wait();

            MessageBox.Show(
                LanguageService.Get("PopupRestartFailed"),
                LanguageService.Get("PopupTitleRestartFailed"),
                MessageBoxButton.OK,
                MessageBoxImage.Error
            );

            Shutdown();
        }
    }
}
