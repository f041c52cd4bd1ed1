/*
 * Maps the server's JSON reply onto properties and derives a normalized view of it: a status word,
 * a display message and an optional question for the user. The server may send the question as an
 * object or as a bare string. QuestionRaw keeps it unparsed, and the Question property rebuilds it
 * from there on every read, so HasInteractiveQuestion parses it again too. Color words in status
 * or background are turned into success, error or warning.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NorviVik.Models
{
    /// <summary>
    /// Represents the JSON response returned by the server API.
    /// Includes a flexible Question property that can be either an object or a string.
    /// </summary>
    public class ApiResponse
    {
        [JsonPropertyName("status")]
        public string Status { get; set; } = string.Empty;

        [JsonPropertyName("message")]
        public string Message { get; set; } = string.Empty;

        [JsonPropertyName("additional_message")]
        public string AdditionalMessage { get; set; }

        [JsonPropertyName("background")]
        public string Background { get; set; }

        [JsonPropertyName("html")]
        public string Html { get; set; }

        [JsonPropertyName("showConfirmButton")]
        public bool ShowConfirmButton { get; set; }

        [JsonPropertyName("confirmButtonText")]
        public string ConfirmButtonText { get; set; }

        [JsonPropertyName("showCancelButton")]
        public bool ShowCancelButton { get; set; }

        [JsonPropertyName("cancelButtonText")]
        public string CancelButtonText { get; set; }

        [JsonPropertyName("showDenyButton")]
        public bool ShowDenyButton { get; set; }

        [JsonPropertyName("denyButtonText")]
        public string DenyButtonText { get; set; }

        [JsonPropertyName("user")]
        public string User { get; set; }

        [JsonPropertyName("org_id")]
        public string OrgId { get; set; }

        [JsonPropertyName("uid_isotemplate")]
        public string UidIsotemplate { get; set; }

        [JsonPropertyName("deniedAction")]
        public string DeniedAction { get; set; }

        /// <summary>
        /// Nullable so an absent field differs from false; only an explicit false forces the error
        /// status.
        /// </summary>
        [JsonPropertyName("success")]
        public bool? Success { get; set; }

        /// <summary>
        /// Raw JSON element for the question field — can be either an object or a string.
        /// </summary>
        [JsonPropertyName("question")]
        public JsonElement? QuestionRaw { get; set; }

        /// <summary>
        /// Deserializes the Question from QuestionRaw into a Question model.
        /// Handles both object form and plain-string form.
        /// </summary>
        [JsonIgnore]
        public Question? Question
        {
            get
            {
                return BuildQuestionFromRaw();
            }
        }

        [JsonIgnore]
        public string EffectiveStatus
        {
            get
            {
                if (Success == false)
                    return "error";

                // A non-blank Status wins over Background. Colors compare without regard to case,
                // and other values are returned as sent, e.g. "Pending" stays "Pending".
                if (!string.IsNullOrWhiteSpace(Status))
                {
                    switch (Status.ToLowerInvariant())
                    {
                        case "green": return "success";
                        case "red": return "error";
                        case "orange": return "warning";
                        default: return Status;
                    }
                }

                // Reached only with a blank Status. A null, blank or unknown Background falls
                // through to error, while Background "Orange" gives warning.
                switch (Background?.ToLowerInvariant())
                {
                    case "green": return "success";
                    case "red": return "error";
                    case "orange": return "warning";
                    default: return "error";
                }
            }
        }

        [JsonIgnore]
        public string EffectiveMessage
        {
            get
            {
                // Message is preferred over Html. Whitespace-only values count as missing, so the
                // result is never null.
                if (!string.IsNullOrWhiteSpace(Message))
                    return Message;

                if (!string.IsNullOrWhiteSpace(Html))
                    return Html;

                return string.Empty;
            }
        }

        [JsonIgnore]
        public bool HasInteractiveQuestion => Question != null;

        private Question? BuildQuestionFromRaw()
        {
            // A missing field and an explicit JSON null both mean no question.
            if (QuestionRaw == null || QuestionRaw.Value.ValueKind == JsonValueKind.Null || QuestionRaw.Value.ValueKind == JsonValueKind.Undefined)
                return null;

            if (QuestionRaw.Value.ValueKind == JsonValueKind.Object)
            {
                try
                {
                    // The object form maps by the snake_case names on Question. A shape that fails
                    // to deserialize is treated as no question rather than thrown to the caller.
                    return JsonSerializer.Deserialize<Question>(QuestionRaw.Value);
                }
                catch
                {
                    return null;
                }
            }

            if (QuestionRaw.Value.ValueKind == JsonValueKind.String)
            {
                var questionText = QuestionRaw.Value.GetString();
                if (string.IsNullOrWhiteSpace(questionText))
                    return null;

                // A bare string becomes a question only when the reply also asks for a confirm or
                // deny button; text alone is dropped.
                if (!ShowConfirmButton && !ShowDenyButton)
                    return null;

                // Button slots follow the top-level fields: confirm goes to the first, deny to the
                // second and cancel to the third. No answer URL exists in this form, so it is left
                // empty.
                return new Question
                {
                    QuestionText = questionText,
                    ButtonText1 = ConfirmButtonText,
                    ButtonText2 = DenyButtonText,
                    ButtonText3 = CancelButtonText,
                    AnswerUrl = string.Empty
                };
            }

            // Numbers, arrays and booleans are not read as questions.
            return null;
        }
    }

    /// <summary>
    /// Represents the question/answer portion of an API response.
    /// </summary>
    public class Question
    {
        [JsonPropertyName("button_text_1")]
        public string? ButtonText1 { get; set; }

        [JsonPropertyName("button_text_2")]
        public string? ButtonText2 { get; set; }

        [JsonPropertyName("button_text_3")]
        public string? ButtonText3 { get; set; }

        [JsonPropertyName("question_text")]
        public string QuestionText { get; set; } = string.Empty;

        /// <summary>
        /// Empty by default, and always empty when the question is built from the string form.
        /// </summary>
        [JsonPropertyName("answer_url")]
        public string AnswerUrl { get; set; } = string.Empty;
    }
}
