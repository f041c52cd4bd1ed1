using System;
using System.Text.Json.Serialization;
using NorviVik.Utilities;

namespace NorviVik.Models
{
    /// <summary>
    /// Represents a single schedule/clocking requirement received from the staff assignment system
    /// </summary>
    public class ScheduleEntry
    {
        /// <summary>
        /// Unique schedule entry ID
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// User/Staff ID
        /// </summary>
        [JsonPropertyName("user_id")]
        public string UserId { get; set; } = string.Empty;

        /// <summary>
        /// User/Staff Name who must work this shift
        /// </summary>
        [JsonPropertyName("user_name")]
        public string UserName { get; set; } = string.Empty;

        /// <summary>
        /// Scheduled start time (seconds elapsed since 00:00:00)
        /// </summary>
        [JsonPropertyName("start")]
        public int StartTimeSeconds { get; set; }

        /// <summary>
        /// Scheduled end time (seconds elapsed since 00:00:00)
        /// </summary>
        [JsonPropertyName("end")]
        public int EndTimeSeconds { get; set; }

        /// <summary>
        /// Day of week (0-6, 0 = Sunday)
        /// </summary>
        [JsonPropertyName("day_of_week")]
        public int DayOfWeek { get; set; }

        /// <summary>
        /// Notes or description of the task or shift
        /// </summary>
        [JsonPropertyName("description")]
        public string? Description { get; set; }

        /// <summary>
        /// Gets the scheduled start time as a TimeSpan
        /// </summary>
        [JsonIgnore]
        public TimeSpan StartTime => TimeSpan.FromSeconds(StartTimeSeconds);

        /// <summary>
        /// Gets the scheduled end time as a TimeSpan
        /// </summary>
        [JsonIgnore]
        public TimeSpan EndTime => TimeSpan.FromSeconds(EndTimeSeconds);

        /// <summary>
        /// Display strings built from the raw seconds, clamped into a single day.
        /// </summary>
        [JsonIgnore]
        public string StartTimeFormatted => ConvertSecondsToTimeString(StartTimeSeconds);

        [JsonIgnore]
        public string EndTimeFormatted => ConvertSecondsToTimeString(EndTimeSeconds);

        /// <summary>
        /// Casts to System.DayOfWeek, where 0 is Sunday. A value outside 0-6 prints as its number.
        /// </summary>
        [JsonIgnore]
        public string DayOfWeekName => ((System.DayOfWeek)DayOfWeek).ToString();

        /// <summary>
        /// Converts seconds elapsed since 00:00:00 to a standard time string (e.g., "9:30 AM").
        /// </summary>
        private static string ConvertSecondsToTimeString(int seconds)
        {
            // Clamp seconds to a valid day range [0, 86399] to prevent DateTime.Today.Add from throwing ArgumentOutOfRangeException
            seconds = Math.Clamp(seconds, 0, TimeUtilities.SecondsPerDay - 1);
            // Whole minutes drop the seconds part: 34200 gives "9:30 AM", while 34215 gives
            // "9:30:15 AM". The AM/PM text follows the current culture.
            var timeSpan = TimeSpan.FromSeconds(seconds);
            var dt = DateTime.Today.Add(timeSpan);
            return dt.Second == 0 ? dt.ToString("h:mm tt") : dt.ToString("h:mm:ss tt");
        }

        /// <summary>
        /// Determines whether the specified time of day is within this schedule entry's exact start and end range.
        /// </summary>
        public bool IsTimeWithinSchedule(int currentSeconds)
        {
            // Both bounds are inclusive. With start 79200 and end 21600, the times 82800 and 3600
            // match, but 43200 does not. When start equals end, only that exact second matches.
            if (EndTimeSeconds < StartTimeSeconds)
            {
                // Overnight shift wrap-around
                return currentSeconds >= StartTimeSeconds || currentSeconds <= EndTimeSeconds;
            }
            return currentSeconds >= StartTimeSeconds && currentSeconds <= EndTimeSeconds;
        }

        /// <summary>
        /// Determines whether the specified time of day is within this schedule entry's window
        /// with early check-in and late check-out buffers applied.
        /// </summary>
        public bool IsTimeWithinScheduleWindow(int currentSeconds, int earlyCheckInMinutes, int lateCheckOutMinutes)
        {
            // Negative buffers count as zero, so they can never narrow the window.
            int earlyBufferSeconds = Math.Max(0, earlyCheckInMinutes) * 60;
            int lateBufferSeconds = Math.Max(0, lateCheckOutMinutes) * 60;

            // Buffers can push a bound past midnight. For example, a start of 1800 with a
            // 60-minute early buffer gives -1800, which wraps to 84600, so the wrap-around branch
            // below then applies.
            int adjustedStart = NormalizeToDaySeconds(StartTimeSeconds - earlyBufferSeconds);
            int adjustedEnd = NormalizeToDaySeconds(EndTimeSeconds + lateBufferSeconds);

            if (adjustedEnd < adjustedStart)
            {
                // Overnight shift wrap-around with buffer
                return currentSeconds >= adjustedStart || currentSeconds <= adjustedEnd;
            }

            return currentSeconds >= adjustedStart && currentSeconds <= adjustedEnd;
        }

        /// <summary>
        /// The C# % operator keeps the dividend's sign. With a day of 86400 seconds, -1800 % 86400
        /// is -1800, and adding the day gives 84600.
        /// </summary>
        private static int NormalizeToDaySeconds(int seconds)
        {
            int normalized = seconds % TimeUtilities.SecondsPerDay;
            return normalized < 0 ? normalized + TimeUtilities.SecondsPerDay : normalized;
        }
    }
}
