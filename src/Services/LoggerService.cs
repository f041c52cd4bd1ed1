using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NorviVik.Services
{
    /// <summary>
    /// Async file-based logging service with daily rotation and 30-day retention.
    /// Provides comprehensive application logging for debugging and audit trails.
    /// Thread-safe singleton implementation with async write operations.
    /// </summary>
    public sealed class LoggerService : IDisposable
    {
        private static readonly object _instanceLock = new object();
        private readonly string _logDirectory;
        private string _currentLogFilePath;
        private DateTime _currentLogFileDate;
        private bool _isInitialized = false;
        private bool _isDisposed = false;
        private const int LOG_RETENTION_DAYS = 30;
        private static LoggerService _instance;

        public static LoggerService Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Double-checked locking: the inner null check under the lock guarantees only
                    // one instance is created when threads race on first access.
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new LoggerService();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// A SemaphoreSlim is used because a lock statement cannot span an await. It serializes
        /// file creation and appends across all callers.
        /// </summary>
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);

        private LoggerService()
        {
            // Set log directory
            string localAppData = Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData);
            // The directory sits under the per-user local application data folder, so each Windows
            // user gets separate logs.
            _logDirectory = Path.Combine(localAppData, "AldeRo", "BioGate", "Logs");

            // Constructor only sets up paths - use InitializeAsync() to open files
        }

        /// <summary>
        /// Initialize the logger and create log directory if it doesn't exist
        /// </summary>
        public async Task<bool> InitializeAsync()
        {
            // Calling this again after success does nothing. Until it succeeds, LogAsync drops
            // every message.
            if (_isInitialized)
            {
                return true;
            }

            try
            {
                // Ensure directory exists
                if (!Directory.Exists(_logDirectory))
                {
                    Directory.CreateDirectory(_logDirectory);
                }

                // Create new log file
                await CreateNewLogFileAsync();

                // Clean up old log files (older than 30 days)
                await CleanupOldLogFilesAsync();

                // This must be set before the LogAsync calls below, or they would be dropped by
                // the initialization check.
                _isInitialized = true;

                // Log initialization
                await LogAsync(LogLevel.INFO, "Application", "Logger initialized successfully");
                await LogAsync(LogLevel.INFO, "Application", $"Log directory: {_logDirectory}");
                await LogAsync(LogLevel.INFO, "Application", $"Log retention: {LOG_RETENTION_DAYS} days");

                return true;
            }
            catch (Exception)
            {
                // On failure the logger stays uninitialized, and all later log calls return
                // without writing.
                return false;
            }
        }

        /// <summary>
        /// Create a new log file for the current date
        /// </summary>
        private async Task CreateNewLogFileAsync()
        {
            // Create the file with header using async write
            await _writeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                DateTime now = DateTime.Now;
                // The date is rechecked under the lock so that concurrent rotations create only
                // one file. On first use the stored date is default(DateTime), so a file is always
                // created.
                if (now.Date == _currentLogFileDate)
                {
                    return; // another writer has already opened today's file
                }
                _currentLogFileDate = now.Date;

                // The name includes the time of day, so each process start gets its own file
                // rather than appending to that day's file.
                string fileName = $"BioGate-{now:yyyyMMdd-HHmmss}.log";
                _currentLogFilePath = Path.Combine(_logDirectory, fileName);

                using (var writer = new StreamWriter(_currentLogFilePath, append: false, Encoding.UTF8))
                {
                    await writer.WriteLineAsync("================================================================================").ConfigureAwait(false);
                    await writer.WriteLineAsync("AldeRo BioGate - Biometric Authentication Kiosk").ConfigureAwait(false);
                    await writer.WriteLineAsync($"Log File Created: {now:yyyy-MM-dd HH:mm:ss.fff}").ConfigureAwait(false);
                    await writer.WriteLineAsync("================================================================================").ConfigureAwait(false);
                    await writer.WriteLineAsync().ConfigureAwait(false);
                }

                // Set file to read-only to prevent modifications
                SetFileReadOnly(_currentLogFilePath, true);
            }
            finally
            {
                _writeLock.Release();
            }
        }

        /// <summary>
        /// Check if we need to rotate to a new log file (new day)
        /// </summary>
        private async Task EnsureLogFileForCurrentDayAsync()
        {
            if (DateTime.Now.Date != _currentLogFileDate)
            {
                // This check runs outside the lock, and CreateNewLogFileAsync repeats it under the
                // lock. It must not be called while holding _writeLock, because SemaphoreSlim is
                // not reentrant.
                await CreateNewLogFileAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Delete log files older than the retention period
        /// </summary>
        private async Task CleanupOldLogFilesAsync()
        {
            await Task.Run(() =>
            {
                try
                {
                    // Age is judged by file creation time, not by the date in the file name.
                    DateTime cutoffDate = DateTime.Now.AddDays(-LOG_RETENTION_DAYS);
                    var logFiles = Directory.GetFiles(_logDirectory, "BioGate-*.log")
                        .Where(file =>
                        {
                            try
                            {
                                FileInfo info = new FileInfo(file);
                                return info.CreationTime < cutoffDate;
                            }
                            catch
                            {
                                return false;
                            }
                        })
                        .ToList();

                    foreach (string file in logFiles)
                    {
                        try
                        {
                            // The read-only flag is removed first because File.Delete throws on
                            // read-only files.
                            SetFileReadOnly(file, false);
                            File.Delete(file);
                        }
                        catch
                        {
                            // Ignore errors (file might be in use)
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore cleanup errors
                }
            });
        }

        /// <summary>
        /// Asynchronous core logging method
        /// </summary>
        private async Task LogAsync(LogLevel level, string category, string message, Exception exception = null)
        {
            // Messages logged before initialization or after disposal are silently discarded.
            if (!_isInitialized || _isDisposed || string.IsNullOrEmpty(_currentLogFilePath))
            {
                return;
            }

            try
            {
                await EnsureLogFileForCurrentDayAsync().ConfigureAwait(false);

                // Format: [Timestamp] [Level] [Category] Message
                string timestamp = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz");
                StringBuilder logEntry = new StringBuilder();
                logEntry.Append($"[{timestamp}] ");
                // Levels are padded to seven characters, the length of WARNING, so that columns
                // align; for example, INFO becomes "INFO   ".
                logEntry.Append($"[{level,-7}] ");
                logEntry.Append($"[{category}] ");
                logEntry.Append(message);

                // Add exception details if present
                if (exception != null)
                {
                    logEntry.AppendLine();
                    logEntry.Append($"    Exception: {exception.GetType().Name}: {exception.Message}");
                    if (!string.IsNullOrEmpty(exception.StackTrace))
                    {
                        logEntry.AppendLine();
                        // Each stack trace line is indented to match the exception line above it.
                        logEntry.Append($"    Stack Trace: {exception.StackTrace.Replace("\n", "\n    ")}");
                    }
                    if (exception.InnerException != null)
                    {
                        logEntry.AppendLine();
                        // Only the first inner exception is logged, and only its type and message.
                        logEntry.Append($"    Inner Exception: {exception.InnerException.GetType().Name}: {exception.InnerException.Message}");
                    }
                }

                // Write to file with async operation (protected by SemaphoreSlim)
                await _writeLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    // Temporarily remove read-only flag before writing
                    SetFileReadOnly(_currentLogFilePath, false);

                    // The file is opened and closed for every entry, so no handle stays open
                    // between writes. The read-only flag is cleared just before and restored just
                    // after.
                    using (var writer = new StreamWriter(_currentLogFilePath, append: true, Encoding.UTF8))
                    {
                        await writer.WriteLineAsync(logEntry.ToString()).ConfigureAwait(false);
                    }

                    // Restore read-only flag after writing
                    SetFileReadOnly(_currentLogFilePath, true);
                }
                finally
                {
                    _writeLock.Release();
                }
            }
            catch (Exception)
            {
                // Silently ignore logging errors to prevent cascading failures
            }
        }

        /// <summary>
        /// Log a debug message
        /// </summary>
        public async Task DebugAsync(string category, string message)
        {
            await LogAsync(LogLevel.DEBUG, category, message).ConfigureAwait(false);
        }

        /// <summary>
        /// Log an informational message
        /// </summary>
        public async Task InfoAsync(string category, string message)
        {
            await LogAsync(LogLevel.INFO, category, message).ConfigureAwait(false);
        }

        /// <summary>
        /// Log a warning message
        /// </summary>
        public async Task WarningAsync(string category, string message)
        {
            await LogAsync(LogLevel.WARNING, category, message).ConfigureAwait(false);
        }

        /// <summary>
        /// Log an error message
        /// </summary>
        public async Task ErrorAsync(string category, string message, Exception exception = null)
        {
            await LogAsync(LogLevel.ERROR, category, message, exception).ConfigureAwait(false);
        }

        /// <summary>
        /// Log a fatal error message
        /// </summary>
        public async Task FatalAsync(string category, string message, Exception exception = null)
        {
            await LogAsync(LogLevel.FATAL, category, message, exception).ConfigureAwait(false);
        }

        /// <summary>
        /// Log navigation between views
        /// </summary>
        public async Task LogNavigationAsync(string fromView, string toView)
        {
            // A null fromView marks the first view shown and logs it as the initial view.
            string message = fromView != null
                ? $"Navigation: {fromView} → {toView}"
                : $"Initial view: {toView}";
            await LogAsync(LogLevel.INFO, "Navigation", message).ConfigureAwait(false);
        }

        /// <summary>
        /// Log user activity
        /// </summary>
        public async Task LogActivityAsync(string activity, string details = null)
        {
            string message = details != null ? $"{activity} - {details}" : activity;
            await LogAsync(LogLevel.INFO, "Activity", message).ConfigureAwait(false);
        }

        /// <summary>
        /// Log application lifecycle events
        /// </summary>
        public async Task LogApplicationStartAsync(string version)
        {
            await LogAsync(LogLevel.INFO, "Application", "========================================").ConfigureAwait(false);
            await LogAsync(LogLevel.INFO, "Application", $"Application started - Version {version}").ConfigureAwait(false);
            await LogAsync(LogLevel.INFO, "Application", $"Machine: {Environment.MachineName}").ConfigureAwait(false);
            // Machine and user names are written to the log file at every start.
            await LogAsync(LogLevel.INFO, "Application", $"User: {Environment.UserName}").ConfigureAwait(false);
            await LogAsync(LogLevel.INFO, "Application", $"OS: {Environment.OSVersion}").ConfigureAwait(false);
            await LogAsync(LogLevel.INFO, "Application", "========================================").ConfigureAwait(false);
        }

        /// <summary>
        /// Log application shutdown
        /// </summary>
        public async Task LogApplicationShutdownAsync()
        {
            await LogAsync(LogLevel.INFO, "Application", "========================================").ConfigureAwait(false);
            await LogAsync(LogLevel.INFO, "Application", "Application shutting down").ConfigureAwait(false);
            await LogAsync(LogLevel.INFO, "Application", "========================================").ConfigureAwait(false);
        }

        /// <summary>
        /// Set or remove read-only attribute from log file
        /// Prevents unauthorized modification of log files on kiosk devices
        /// </summary>
        private void SetFileReadOnly(string filePath, bool isReadOnly)
        {
            try
            {
                // A missing file is a no-op. Only the read-only bit is changed; other attributes
                // are preserved.
                if (!File.Exists(filePath))
                {
                    return;
                }

                FileAttributes attributes = File.GetAttributes(filePath);

                if (isReadOnly)
                {
                    // Add read-only flag
                    attributes |= FileAttributes.ReadOnly;
                }
                else
                {
                    // Remove read-only flag
                    attributes &= ~FileAttributes.ReadOnly;
                }

                File.SetAttributes(filePath, attributes);
            }
            catch (Exception)
            {
                // Silently ignore attribute setting errors
                // This won't affect logging functionality
            }
        }

        /// <summary>
        /// Dispose of logger resources
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _writeLock.Dispose();
                // The flag is set only if disposing the semaphore does not throw. Instance keeps
                // returning this disposed logger, which then drops all messages.
                _isDisposed = true;
            }
            catch
            {
                // Silently ignore disposal errors
            }
        }
    }
}
