/*
 * Talks to the clocking server over HTTP: it fetches schedules, posts fingerprint clock-in and
 * clock-out requests, posts answers to questions the server returns, and checks whether the server
 * can be reached. Every request goes through one shared HttpClient. Its timeout comes from the
 * persisted server configuration, and its User-Agent comes from the app name and version.
 * RefreshConfiguration reloads that configuration and swaps in a new client, so later calls use
 * the new URLs and timeout. The public request methods catch exceptions and return a failure
 * object instead of throwing, so callers check the returned fields. A reply that carries an
 * interactive question can be answered in two ways: SubmitAnswerAsync posts to a caller-supplied
 * URL, and SubmitQuestionAnswerAsync reposts to the clock endpoint with Answered set.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using NorviVik.Models;

namespace NorviVik.Services;

/// <summary>
/// Service for clocking operations and API communication
/// </summary>
public class ClockingService : IDisposable
{
    /// <summary>HttpClient built from the persisted server configuration — rebuilt on RefreshConfiguration().</summary>
    private HttpClient _httpClient;
    /// <summary>
    /// Supplies the app name and version for the User-Agent header and the organization PIN placed
    /// in every clock request; the constructor rejects null.
    /// </summary>
    private readonly AppConfiguration _config;
    /// <summary>
    /// Not readonly because RefreshConfiguration replaces it; each method builds its URLs from this
    /// object at call time, so a refresh affects only requests started afterwards.
    /// </summary>
    private ServerConfigurationModel _serverConfig;
    private readonly LoggerService _logger;
    /// <summary>
    /// Shared by the clock and schedule calls for both serializing and deserializing. A null naming
    /// policy keeps property names as declared or as set by attributes. WhenWritingNull leaves
    /// null-valued properties out of request bodies.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    /// <summary>
    /// Loads the server configuration from file once here; later file changes are picked up only
    /// through RefreshConfiguration.
    /// </summary>
    public ClockingService(AppConfiguration config)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _logger = LoggerService.Instance;
        _serverConfig = ServerConfigurationModel.LoadFromFile();

        // HttpClient timeout from persisted config; cap at 30s, default 15s
        int timeoutSec = _serverConfig.ConnectionTimeoutSeconds > 0 ? Math.Min(_serverConfig.ConnectionTimeoutSeconds, 30) : 15;
        // Worked timeouts: ConnectionTimeoutSeconds 10 gives 10s, 45 is capped to 30s, and 0 or -5
        // falls back to 15s.
        _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(timeoutSec) };
        // Set on the client's default headers, so it goes out on every request;
        // RefreshConfiguration has to repeat this for each new client.
        _httpClient.DefaultRequestHeaders.Add("User-Agent", $"{_config.AppName}/{_config.AppVersion}");

        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null, // Use explicit JsonPropertyName attributes
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
        };

        // A constructor cannot await, so the log write is blocked on with Wait().
        _logger.DebugAsync("ClockingService", "Clocking service initialized").Wait();
    }

    /// <summary>
    /// Fetches the organization's current schedules from the schedules server endpoint.
    /// </summary>
    public async Task<ScheduleResponse> GetSchedulesAsync()
    {
        // Never throws. IsServerDown is true for any exception (network, timeout, other) and false
        // when the server answered with an error status.
        try
        {
            await _logger.InfoAsync("ClockingService", "Fetching organization schedules...");

            string scheduleUrl = _serverConfig.BuildFullUrl(_serverConfig.ScheduleEndpoint);
            await _logger.InfoAsync("ClockingService", $"Fetching schedules from: {scheduleUrl}");

            // GetAsync does not throw for HTTP error statuses; only transport failures and
            // timeouts reach the catch blocks below.
            var response = await _httpClient.GetAsync(scheduleUrl);
            await _logger.DebugAsync("ClockingService", $"Schedules response status: {response.StatusCode}");

            // The body is read before the status check so it can be logged whether or not the
            // request succeeded.
            string responseBody = await response.Content.ReadAsStringAsync();
            await _logger.InfoAsync("ClockingService", $"Schedules response data: {responseBody}");

            if (response.IsSuccessStatusCode)
            {
                ScheduleResponse? result = null;
                try
                {
                    // The wrapped object form is tried first. A body of literal null deserializes
                    // to null without throwing and ends at the "Invalid response" return below.
                    result = JsonSerializer.Deserialize<ScheduleResponse>(responseBody, _jsonOptions);
                }
                catch (JsonException)
                {
                    // Endpoint may return a raw JSON array (no wrapper object).
                    await _logger.DebugAsync("ClockingService", "Schedule JSON is not an object — trying raw array format");
                    try
                    {
                        // Fallback for a bare array body. Success is set explicitly because no
                        // wrapper object supplies it. An array body of null leaves result null.
                        var entries = JsonSerializer.Deserialize<List<ScheduleEntry>>(responseBody, _jsonOptions);
                        if (entries != null)
                        {
                            result = new ScheduleResponse { Success = true, Schedules = entries };
                            await _logger.InfoAsync("ClockingService", "Parsed schedules from JSON array format (production fallback)");
                        }
                    }
                    catch (JsonException ex)
                    {
                        await _logger.ErrorAsync("ClockingService", $"Failed to parse schedules as array: {ex.Message}", null);
                        // Both shapes failed to parse. IsServerDown keeps its default here because
                        // the server did answer.
                        return new ScheduleResponse { Success = false, Message = "Invalid JSON response from schedules server" };
                    }
                }

                if (result != null)
                {
                    // A missing Schedules list is reported as 0 entries; an empty list is still
                    // returned as the result.
                    await _logger.InfoAsync("ClockingService", $"Retrieved {result.Schedules?.Count ?? 0} schedule entries");
                    return result;
                }

                return new ScheduleResponse { Success = false, Message = "Invalid response from schedules server" };
            }

            await _logger.WarningAsync("ClockingService", $"Failed to retrieve schedules: {response.StatusCode}");
            // The server answered, so it is not marked down. ReasonPhrase can be null, which
            // leaves the message ending after the colon and space.
            return new ScheduleResponse { Success = false, Message = "Failed to retrieve schedules: " + response.ReasonPhrase, IsServerDown = false };
        }
        catch (HttpRequestException ex)
        {
            await _logger.ErrorAsync("ClockingService", "Network error retrieving schedules", ex);
            // Covers failures such as DNS lookup or a refused connection, which are treated as the
            // server being down.
            return new ScheduleResponse { Success = false, Message = "Unable to reach server for schedules.", IsServerDown = true };
        }
        catch (TaskCanceledException ex)
        {
            // No caller token is passed, so a TaskCanceledException here comes from the HttpClient
            // timeout set in the constructor or in RefreshConfiguration.
            await _logger.ErrorAsync("ClockingService", "Schedules request timed out", ex);
            return new ScheduleResponse { Success = false, Message = "Server did not respond in time.", IsServerDown = true };
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("ClockingService", "Unexpected error retrieving schedules", ex);
            // Any other exception is also reported as the server being down.
            return new ScheduleResponse { Success = false, Message = $"Schedule retrieval error: {ex.Message}", IsServerDown = true };
        }
    }

    /// <summary>
    /// Submit a clocking request for in/out tracking.
    /// Unified flow: same endpoint handles clock, question requests, and question answers.
    /// </summary>
    public async Task<ApiResponse> SubmitClockingAsync(byte[] fingerprintTemplate, bool isClockIn)
    {
        // Never throws; every failure path returns an ApiResponse with Status "error". The raw
        // template is Base64-encoded into the request, and the direction flag chooses between the
        // clock-in and clock-out endpoints.
        try
        {
            // Select endpoint name — full URL built at call time from current config
            string endpoint = isClockIn ? _serverConfig.ClockInEndpoint : _serverConfig.ClockOutEndpoint;
            string fullUrl = _serverConfig.BuildFullUrl(endpoint);
            // Logs the endpoint name, not the full URL.
            await _logger.InfoAsync("ClockingService", $"Submitting {(isClockIn ? "clock-in" : "clock-out")} to {endpoint}");

            // Convert fingerprint template to Base64
            string fingerprintBase64 = Convert.ToBase64String(fingerprintTemplate);

            // Create request object
            var clockRequest = new ClockRequest
            {
                Isotemplatebase64 = fingerprintBase64,
                OrgPin = _config.OrganizationPin,
                In = isClockIn,
                Answered = false,
                QuestionField = string.Empty
            };

            // Serialize to JSON
            string jsonBody = JsonSerializer.Serialize(clockRequest, _jsonOptions);
            // Answered false with an empty QuestionField marks this as the first-pass clock
            // request; SubmitQuestionAnswerAsync posts the same shape to the same endpoint with
            // Answered true.
            var httpContent = new StringContent(jsonBody, Encoding.UTF8, "application/json");

            // This is the length of the JSON string in characters, which can differ from the UTF-8
            // byte count actually sent.
            await _logger.DebugAsync("ClockingService", $"Sending request body size: {jsonBody.Length} characters");

            // Log request summary (body holds the fingerprint template and organization PIN)
            await _logger.InfoAsync("ClockingService", $"Request data sent to {endpoint} (body redacted)");

            // Send request to unified endpoint
            var response = await _httpClient.PostAsync(fullUrl, httpContent);
            await _logger.DebugAsync("ClockingService", $"Clock response status: {response.StatusCode}");

            // Read before the status check because the error path below parses this same body for
            // a server message.
            string responseBody = await response.Content.ReadAsStringAsync();

            // Log original response data
            await _logger.InfoAsync("ClockingService", $"Response data received from {endpoint}: {responseBody}");

            if (response.IsSuccessStatusCode)
            {
                ApiResponse? result = null;

                try
                {
                    // A body of literal null gives a null result without throwing, which leads to
                    // the "Invalid response" return below.
                    result = JsonSerializer.Deserialize<ApiResponse>(responseBody, _jsonOptions);
                }
                catch (JsonException ex)
                {
                    await _logger.ErrorAsync("ClockingService", $"Failed to parse response JSON: {ex.Message}", null);
                    return new ApiResponse
                    {
                        Status = "error",
                        Message = "Invalid JSON response from server"
                    };
                }

                if (result != null)
                {
                    await _logger.InfoAsync("ClockingService", $"Unified clock response - Status: {result.EffectiveStatus}, Has Question: {result.HasInteractiveQuestion}");

                    // A question does not change the result; it is returned unchanged, and the
                    // caller must follow it up with one of the answer methods.
                    if (result.HasInteractiveQuestion)
                    {
                        await _logger.InfoAsync("ClockingService", $"Server returned a question: {result.Question?.QuestionText}");
                    }

                    return result;
                }

                return new ApiResponse
                {
                    Status = "error",
                    Message = "Invalid response from clock server"
                };
            }

            // Error-status path: the message shown is taken from the server's JSON body when
            // possible, otherwise from the HTTP reason phrase, otherwise "Unknown error".
            await _logger.WarningAsync("ClockingService", $"Unified clock failed with status: {response.StatusCode}");

            // Parse server-provided message from the error response body.
            // Use the "message" value directly; fall back to stripping HTML tags from "html".
            string displayMessage = response.ReasonPhrase ?? "Unknown error";
            // An empty or whitespace body skips parsing and keeps the reason phrase.
            if (!string.IsNullOrWhiteSpace(responseBody))
            {
                try
                {
                    // JsonDocument is disposable; the using statement returns its pooled buffers
                    // when the try block ends.
                    using var doc = System.Text.Json.JsonDocument.Parse(responseBody);

                    // "message" takes precedence through the else-if. For
                    // {"message":"","html":"<b>Denied</b>"} the html value is never read and the
                    // reason phrase stays. A root that is not an object makes TryGetProperty
                    // throw, and the catch below keeps the reason phrase.
                    if (doc.RootElement.TryGetProperty("message", out var msgProp))
                    {
                        // GetString throws when the value is not a JSON string or null, for
                        // example a number; the catch keeps the reason phrase.
                        var msg = msgProp.GetString();
                        if (!string.IsNullOrWhiteSpace(msg))
                            displayMessage = msg;
                    }
                    else if (doc.RootElement.TryGetProperty("html", out var htmlProp))
                    {
                        var html = htmlProp.GetString();
                        // The regex removes anything between angle brackets without decoding
                        // entities. For example, "<p>Finger <b>not</b> found</p>" becomes "Finger
                        // not found".
                        if (!string.IsNullOrWhiteSpace(html))
                            displayMessage = System.Text.RegularExpressions.Regex.Replace(html, "<[^>]+>", "").Trim();
                    }
                }
                catch { /* not JSON — use ReasonPhrase as-is */ }
            }

            await _logger.DebugAsync("ClockingService", $"Error response body: {responseBody}");

            return new ApiResponse
            {
                Status = "error",
                Message = displayMessage
            };
        }
        catch (HttpRequestException ex)
        {
            // Transport failures such as a refused connection or a DNS error.
            await _logger.ErrorAsync("ClockingService", "Network error during unified clock request", ex);
            return new ApiResponse
            {
                Status = "error",
                Message = "Unable to reach clocking server. Please check network connection."
            };
        }
        catch (TaskCanceledException ex)
        {
            // With no caller token, this means the HttpClient timeout elapsed.
            await _logger.ErrorAsync("ClockingService", "Unified clock request timed out", ex);
            return new ApiResponse
            {
                Status = "error",
                Message = "Clocking server did not respond in time."
            };
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("ClockingService", "Unexpected error during unified clock request", ex);
            return new ApiResponse
            {
                Status = "error",
                Message = $"Clock error: {ex.Message}"
            };
        }
    }

    /// <summary>
    /// Submit answer to server's question during unified clocking flow
    /// </summary>
    public async Task<ApiResponse> SubmitAnswerAsync(string answerUrl, string responseValue)
    {
        // Posts to the URL the caller passes in, not one built from the server configuration. The
        // client has no BaseAddress, so answerUrl must be absolute; otherwise the send throws and
        // the general catch returns an "Answer submission error".
        try
        {
            // An empty or whitespace value is rejected before any request is sent or logged.
            if (string.IsNullOrWhiteSpace(responseValue))
            {
                return new ApiResponse
                {
                    Status = "error",
                    Message = "Answer submission failed: selected response value is empty"
                };
            }

            await _logger.InfoAsync("ClockingService", $"Submitting answer to server question - Response value: {responseValue}");

            // Log original request for answer submission
            await _logger.InfoAsync("ClockingService", $"Sending answer request to: {answerUrl}");
            // Serialized with default options rather than _jsonOptions, so the body is exactly
            // {"response":"<value>"} with the lowercase name as written.
            var answerObject = new { response = responseValue };

            string jsonBody = JsonSerializer.Serialize(answerObject);
            var httpContent = new StringContent(jsonBody, Encoding.UTF8, "application/json");

            await _logger.DebugAsync("ClockingService", $"Answer request body: {jsonBody}");

            var response = await _httpClient.PostAsync(answerUrl, httpContent);
            await _logger.DebugAsync("ClockingService", $"Answer response status: {response.StatusCode}");

            string responseBody = await response.Content.ReadAsStringAsync();

            // Log original response for answer submission
            await _logger.InfoAsync("ClockingService", $"Answer response data: {responseBody}");

            if (response.IsSuccessStatusCode)
            {
                ApiResponse? result = null;

                try
                {
                    // As in the other methods, a literal null body yields a null result and the
                    // "Invalid response" return below.
                    result = JsonSerializer.Deserialize<ApiResponse>(responseBody, _jsonOptions);
                }
                catch (JsonException ex)
                {
                    await _logger.ErrorAsync("ClockingService", $"Failed to parse answer response JSON: {ex.Message}", null);
                    return new ApiResponse
                    {
                        Status = "error",
                        Message = "Invalid JSON response from answer server"
                    };
                }

                if (result != null)
                {
                    await _logger.InfoAsync("ClockingService", $"Answer response - Status: {result.EffectiveStatus}, Has Question: {result.HasInteractiveQuestion}");

                    // A follow-up question is only logged; the caller decides whether to answer it
                    // again.
                    if (result.HasInteractiveQuestion)
                    {
                        await _logger.InfoAsync("ClockingService", $"Server asked a follow-up question: {result.Question?.QuestionText}");
                    }

                    return result;
                }

                return new ApiResponse
                {
                    Status = "error",
                    Message = "Invalid response from answer server"
                };
            }

            await _logger.WarningAsync("ClockingService", $"Answer submission failed with status: {response.StatusCode}");
            // Unlike SubmitClockingAsync, the error body is not parsed here; the message uses only
            // the reason phrase.
            return new ApiResponse
            {
                Status = "error",
                Message = $"Answer submission failed: {response.ReasonPhrase}"
            };
        }
        catch (HttpRequestException ex)
        {
            // The network, timeout and general catches mirror SubmitClockingAsync and return
            // Status "error" with fixed messages.
            await _logger.ErrorAsync("ClockingService", "Network error during answer submission", ex);
            return new ApiResponse
            {
                Status = "error",
                Message = $"Unable to reach server for answer submission."
            };
        }
        catch (TaskCanceledException ex)
        {
            await _logger.ErrorAsync("ClockingService", "Answer submission timed out", ex);
            return new ApiResponse
            {
                Status = "error",
                Message = $"Server did not respond to answer in time."
            };
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("ClockingService", "Unexpected error during answer submission", ex);
            return new ApiResponse
            {
                Status = "error",
                Message = $"Answer submission error: {ex.Message}"
            };
        }
    }

    /// <summary>
    /// Submit answer to the clock endpoint (production format with uidIsotemplate).
    /// This creates the "2nd entry" with 'In' field indicating clock-in or clock-out.
    /// </summary>
    public async Task<ApiResponse> SubmitQuestionAnswerAsync(string uidIsotemplate, string questionText, bool responseValue, bool isClockIn)
    {
        // The template arrives already as a string and is placed into Isotemplatebase64 unchanged,
        // with no Base64 conversion as in SubmitClockingAsync.
        try
        {
            await _logger.InfoAsync("ClockingService", $"Submitting question answer (production format) - Response: {responseValue}");

            // Select endpoint based on clock direction (must match original call)
            string endpoint = isClockIn ? _serverConfig.ClockInEndpoint : _serverConfig.ClockOutEndpoint;
            // The endpoint depends only on isClockIn, so passing the opposite direction from the
            // first clock call posts the answer to the other endpoint.
            string fullUrl = _serverConfig.BuildFullUrl(endpoint);

            // Create request object with uidIsotemplate, question answer, INCLUDING 'In' field
            var clockRequest = new ClockRequest
            {
                Isotemplatebase64 = uidIsotemplate,
                OrgPin = _config.OrganizationPin,
                In = isClockIn,  // Include In field to create the "2nd entry" (clock-in or clock-out)
                Answered = true,
                QuestionField = questionText,
                ResponseField = responseValue
            };

            // Uses _jsonOptions, so null-valued properties are left out of the body.
            string requestJson = JsonSerializer.Serialize(clockRequest, _jsonOptions);
            await _logger.InfoAsync("ClockingService", $"Question answer request data sent to {endpoint} (body redacted)");

            var httpContent = new StringContent(requestJson, Encoding.UTF8, "application/json");
            
            // Send answer to endpoint (same as original clock endpoint)
            var response = await _httpClient.PostAsync(fullUrl, httpContent);
            await _logger.DebugAsync("ClockingService", $"Question answer response status: {response.StatusCode}");

            // The body is logged in full before the status check, so it appears in the log even
            // when parsing fails.
            string responseBody = await response.Content.ReadAsStringAsync();
            await _logger.InfoAsync("ClockingService", $"Question answer response data: {responseBody}");

            if (response.IsSuccessStatusCode)
            {
                ApiResponse? result = null;
                try
                {
                    result = JsonSerializer.Deserialize<ApiResponse>(responseBody, _jsonOptions);
                }
                catch (JsonException ex)
                {
                    await _logger.ErrorAsync("ClockingService", $"Failed to parse question answer response JSON: {ex.Message}", null);
                    return new ApiResponse
                    {
                        Status = "error",
                        Message = "Invalid JSON response from server after answering question"
                    };
                }

                if (result != null)
                {
                    await _logger.InfoAsync("ClockingService",
                        $"Question answer result - Status: {result.EffectiveStatus}, " +
                        $"Has Follow-up: {result.HasInteractiveQuestion}");
                    // The result is returned even when it carries a follow-up question; the log
                    // line only records that flag.
                    return result;
                }

                return new ApiResponse
                {
                    Status = "error",
                    Message = "Invalid response from server after answering question"
                };
            }

            await _logger.WarningAsync("ClockingService", $"Question answer failed with status: {response.StatusCode}");
            // Only the reason phrase is used; the error body is logged above but not parsed.
            return new ApiResponse
            {
                Status = "error",
                Message = $"Answer submission failed: {response.ReasonPhrase}"
            };
        }
        catch (HttpRequestException ex)
        {
            await _logger.ErrorAsync("ClockingService", "Network error during question answer", ex);
            return new ApiResponse
            {
                Status = "error",
                Message = $"Unable to reach server for answer submission."
            };
        }
        catch (TaskCanceledException ex)
        {
            await _logger.ErrorAsync("ClockingService", "Question answer timed out", ex);
            return new ApiResponse
            {
                Status = "error",
                Message = $"Server did not respond to answer in time."
            };
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("ClockingService", "Unexpected error during question answer", ex);
            return new ApiResponse
            {
                Status = "error",
                Message = $"Answer submission error: {ex.Message}"
            };
        }
    }

    /// <summary>
    /// Reload the HttpClient from the freshly-persisted config.
    /// </summary>
    public void RefreshConfiguration()
    {
        // Rereads the file so later calls build URLs from the new base address and endpoints.
        _serverConfig = ServerConfigurationModel.LoadFromFile();

        // Same rule as the constructor: positive values are capped at 30 seconds, and zero or
        // negative values become 15.
        int timeoutSec = _serverConfig.ConnectionTimeoutSeconds > 0
            ? Math.Min(_serverConfig.ConnectionTimeoutSeconds, 30)
            : 15;

        // The new client is assigned before the old one is disposed, so _httpClient never refers
        // to a disposed client once this method returns.
        var oldClient = _httpClient;
        _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(timeoutSec) };
        // The header is added again because it lives on the client instance, not on the
        // configuration.
        _httpClient.DefaultRequestHeaders.Add("User-Agent", $"{_config.AppName}/{_config.AppVersion}");
        oldClient?.Dispose();

        // Blocks on the log write because this method is synchronous.
        _logger.InfoAsync("ClockingService",
            $"Configuration reloaded - Base URL: {_serverConfig.BaseApiUrl}, Timeout: {timeoutSec}s").Wait();
    }

    /// <summary>
    /// Lightweight reachability probe — 2-second timeout, headers-only GET to the schedule endpoint.
    /// </summary>
    public async Task<bool> ProbeServerAsync()
    {
        // Any HTTP response, including a 404 or 500 status, counts as reachable. Only an exception
        // returns false.
        try
        {
            string url = _serverConfig.BuildFullUrl(_serverConfig.ScheduleEndpoint);
            // The 2-second token runs alongside the client's own timeout, so the shorter of the
            // two limits applies.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            // ResponseHeadersRead returns once the headers arrive, without downloading the body;
            // using disposes the response immediately.
            using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cts.Token);
            return true;
        }
        catch
        {
            // The bare catch turns cancellation, network failures and bad URLs alike into false.
            return false;
        }
    }

    /// <summary>
    /// Calls made after Dispose use a disposed client and get ObjectDisposedException, which the
    /// request methods' general catches turn into error responses and ProbeServerAsync turns into
    /// false.
    /// </summary>
    public void Dispose()
    {
        _httpClient?.Dispose();
        _logger.InfoAsync("ClockingService", "Clocking service disposed").Wait();
    }
}
