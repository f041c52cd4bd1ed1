/*
 * Serializes as the JSON body of a clock call, each property under the key its attribute fixes
 * rather than its C# name; both strings start empty and the bools false, so an unset request never
 * sends null.
 */
using System.Text.Json.Serialization;

namespace NorviVik.Models
{
    /// <summary>
    /// Request body sent to the unified clock endpoint (clocking and question answers).
    /// </summary>
    public class ClockRequest
    {
        [JsonPropertyName("isotemplatebase64")]
        public string Isotemplatebase64 { get; set; } = string.Empty;

        [JsonPropertyName("org_pin")]
        public string OrgPin { get; set; } = string.Empty;

        [JsonPropertyName("in")]
        public bool In { get; set; }

        [JsonPropertyName("answered")]
        public bool Answered { get; set; }

        [JsonPropertyName("question_field")]
        public string QuestionField { get; set; } = string.Empty;

        [JsonPropertyName("response_field")]
        public bool ResponseField { get; set; }
    }
}
