/*
 * Wraps the remote admin API for a fingerprint-enrollment kiosk. It enrolls a user with three
 * fingerprint scans, updates, deletes and lists managed users, and probes whether the server is
 * reachable. The constructor loads the server configuration from file and lets a non-blank PIN
 * argument override the loaded PIN. It also builds one HttpClient whose timeout comes from that
 * configuration. Every request method reads the base URL, endpoints and PIN from that shared
 * configuration object, and RefreshConfiguration replaces both the configuration and the client.
 * The request methods catch their own exceptions and report failure through result objects, or
 * through false for the connection test, instead of throwing.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using NorviVik.Models;

namespace NorviVik.Services;

public class AdminService : IDisposable
{
    /// <summary>
    /// Not readonly because RefreshConfiguration replaces it with a new client; every request
    /// method uses whichever instance is current, and Dispose releases that one.
    /// </summary>
    private HttpClient _httpClient;
    /// <summary>
    /// Holds the base URL, endpoints, PIN and timeout used to build every request;
    /// TestConnectionAsync also writes its last result and time into it, and RefreshConfiguration
    /// replaces the instance with a fresh load.
    /// </summary>
    private ServerConfigurationModel _serverConfig;
    /// <summary>
    /// Keeps the constructor argument so RefreshConfiguration can reapply the same PIN override
    /// after reloading; a blank value leaves the PIN from the file in force.
    /// </summary>
    private readonly string _organizationPin;
    private readonly LoggerService _logger;
    /// <summary>
    /// Used only by UpdateUserAsync and GetUsersAsync: property names become camelCase and null
    /// values are left out when writing.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    public AdminService(string organizationPin)
    {
        _logger = LoggerService.Instance;
        _organizationPin = organizationPin;

        // Load full server configuration
        _serverConfig = ServerConfigurationModel.LoadFromFile();

        // Override organization PIN if provided
        if (!string.IsNullOrWhiteSpace(organizationPin))
        {
            // The override applies to this in-memory configuration instance, so every URL and
            // payload built later carries this PIN.
            _serverConfig.OrganizationPin = organizationPin;
        }

        // Ensure HttpClient is initialized with timeout from configuration
        int timeoutSeconds = _serverConfig.ConnectionTimeoutSeconds > 0
            ? Math.Min(_serverConfig.ConnectionTimeoutSeconds, 30) // Cap at 30 seconds
            : 15;

        // The timeout is the configured value capped at 30 seconds, or 15 when it is zero or
        // negative: 45 gives 30, 20 gives 20, 0 gives 15. RefreshConfiguration repeats the same
        // rule, so a change here must be made there too.
        _httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(timeoutSeconds)
        };

        // Set default headers
        _httpClient.DefaultRequestHeaders.Add("User-Agent", $"AldeRo-BioGate/{new AppConfiguration().AppVersion}");

        // JSON serialization options
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };
    }

    #region User Enrollment

    /// <summary>
    /// Validates the input, posts the three base64-encoded templates with their quality scores to
    /// the enrollment endpoint, and judges the result from both the HTTP status and the body. On
    /// failure it builds the message from the body's error or message field where it can. Any
    /// unexpected exception, including one from a null argument, becomes a failed result carrying
    /// the exception message.
    /// </summary>
    public async Task<AdminOperationResult> EnrollUserAsync(UserEnrollmentData enrollmentData)
    {
        try
        {
            await _logger.InfoAsync("AdminService", $"Enrolling new user: {enrollmentData.UserId} (Phone: {enrollmentData.PhoneNumber})");

            // Validate required fields
            if (string.IsNullOrWhiteSpace(enrollmentData.PhoneNumber))
            {
                return new AdminOperationResult
                {
                    Success = false,
                    Message = "Phone number is required for enrollment"
                };
            }

            if (string.IsNullOrWhiteSpace(enrollmentData.OrganizationId))
            {
                return new AdminOperationResult
                {
                    Success = false,
                    Message = "Organization ID is required for enrollment"
                };
            }

            // All three templates must be non-null and non-empty; the checks return at the first
            // miss, so the message names only the first missing item.
            if (enrollmentData.FingerprintTemplate == null || enrollmentData.FingerprintTemplate.Length == 0)
            {
                return new AdminOperationResult
                {
                    Success = false,
                    Message = "Fingerprint data is required for enrollment"
                };
            }

            if (enrollmentData.VerificationTemplate == null || enrollmentData.VerificationTemplate.Length == 0)
            {
                return new AdminOperationResult
                {
                    Success = false,
                    Message = "Second fingerprint scan (f2) is required for enrollment"
                };
            }

            if (enrollmentData.ThirdTemplate == null || enrollmentData.ThirdTemplate.Length == 0)
            {
                return new AdminOperationResult
                {
                    Success = false,
                    Message = "Third fingerprint scan (f3) is required for enrollment"
                };
            }

            // Sanitize phone number - remove all non-numeric characters
            // Some servers are strict about format, so we normalize to digits only.
            string sanitizedPhoneNumber = SanitizePhoneNumber(enrollmentData.PhoneNumber);

            // The blank check above runs on the raw input, so a value such as "()" passes it and
            // only fails the digit check that follows.
            await _logger.DebugAsync("AdminService", $"Phone number sanitized: {enrollmentData.PhoneNumber} → {sanitizedPhoneNumber}");

            // Guard against blank-after-sanitization phone numbers. If the user
            // entered something like "-" or "()" we'd otherwise send an empty
            // phone number to the API.
            if (string.IsNullOrEmpty(sanitizedPhoneNumber))
            {
                await _logger.WarningAsync("AdminService", $"Phone number '{enrollmentData.PhoneNumber}' contains no digits after sanitization — enrollment rejected");
                return new AdminOperationResult
                {
                    Success = false,
                    Message = "Phone number must contain at least one digit. Please re-enter the phone number using digits only."
                };
            }

            // Request payload: `{Pin, PhoneNumber, f1:{template,quality},
            // f2:{...}, f3:{...}}`.
            var enrollmentRequest = new
            {
                Pin = _serverConfig.OrganizationPin,
                PhoneNumber = sanitizedPhoneNumber,
                f1 = new
                {
                    template = Convert.ToBase64String(enrollmentData.FingerprintTemplate),
                    quality = enrollmentData.FirstTemplateQuality
                },
                f2 = new
                {
                    template = Convert.ToBase64String(enrollmentData.VerificationTemplate),
                    quality = enrollmentData.SecondTemplateQuality
                },
                f3 = new
                {
                    template = Convert.ToBase64String(enrollmentData.ThirdTemplate),
                    quality = enrollmentData.ThirdTemplateQuality
                }
            };

            // BuildFullUrl combines the configured base address with the endpoint; this request
            // does not append the PIN to the URL because it travels in the body.
            string url = _serverConfig.BuildFullUrl(_serverConfig.EnrollmentEndpoint);

            await _logger.DebugAsync("AdminService", $"Sending enrollment request to: {url}");

            // Default serializer options are used here instead of _jsonOptions, so the anonymous
            // members go out with the names as declared (Pin, PhoneNumber, f1, template, quality)
            // rather than camel-cased, e.g. "Pin" and not "pin".
            var jsonPayload = JsonSerializer.Serialize(enrollmentRequest);
            var httpContent = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

            await _logger.DebugAsync("AdminService", $"Request body size: {jsonPayload.Length} characters");

            // Send the request
            HttpResponseMessage response;
            // Only cancellation and transport errors are caught here so each gets its own message;
            // HttpClient reports an expired Timeout as TaskCanceledException. Any other exception
            // falls through to the outer catch.
            try
            {
                await _logger.DebugAsync("AdminService", "Executing HTTP POST request...");
                response = await _httpClient.PostAsync(url, httpContent);
                await _logger.DebugAsync("AdminService", $"Received HTTP response with status code: {(int)response.StatusCode} {response.StatusCode}");
            }
            catch (TaskCanceledException ex)
            {
                await _logger.ErrorAsync("AdminService", "Enrollment request timed out or was cancelled", ex);
                return new AdminOperationResult
                {
                    Success = false,
                    Message = "Request timed out. The server may be slow or unreachable. Please try again."
                };
            }
            catch (HttpRequestException ex)
            {
                await _logger.ErrorAsync("AdminService", "Network error during enrollment request", ex);
                return new AdminOperationResult
                {
                    Success = false,
                    Message = "Network error: Unable to reach the server. Please check your connection."
                };
            }

            // Capture the raw response body up front so we can log it and use it to
            // diagnose non-JSON responses.
            string rawResponseContent = string.Empty;
            try
            {
                rawResponseContent = await response.Content.ReadAsStringAsync();
                await _logger.DebugAsync("AdminService", $"Raw response content length: {rawResponseContent.Length} bytes");
                // Bodies of up to 1000 characters are logged in full; longer ones are reported by
                // length alone.
                if (!string.IsNullOrWhiteSpace(rawResponseContent) && rawResponseContent.Length <= 1000)
                {
                    await _logger.DebugAsync("AdminService", $"Raw response content: {rawResponseContent}");
                }
            }
            catch (Exception contentEx)
            {
                // A failed read leaves rawResponseContent empty, so the outcome then rests on the
                // HTTP status alone and no server message can be extracted below.
                await _logger.ErrorAsync("AdminService", "Could not read response content", contentEx);
            }

            // The server can reply with a success status yet signal failure in the body: a
            // top-level JSON property background equal to "red" in any case marks the enrollment
            // as failed. For example, 200 with {"background":"red"} is treated as a failure.
            bool responseIndicatesFailure = false;
            if (!string.IsNullOrWhiteSpace(rawResponseContent))
            {
                try
                {
                    using var responseDoc = JsonDocument.Parse(rawResponseContent);
                    if (responseDoc.RootElement.TryGetProperty("background", out var backgroundProp)
                        && string.Equals(backgroundProp.GetString(), "red", StringComparison.OrdinalIgnoreCase))
                    {
                        responseIndicatesFailure = true;
                    }
                }
                catch (System.Text.Json.JsonException)
                {
                    // Non-JSON response body; ignore and fall back to HTTP status only.
                }
            }

            // On success RecordId is the caller's UserId, not a value read from the server
            // response.
            if (response.IsSuccessStatusCode && !responseIndicatesFailure)
            {
                await _logger.InfoAsync("AdminService", $"User enrolled successfully: {enrollmentData.UserId}");
                return new AdminOperationResult
                {
                    Success = true,
                    Message = $"User '{enrollmentData.UserId}' enrolled successfully",
                    RecordId = enrollmentData.UserId
                };
            }
            else
            {
                await _logger.WarningAsync("AdminService", $"Enrollment failed with status {(int)response.StatusCode} {response.StatusCode}");
                if (!string.IsNullOrWhiteSpace(rawResponseContent))
                {
                    await _logger.DebugAsync("AdminService", $"Error response body: {rawResponseContent}");
                }

                // The default message uses the reason phrase, or the status enum name when there
                // is none. A 409 gives "Enrollment failed: Conflict", and a 200 flagged red with
                // no error or message field gives "Enrollment failed: OK".
                string failureMessage = $"Enrollment failed: {response.ReasonPhrase ?? response.StatusCode.ToString()}";

                if (!string.IsNullOrWhiteSpace(rawResponseContent))
                {
                    // A top-level error property is preferred over message, and a non-string value
                    // such as an object is kept as its raw JSON text. A body that is not JSON is
                    // used trimmed and verbatim only when it is at most 300 characters.
                    string? specificMessage = null;
                    try
                    {
                        using var errorDoc = JsonDocument.Parse(rawResponseContent);
                        if (errorDoc.RootElement.TryGetProperty("error", out var errorProp))
                        {
                            specificMessage = errorProp.ValueKind == JsonValueKind.String
                                ? errorProp.GetString()
                                : errorProp.GetRawText();
                        }
                        else if (errorDoc.RootElement.TryGetProperty("message", out var messageProp))
                        {
                            specificMessage = messageProp.ValueKind == JsonValueKind.String
                                ? messageProp.GetString()
                                : messageProp.GetRawText();
                        }
                    }
                    catch (System.Text.Json.JsonException)
                    {
                        if (rawResponseContent.Length <= 300)
                            specificMessage = rawResponseContent.Trim();
                    }

                    if (!string.IsNullOrWhiteSpace(specificMessage))
                    {
                        // A reply containing "already registered" in any case is replaced by fixed
                        // guidance that the existing server record must be deleted before
                        // re-enrolling. Any other specific message is shown with the "Enrollment
                        // failed: " prefix.
                        if (specificMessage.Contains("already registered", StringComparison.OrdinalIgnoreCase))
                        {
                            failureMessage = "This person already has fingerprints registered on the server (possibly from a different device). The existing records must be deleted from the Bravevia admin portal before re-enrolling on this kiosk.";
                            await _logger.WarningAsync("AdminService",
                                "Enrollment blocked: server already has fingerprint data for this phone number. " +
                                "The organization admin must delete the existing record from the Bravevia portal, then re-enroll the user through this kiosk.");
                        }
                        else
                        {
                            failureMessage = $"Enrollment failed: {specificMessage}";
                        }
                    }
                }

                return new AdminOperationResult
                {
                    Success = false,
                    Message = failureMessage
                };
            }
        }
        catch (Exception ex)
        {
            // Catches anything the earlier handlers did not, including exceptions from building
            // the payload or parsing a response property of an unexpected kind.
            await _logger.ErrorAsync("AdminService", "Error during user enrollment", ex);
            return new AdminOperationResult
            {
                Success = false,
                Message = $"Enrollment error: {ex.Message}"
            };
        }
    }

    #endregion

    #region User Management

    /// <summary>
    /// Sends the user's fields with PUT to the user-management endpoint followed by /UserId, adding
    /// the organization PIN and the current UTC time. Success depends on the HTTP status alone; on
    /// failure the body is logged but only the reason phrase reaches the result.
    /// </summary>
    public async Task<AdminOperationResult> UpdateUserAsync(ManagedUser user)
    {
        try
        {
            await _logger.InfoAsync("AdminService", $"Updating user: {user.UserId} ({user.FullName})");

            // Role and Status are sent as their enum names. With _jsonOptions, null fields such as
            // an empty Email are omitted from the body rather than sent as null.
            var updatePayload = new
            {
                userId = user.UserId,
                fullName = user.FullName,
                department = user.Department,
                role = user.Role.ToString(),
                status = user.Status.ToString(),
                email = user.Email,
                collegeId = user.CollegeId,
                organizationPin = _serverConfig.OrganizationPin,
                updatedAt = DateTime.UtcNow
            };

            string url = _serverConfig.BuildFullUrl($"{_serverConfig.UserManagementEndpoint}/{user.UserId}");
            var response = await _httpClient.PutAsJsonAsync(url, updatePayload, _jsonOptions);

            if (response.IsSuccessStatusCode)
            {
                await _logger.InfoAsync("AdminService", $"User updated successfully: {user.UserId}");
                return new AdminOperationResult
                {
                    Success = true,
                    Message = $"User '{user.FullName}' updated successfully"
                };
            }
            else
            {
                var errorContent = await response.Content.ReadAsStringAsync();
                await _logger.WarningAsync("AdminService", $"Update failed: {response.StatusCode} - {errorContent}");
                return new AdminOperationResult
                {
                    Success = false,
                    Message = $"Update failed: {response.ReasonPhrase}"
                };
            }
        }
        catch (HttpRequestException ex)
        {
            // Only transport errors get this fixed message; a timeout raises TaskCanceledException
            // and reaches the general handler below with its own text.
            await _logger.ErrorAsync("AdminService", "Network error during user update", ex);
            return new AdminOperationResult
            {
                Success = false,
                Message = "Network error: Unable to reach the server."
            };
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("AdminService", "Error during user update", ex);
            return new AdminOperationResult
            {
                Success = false,
                Message = $"Update error: {ex.Message}"
            };
        }
    }

    /// <summary>
    /// Issues DELETE on the user-management endpoint followed by /userId, with the organization PIN
    /// in the query string. Success depends on the HTTP status alone, and the error body is only
    /// logged.
    /// </summary>
    public async Task<AdminOperationResult> DeleteUserAsync(string userId)
    {
        try
        {
            await _logger.InfoAsync("AdminService", $"Deleting user: {userId}");

            string url = _serverConfig.BuildFullUrl($"{_serverConfig.UserManagementEndpoint}/{userId}?organizationPin={_serverConfig.OrganizationPin}");
            var response = await _httpClient.DeleteAsync(url);

            if (response.IsSuccessStatusCode)
            {
                await _logger.InfoAsync("AdminService", $"User deleted successfully: {userId}");
                return new AdminOperationResult
                {
                    Success = true,
                    Message = "User deleted successfully"
                };
            }
            else
            {
                var errorContent = await response.Content.ReadAsStringAsync();
                await _logger.WarningAsync("AdminService", $"Delete failed: {response.StatusCode} - {errorContent}");
                return new AdminOperationResult
                {
                    Success = false,
                    Message = $"Delete failed: {response.ReasonPhrase}"
                };
            }
        }
        catch (HttpRequestException ex)
        {
            await _logger.ErrorAsync("AdminService", "Network error during user deletion", ex);
            return new AdminOperationResult
            {
                Success = false,
                Message = "Network error: Unable to reach the server."
            };
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("AdminService", "Error during user deletion", ex);
            return new AdminOperationResult
            {
                Success = false,
                Message = $"Delete error: {ex.Message}"
            };
        }
    }

    /// <summary>
    /// Builds a paged query in which organizationPin, page and pageSize are always present and the
    /// three filters are added only when set. For example, page 2 with department "R&amp;D" and
    /// search "ann lee" produces
    /// ?organizationPin=…&amp;page=2&amp;pageSize=10&amp;department=R%26D&amp;search=ann%20lee.
    /// </summary>
    public async Task<UserListResult> GetUsersAsync(
        UserStatus? statusFilter = null,
        string? departmentFilter = null,
        string? searchQuery = null,
        int page = 1,
        int pageSize = 10)
    {
        try
        {
            await _logger.DebugAsync("AdminService", "Fetching user list...");

            var queryParams = new List<string>
            {
                $"organizationPin={_serverConfig.OrganizationPin}",
                $"page={page}",
                $"pageSize={pageSize}"
            };

            if (statusFilter.HasValue)
            {
                // The status filter is written as its enum name through string interpolation.
                queryParams.Add($"status={statusFilter.Value}");
            }

            // The value "All Departments" counts as no filter, so the department parameter is left
            // out.
            if (!string.IsNullOrWhiteSpace(departmentFilter) && departmentFilter != "All Departments")
            {
                queryParams.Add($"department={Uri.EscapeDataString(departmentFilter)}");
            }

            if (!string.IsNullOrWhiteSpace(searchQuery))
            {
                queryParams.Add($"search={Uri.EscapeDataString(searchQuery)}");
            }

            string queryString = string.Join("&", queryParams);
            string url = _serverConfig.BuildFullUrl($"{_serverConfig.UserManagementEndpoint}?{queryString}");

            var response = await _httpClient.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                // Deserializes with camelCase matching. A JSON null body gives a default
                // UserListResult, and a body that omits success also reads as successful because
                // Success defaults to true.
                var result = await response.Content.ReadFromJsonAsync<UserListResult>(_jsonOptions);
                return result ?? new UserListResult();
            }
            else
            {
                await _logger.WarningAsync("AdminService", $"Failed to fetch users: {response.StatusCode}");
                return new UserListResult
                {
                    Success = false,
                    Message = "Failed to fetch users"
                };
            }
        }
        catch (Exception ex)
        {
            // Any exception ends here, including a timeout or malformed JSON, with Success false
            // and the exception text as Message.
            await _logger.ErrorAsync("AdminService", "Error fetching user list", ex);
            return new UserListResult
            {
                Success = false,
                Message = ex.Message
            };
        }
    }

    #endregion

    #region Connection Test

    /// <summary>
    /// Any 2xx status counts as reachable, so a live server answering 404 still fails the test.
    /// ResponseHeadersRead returns once headers arrive and the body is never read. The outcome and
    /// UTC time are written to the in-memory configuration on both the normal and the exception
    /// path.
    /// </summary>
    public async Task<bool> TestConnectionAsync()
    {
        try
        {
            await _logger.InfoAsync("AdminService", $"Testing connection to: {_serverConfig.BaseApiUrl}");

            // Request the base API URL (headers only) to check if server is reachable
            string testUrl = _serverConfig.BaseApiUrl;

            using var response = await _httpClient.GetAsync(testUrl, HttpCompletionOption.ResponseHeadersRead);

            bool success = response.IsSuccessStatusCode;

            // Update configuration state
            _serverConfig.LastConnectionTestSucceeded = success;
            _serverConfig.LastConnectionTestTime = DateTime.UtcNow;

            await _logger.InfoAsync("AdminService", $"Connection test result: {(success ? "SUCCESS" : "FAILED")}");

            return success;
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("AdminService", "Connection test failed", ex);

            // Update configuration state
            _serverConfig.LastConnectionTestSucceeded = false;
            _serverConfig.LastConnectionTestTime = DateTime.UtcNow;

            return false;
        }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Reload configuration and update HttpClient timeout
    /// </summary>
    public void RefreshConfiguration()
    {
        // Reloading replaces the whole configuration object, so the constructor's PIN override is
        // reapplied at once under the same non-blank rule.
        _serverConfig = ServerConfigurationModel.LoadFromFile();
        if (!string.IsNullOrWhiteSpace(_organizationPin))
        {
            _serverConfig.OrganizationPin = _organizationPin;
        }

        // Update HttpClient timeout
        int timeoutSeconds = _serverConfig.ConnectionTimeoutSeconds > 0
            ? Math.Min(_serverConfig.ConnectionTimeoutSeconds, 30)
            : 15;

        // HttpClient.Timeout cannot be changed once a client has sent a request, so a new client
        // is built instead. The old one is disposed only after the field points at its
        // replacement.
        var oldClient = _httpClient;
        _httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(timeoutSeconds)
        };

        // Re-apply default headers on the new HttpClient
        _httpClient.DefaultRequestHeaders.Add("User-Agent", $"AldeRo-BioGate/{new AppConfiguration().AppVersion}");

        oldClient?.Dispose();
    }

    /// <summary>
    /// Strip all non-digit characters from a phone number.
    /// The server expects digits only (e.g. "07700900123" not "+44 7700 900 123"
    /// or "07700-900-123"). Returns empty string if input has no digits.
    /// </summary>
    private string SanitizePhoneNumber(string phoneNumber)
    {
        // Example: "+44 (0) 7700" gives "4407700". char.IsDigit also accepts decimal digits from
        // other scripts, and those are kept as they are.
        if (string.IsNullOrWhiteSpace(phoneNumber))
            return string.Empty;

        var digits = new System.Text.StringBuilder();
        foreach (var c in phoneNumber)
        {
            if (char.IsDigit(c))
            {
                digits.Append(c);
            }
        }
        return digits.ToString();
    }

    /// <summary>
    /// Dispose HttpClient
    /// </summary>
    public void Dispose()
    {
        // Releases only the current client; clients replaced earlier were already disposed by
        // RefreshConfiguration.
        _httpClient?.Dispose();
    }

    #endregion
}

#region Data Models

/// <summary>
/// Outcome of one admin call. Message holds the user-facing text built by AdminService, and
/// RecordId is set only after a successful enrollment.
/// </summary>
public class AdminOperationResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
    public string? RecordId { get; set; }
}

/// <summary>
/// Filled by deserializing the user-list response or built directly on failure. CurrentPage and
/// TotalPages default to 1 and Users to an empty list, so callers can read them without null
/// checks.
/// </summary>
public class UserListResult
{
    public bool Success { get; set; } = true;
    public string? Message { get; set; }
    public List<ManagedUser> Users { get; set; } = new();
    public int TotalCount { get; set; }
    public int CurrentPage { get; set; } = 1;
    public int TotalPages { get; set; } = 1;
}

#endregion
