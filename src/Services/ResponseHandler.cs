/*
 * Turns a clocking ApiResponse into a (Status, Message, AdditionalMessage) tuple whose Status is
 * "success", "warning" or "error", playing the matching tone and haptic on the optional audio
 * service along the way. HandleResponseAsync is the single entry point: a response carrying an
 * interactive question goes first to HandleQuestionResponseAsync, which shows the question view,
 * waits for a button or a timeout, submits the answer through ClockingService and feeds the
 * server's reply back into HandleResponseAsync. Server text passes through NormalizeServerMessage
 * before it is returned or shown. InitializeViews must run before a question arrives, or the
 * question path returns an error tuple.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Controls;
using NorviVik.Models;
using NorviVik.Views;

namespace NorviVik.Services
{
    /// <summary>
    /// Service to handle API responses and display appropriate views
    /// </summary>
    public class ResponseHandler
    {
        private readonly LoggerService _logger;
        private readonly ClockingService _clockingService;
        private readonly AudioService _audioService;
        private readonly VisualFeedbackService _visualFeedbackService;
        private readonly TranslationService _translationService;
        private readonly AppConfiguration _config;

        // View references (injected)
        private AccessGrantedView _accessGrantedView;
        private AccessDeniedView _accessDeniedView;
        private QuestionResponseView _questionResponseView;

        /// <summary>
        /// Initialize the ResponseHandler with required services
        /// </summary>
        public ResponseHandler(
            ClockingService clockingService,
            AppConfiguration config,
            TranslationService translationService,
            AudioService audioService = null,
            VisualFeedbackService visualFeedbackService = null)
        {
            // The logger is always the shared singleton, not injected; its calls write nothing
            // until the singleton has been initialized elsewhere.
            _logger = LoggerService.Instance;
            _clockingService = clockingService ?? throw new ArgumentNullException(nameof(clockingService));
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _translationService = translationService ?? throw new ArgumentNullException(nameof(translationService));
            // Audio and visual feedback are optional, so every use of _audioService below goes
            // through null-conditional access.
            _audioService = audioService;
            _visualFeedbackService = visualFeedbackService;
        }

        /// <summary>
        /// Initialize view references
        /// </summary>
        public void InitializeViews(
            AccessGrantedView accessGrantedView,
            AccessDeniedView accessDeniedView,
            QuestionResponseView questionResponseView)
        {
            // Only _questionResponseView is read in this class; a null here makes any question
            // response end in the "question screen not available" error.
            _accessGrantedView = accessGrantedView;
            _accessDeniedView = accessDeniedView;
            _questionResponseView = questionResponseView;
        }

        /// <summary>
        /// Handle API response and display appropriate view in the content area
        /// </summary>
        /// <param name="response">The API response from the clocking service</param>
        /// <param name="contentArea">The content area to display views in</param>
        /// <param name="userName">Optional: Enrolled user name (for success view)</param>
        /// <param name="clockTime">Optional: Clock time (for success view)</param>
        /// <param name="isClockIn">Whether the clock event is a clock-in (true) or clock-out (false)</param>
        public async Task<(string Status, string Message, string AdditionalMessage)> HandleResponseAsync(
            ApiResponse response,
            ContentControl contentArea,
            string userName = null,
            DateTime? clockTime = default,
            bool isClockIn = true)
        {
            // Any exception in this method, including a null response failing on its first
            // property access, is caught below and reported as a generic error tuple rather than
            // thrown to the caller.
            try
            {
                await _logger.InfoAsync("ResponseHandler",
                    $"Processing API response - Status: {response.EffectiveStatus}, Has Question: {response.HasInteractiveQuestion}");

                // Lower-casing makes the switch case-insensitive, so "SUCCESS" and "Success" both
                // reach the success case; a null status is treated as "error".
                string status = response.EffectiveStatus?.ToLowerInvariant() ?? "error";

                // Check if response contains a question first (takes priority over success)
                if (response.HasInteractiveQuestion)
                {
                    await _logger.InfoAsync("ResponseHandler", "Response contains a question - showing question screen");
                    return await HandleQuestionResponseAsync(response, contentArea, isClockIn);
                }

                // Handle based on status
                switch (status)
                {
                    case "success":
                        await _logger.InfoAsync("ResponseHandler", "Success response - returning success result");
                        return await HandleSuccessResponseAsync(response, userName, clockTime);

                    case "warning":
                        await _logger.InfoAsync("ResponseHandler", "Warning response without question - returning as warning");
                        // Warnings play no tone and carry no secondary message; an empty or
                        // whitespace server message falls back to the fixed prompt.
                        return (
                            "warning",
                            NormalizeServerMessage(response.EffectiveMessage) ?? "Please see the message on screen.",
                            null);

                    case "error":
                        await _logger.InfoAsync("ResponseHandler", "Error response - returning error result");
                        return await HandleErrorResponseAsync(response);

                    // Any status other than the three known values is handled exactly like an
                    // error, including the denied tone.
                    default:
                        await _logger.WarningAsync("ResponseHandler", $"Unknown response status: {response.Status}");
                        return await HandleErrorResponseAsync(response);
                }
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("ResponseHandler", $"Error handling API response", ex);
                return ("error", "An error occurred while processing the server response.", null);
            }
        }

        /// <summary>
        /// Handle success response.
        /// </summary>
        private async Task<(string Status, string Message, string AdditionalMessage)> HandleSuccessResponseAsync(
            ApiResponse response,
            string userName,
            DateTime? clockTime)
        {
            try
            {
                // The HTML text is only measured for the log entry; the returned messages are
                // built from the normalized fields further down.
                string html = response.AdditionalMessage ?? response.Html;
                if (!string.IsNullOrWhiteSpace(html))
                {
                    await _logger.InfoAsync("ResponseHandler", $"HTML message present (length: {html.Length} chars)");
                }

                // Play success audio
                try
                {
                    // When _audioService is null the null-conditional yields a null Task, and the
                    // ?? substitutes a completed one because awaiting null would throw.
                    await (_audioService?.PlayAccessGrantedToneAsync() ?? Task.CompletedTask);

                    // Trigger haptic feedback
                    _audioService?.TriggerAccessGrantedHaptic();
                }
                catch (Exception ex)
                {
                    // Audio failures are logged but swallowed, so a broken speaker still lets the
                    // success result be returned.
                    await _logger.ErrorAsync("ResponseHandler", "Error playing success audio", ex);
                    // Continue even if audio fails
                }

                string message = NormalizeServerMessage(response.EffectiveMessage) ?? "Clocked successfully";
                string secondaryMessage = NormalizeServerMessage(response.AdditionalMessage);
                // The comparison uses the normalized texts, so when both fields reduce to the same
                // string, for example "Clocked in" from "<p>Clocked in</p>" and "Clocked in", the
                // secondary is dropped and the caller never receives the same line twice.
                if (!string.IsNullOrWhiteSpace(secondaryMessage) &&
                    string.Equals(message, secondaryMessage, StringComparison.Ordinal))
                {
                    secondaryMessage = null;
                }

                return ("success", message, secondaryMessage);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("ResponseHandler", "Error in HandleSuccessResponseAsync", ex);
                // If anything fails after the audio step, the result is still a success, only
                // without a secondary message.
                return ("success", NormalizeServerMessage(response.EffectiveMessage) ?? "Clocked successfully", null);
            }
        }

        /// <summary>
        /// Handle error/denied response.
        /// </summary>
        private async Task<(string Status, string Message, string AdditionalMessage)> HandleErrorResponseAsync(
            ApiResponse response)
        {
            try
            {
                // Unlike the success path, an error with no server text returns an empty message
                // rather than a default phrase; the "Access denied" default appears only in the
                // catch.
                string normalizedMessage = NormalizeServerMessage(response.EffectiveMessage) ?? string.Empty;

                // Play error audio
                try
                {
                    await (_audioService?.PlayAccessDeniedToneAsync() ?? Task.CompletedTask);

                    // Trigger haptic feedback
                    _audioService?.TriggerAccessDeniedHaptic();
                }
                catch (Exception ex)
                {
                    await _logger.ErrorAsync("ResponseHandler", "Error playing error audio", ex);
                    // Continue even if audio fails
                }

                return ("error", normalizedMessage, null);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("ResponseHandler", "Error in HandleErrorResponseAsync", ex);
                return ("error", NormalizeServerMessage(response.EffectiveMessage) ?? "Access denied", null);
            }
        }

        /// <summary>
        /// Handle response containing a question. Shows question UI, waits for user input, then submits answer.
        /// </summary>
        private async Task<(string Status, string Message, string AdditionalMessage)> HandleQuestionResponseAsync(
            ApiResponse response,
            ContentControl contentArea,
            bool isClockIn)
        {
            try
            {
                // Validate view is initialized
                if (_questionResponseView == null)
                {
                    await _logger.ErrorAsync("ResponseHandler", "QuestionResponseView is not initialized");
                    return ("error", "Internal error: question screen not available.", null);
                }

                // Get question data from response
                Question question = response.Question;
                // The view check and the question check both return before any event subscription,
                // so nothing is left subscribed on these early exits.
                if (question == null)
                {
                    await _logger.ErrorAsync("ResponseHandler", "Question object is null");
                    return ("error", "Internal error: question data missing.", null);
                }

                string message = NormalizeServerMessage(response.EffectiveMessage) ?? string.Empty;
                string questionText = NormalizeServerMessage(question.QuestionText) ?? string.Empty;

                // Set up the question view
                string button1 = question.ButtonText1 ?? "Continue";
                string button2 = question.ButtonText2;
                string button3 = question.ButtonText3;

                _questionResponseView.SetQuestion(message, questionText, button1, button2, button3);

                // Create a task completion source to wait for user response or timeout
                var completionSource = new TaskCompletionSource<int>();

                // Subscribe to button selected event
                void OnButtonSelected(object sender, ButtonSelectedEventArgs e)
                {
                    completionSource.TrySetResult(e.ButtonNumber);
                }

                // The same local function is used for subscribing and unsubscribing, so both
                // delegates share target and method and the removal below matches.
                _questionResponseView.ButtonSelected += OnButtonSelected;

                // Show question view
                contentArea.Content = _questionResponseView;

                await _logger.InfoAsync("ResponseHandler",
                    $"Waiting for user to select an answer (timeout: {_config.QuestionResponseTimeoutMs/1000}s)...");

                int selectedButton;
                using (var questionTimeoutCts = new System.Threading.CancellationTokenSource(
                    TimeSpan.FromMilliseconds(_config.QuestionResponseTimeoutMs)))
                {
                    // When the timer fires, the canceled task makes the await throw
                    // TaskCanceledException, which the OperationCanceledException catch below
                    // handles.
                    questionTimeoutCts.Token.Register(() =>
                        completionSource.TrySetCanceled());

                    try
                    {
                        selectedButton = await completionSource.Task;
                    }
                    catch (OperationCanceledException)
                    {
                        // The timeout path returns early, so it has to unsubscribe itself; the
                        // unsubscribe after the using block covers only the answered path.
                        _questionResponseView.ButtonSelected -= OnButtonSelected;
                        await _logger.WarningAsync("ResponseHandler",
                            $"Question screen timed out after {_config.QuestionResponseTimeoutMs/1000}s — no user response");
                        return ("error", "Session timed out. Please scan your fingerprint again.", null);
                    }
                }

                // Unsubscribe from event
                _questionResponseView.ButtonSelected -= OnButtonSelected;

                await _logger.InfoAsync("ResponseHandler",
                    $"User selected button {selectedButton}, submitting answer to server...");

                // Submit the answer
                ApiResponse answerResponse;

                // Signed answer URL (if provided): POST the selected button's text to it
                if (!string.IsNullOrWhiteSpace(question.AnswerUrl))
                {
                    await _logger.DebugAsync("ResponseHandler", "Using signed answer URL format");

                    // Get the response text from the selected button
                    string responseText = selectedButton switch
                    {
                        1 => question.ButtonText1,
                        2 => question.ButtonText2,
                        3 => question.ButtonText3,
                        _ => null
                    };

                    // An empty label is rejected without contacting the server, e.g. pressing
                    // button 2 when ButtonText2 was whitespace.
                    if (string.IsNullOrWhiteSpace(responseText))
                    {
                        await _logger.ErrorAsync("ResponseHandler",
                            $"Selected button {selectedButton} has no response text value");
                        return ("error", "Invalid answer option selected. Please try again.", null);
                    }

                    // Submit via signed answer URL
                    answerResponse = await _clockingService.SubmitAnswerAsync(question.AnswerUrl, responseText);
                }
                // Otherwise: POST the answer to the clock endpoint with the response's uid_isotemplate
                else
                {
                    await _logger.DebugAsync("ResponseHandler", "Using production answer format");

                    // Convert button selection to boolean value (button 1 = true, others = false)
                    bool responseValue = selectedButton == 1;

                    // A missing UidIsotemplate is sent as an empty string instead of null.
                    answerResponse = await _clockingService.SubmitQuestionAnswerAsync(
                        response.UidIsotemplate ?? string.Empty,
                        question.QuestionText,
                        responseValue,
                        isClockIn);
                }

                // Recursively handle the answer response
                // This allows for follow-up questions or final success/denied responses
                await _logger.InfoAsync("ResponseHandler", "Processing server response to answer...");
                // The reply is fed back through the entry point, so a follow-up question repeats
                // this whole flow with a fresh subscription and timeout; userName and clockTime
                // are not passed on, so they are null on the recursive call.
                return await HandleResponseAsync(answerResponse, contentArea, isClockIn: isClockIn);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("ResponseHandler", "Error in HandleQuestionResponseAsync", ex);
                return ("error", "An error occurred while processing your answer.", null);
            }
        }

        /// <summary>
        /// Converts server HTML into plain text with line breaks, returning null for null or
        /// whitespace input so callers can supply defaults with ??. Input made only of tags, such
        /// as "&lt;br&gt;", returns an empty string rather than null, so those defaults do not
        /// apply to it.
        /// </summary>
        private static string NormalizeServerMessage(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // Line-ending tags become newlines before the generic tag strip, otherwise those
            // breaks would be lost. Example: "<p>Tom &amp; Ann<br>Shift  ends</p>" becomes "Tom &
            // Ann\nShift ends".
            string stripped = Regex.Replace(text, "<br\\s*/?>", "\n", RegexOptions.IgnoreCase);
            stripped = Regex.Replace(stripped, "</div\\s*>", "\n", RegexOptions.IgnoreCase);
            stripped = Regex.Replace(stripped, "</p\\s*>", "\n", RegexOptions.IgnoreCase);
            // Any remaining tag is removed; this must come before decoding so that encoded text
            // such as "&lt;b&gt;" survives as the literal "<b>" instead of being stripped.
            stripped = Regex.Replace(stripped, "<[^>]+>", string.Empty);
            stripped = WebUtility.HtmlDecode(stripped);
            // Only spaces and tabs are collapsed, so the newlines produced above are kept.
            stripped = Regex.Replace(stripped, "[ \\t]+", " ");
            // Runs of three or more newlines, e.g. from "</p><br>", shrink to a single blank line.
            stripped = Regex.Replace(stripped, "\\n{3,}", "\n\n");
            return stripped.Trim();
        }
    }
}
