using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace NorviVik.Models
{
    /// <summary>
    /// Result of fetching the organization's schedules
    /// </summary>
    public class ScheduleResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("message")]
        public string? Message { get; set; }

        /// <summary>
        /// Defaults to an empty list when the key is absent. An explicit JSON null still leaves it
        /// null, which is why callers use ?.Count.
        /// </summary>
        [JsonPropertyName("schedules")]
        public List<ScheduleEntry> Schedules { get; set; } = new();

        /// <summary>
        /// Whether the schedules server could not be reached (client-side state, not read from JSON)
        /// </summary>
        [JsonIgnore]
        public bool IsServerDown { get; set; }
    }
}
