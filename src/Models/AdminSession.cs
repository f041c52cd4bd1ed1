using System;

namespace NorviVik.Models
{
    /// <summary>
    /// Administrator session with 5-minute timeout
    /// </summary>
    public class AdminSession
    {
        /// <summary>
        /// Admin user ID
        /// </summary>
        public string AdminUserId { get; set; } = string.Empty;

        /// <summary>
        /// Admin name
        /// </summary>
        public string AdminName { get; set; } = string.Empty;

        /// <summary>
        /// Session start time
        /// </summary>
        public DateTime SessionStartTime { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Last activity time
        /// </summary>
        public DateTime LastActivityTime { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Session expiration time (5 minutes from last activity)
        /// </summary>
        public DateTime SessionExpiresAt { get; set; }

        /// <summary>
        /// Session timeout in minutes (default 5)
        /// </summary>
        public int SessionTimeoutMinutes { get; set; } = 5;

        /// <summary>
        /// Whether session is still valid
        /// </summary>
        public bool IsValid => DateTime.UtcNow < SessionExpiresAt;

        /// <summary>
        /// Time remaining in session
        /// </summary>
        public TimeSpan TimeRemaining => SessionExpiresAt > DateTime.UtcNow
            ? SessionExpiresAt - DateTime.UtcNow
            : TimeSpan.Zero;

        /// <summary>
        /// Refresh session expiration (call after each admin action)
        /// </summary>
        public void RefreshSession()
        {
            // A new instance leaves SessionExpiresAt at its default value, so IsValid stays false
            // until this method first runs.
            LastActivityTime = DateTime.UtcNow;
            // Expiry is taken from the stored activity time rather than a second UtcNow read, so
            // the two differ by exactly SessionTimeoutMinutes. With the default 5, activity at t
            // expires at t + 5 minutes.
            SessionExpiresAt = LastActivityTime.AddMinutes(SessionTimeoutMinutes);
        }
    }
}
