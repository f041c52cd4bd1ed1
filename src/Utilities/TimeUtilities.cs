using System;

namespace NorviVik.Utilities
{
    /// <summary>
    /// Utility class for time-related conversions and calculations.
    /// All schedule times are stored as seconds from midnight (0-86400).
    /// </summary>
    public static class TimeUtilities
    {
        public const int SecondsPerDay = 86400;

        /// <summary>
        /// Converts seconds from midnight to a time string (12-hour format with AM/PM).
        /// </summary>
        public static string SecondsToTimeString(int secondsFromMidnight, bool use24Hour = false)
        {
            // Clamped to 86399 so the result always falls within one day. In the 12-hour branch
            // the date only carries the time, and "tt" follows the current culture.
            secondsFromMidnight = Math.Clamp(secondsFromMidnight, 0, SecondsPerDay - 1);
            var timeSpan = TimeSpan.FromSeconds(secondsFromMidnight);
            
            if (use24Hour)
            {
                return timeSpan.ToString(@"hh\:mm");
            }
            else
            {
                var dateTime = DateTime.Today.Add(timeSpan);
                return dateTime.ToString("h:mm tt");
            }
        }

        /// <summary>
        /// Converts a TimeSpan (time of day) to seconds from midnight.
        /// </summary>
        public static int TimeSpanToSeconds(TimeSpan time)
        {
            // Handle the case where time is exactly 24:00:00 (midnight next day)
            return (int)time.TotalSeconds % SecondsPerDay;
        }

        /// <summary>
        /// Converts a time string to seconds from midnight.
        /// Supports formats: "HH:mm:ss", "HH:mm", "h:mm tt", "h:mm:ss tt"
        /// </summary>
        public static int TimeStringToSeconds(string timeString)
        {
            // Empty or unparseable input returns 0, the same value as midnight.
            if (string.IsNullOrWhiteSpace(timeString))
                return 0;

            // Try TimeSpan parsing first (HH:mm:ss or HH:mm)
            if (TimeSpan.TryParse(timeString, out var ts))
            {
                return (int)ts.TotalSeconds;
            }

            // Try DateTime parsing for 12-hour format
            if (DateTime.TryParse(timeString, out var dt))
            {
                return (int)dt.TimeOfDay.TotalSeconds;
            }

            return 0;
        }

        /// <summary>
        /// Gets the current time as seconds from midnight.
        /// </summary>
        public static int GetCurrentTimeAsSeconds()
        {
            // Local time, with fractional seconds truncated.
            return (int)DateTime.Now.TimeOfDay.TotalSeconds;
        }

        /// <summary>
        /// Checks if the current time is within the specified schedule.
        /// Handles overnight schedules (e.g., 22:00 - 06:00).
        /// </summary>
        public static bool IsWithinSchedule(int currentSeconds, int startSeconds, int endSeconds)
        {
            // Both bounds are inclusive. Equal start and end match only that one second. For an
            // overnight range 79200 to 21600, a current time of 3600 is inside.
            if (endSeconds < startSeconds)
            {
                // Overnight schedule (e.g., 10 PM to 6 AM)
                return currentSeconds >= startSeconds || currentSeconds <= endSeconds;
            }
            else
            {
                // Normal schedule (e.g., 9 AM to 5 PM)
                return currentSeconds >= startSeconds && currentSeconds <= endSeconds;
            }
        }

        /// <summary>
        /// Converts hours and minutes to seconds from midnight.
        /// </summary>
        public static int HoursMinutesToSeconds(int hours, int minutes)
        {
            // Out-of-range input saturates rather than failing: (25, 70) gives 23:59, which is
            // 86340.
            hours = Math.Clamp(hours, 0, 23);
            minutes = Math.Clamp(minutes, 0, 59);
            return (hours * 3600) + (minutes * 60);
        }

        /// <summary>
        /// Converts seconds from midnight to hours and minutes.
        /// </summary>
        public static (int hours, int minutes) SecondsToHoursMinutes(int seconds)
        {
            seconds = Math.Clamp(seconds, 0, SecondsPerDay - 1);
            // Leftover seconds are dropped: 3725 gives (1, 2).
            int hours = seconds / 3600;
            int minutes = (seconds % 3600) / 60;
            return (hours, minutes);
        }

        /// <summary>
        /// Calculates the duration between two seconds-from-midnight timestamps.
        /// Handles overnight schedules.
        /// </summary>
        public static int CalculateDuration(int startSeconds, int endSeconds)
        {
            // Equal start and end gives 0, not a full day.
            if (endSeconds >= startSeconds)
            {
                return endSeconds - startSeconds;
            }
            else
            {
                // Overnight: e.g., 22:00 (82800) to 06:00 (21600)
                return (SecondsPerDay - startSeconds) + endSeconds;
            }
        }

        /// <summary>
        /// Formats duration in seconds to human-readable string (e.g., "2h 30m").
        /// </summary>
        public static string FormatDuration(int durationSeconds)
        {
            if (durationSeconds < 0) durationSeconds = 0;
            
            // Seconds are dropped: 9000 gives "2h 30m", and anything under 60 gives "0m".
            int hours = durationSeconds / 3600;
            int minutes = (durationSeconds % 3600) / 60;
            
            if (hours > 0 && minutes > 0)
                return $"{hours}h {minutes}m";
            else if (hours > 0)
                return $"{hours}h";
            else
                return $"{minutes}m";
        }
    }
}
