/*
 * Holds the server connection settings, persists them as indented JSON in a per-user local
 * application data folder, and builds request URLs from them. LoadFromFile is the entry point. A
 * missing file is created with defaults, a file from older settings is migrated and written back,
 * and any read or parse failure yields fresh defaults instead of an exception. BuildFullUrl joins
 * an endpoint to the base address after filling in the organization pin.
 */
using System.IO;
using System.Text.Json;

namespace NorviVik.Models;

/// <summary>
/// Configuration model for API server connections.
/// Endpoints are relative paths that get combined with the base URL.
/// </summary>
public class ServerConfigurationModel
{
    public string BaseApiUrl { get; set; } = "https://timeclock.example/";
    public string FalloverServerUrl { get; set; } = string.Empty;
    public string OrganizationPin { get; set; } = "YOUR_ORGANIZATION_PIN";

    public string ClockInEndpoint { get; set; } = "api/clock";
    public string ClockOutEndpoint { get; set; } = "api/clock";
    public string ScheduleEndpoint { get; set; } = "/api/{org_pin}/schedules";
    public string UserManagementEndpoint { get; set; } = "/api/users";
    public string EnrollmentEndpoint { get; set; } = "api/clock/register";

    public string ApiSecretKey { get; set; } = string.Empty;
    public string OAuthClientId { get; set; } = string.Empty;
    public int ConnectionTimeoutSeconds { get; set; } = 15;
    public int MaxRetryAttempts { get; set; } = 3;

    /// <summary>
    /// Runtime-only status; JsonIgnore keeps it out of the saved file, so it is false after each
    /// load.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool LastConnectionTestSucceeded { get; set; }

    [System.Text.Json.Serialization.JsonIgnore]
    public DateTime? LastConnectionTestTime { get; set; }

    private static string GetConfigFilePath()
    {
        var configDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AldeRo", "JaldeRia");
        // Creating the folder here means both save and load can rely on it existing.
        if (!Directory.Exists(configDir))
            Directory.CreateDirectory(configDir);
        return Path.Combine(configDir, "server-config.json");
    }

    public bool SaveToFile()
    {
        try
        {
            var path = GetConfigFilePath();
            var json = JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(path, json);
            return true;
        }
        catch { return false; }
    }

    public static ServerConfigurationModel LoadFromFile()
    {
        try
        {
            var path = GetConfigFilePath();
            if (!File.Exists(path))
            {
                var defaults = new ServerConfigurationModel();
                // Writes the defaults so the file exists for later edits. A failed write is
                // ignored, and the defaults are still returned.
                defaults.SaveToFile();
                return defaults;
            }

            var json = File.ReadAllText(path);
            var config = JsonSerializer.Deserialize<ServerConfigurationModel>(json);
            // A file holding the literal null deserializes to null; defaults are returned in that
            // case but not saved.
            if (config == null) return new ServerConfigurationModel();

            // The file is saved back only when something changed, so an already current file is
            // not rewritten.
            if (MigrateOldEndpoints(config))
                config.SaveToFile();

            return config;
        }
        catch { return new ServerConfigurationModel(); }
    }

    private static bool MigrateOldEndpoints(ServerConfigurationModel config)
    {
        bool migrated = false;
        if (config.ClockInEndpoint == "api/clocking/clock-in-user")
        {
            config.ClockInEndpoint = "api/clock";
            migrated = true;
        }
        if (config.ClockOutEndpoint == "api/clocking/clock-out-user")
        {
            config.ClockOutEndpoint = "api/clock";
            migrated = true;
        }
        // A zero or negative timeout is replaced with the 15-second default.
        if (config.ConnectionTimeoutSeconds <= 0)
        {
            config.ConnectionTimeoutSeconds = 15;
            migrated = true;
        }
        return migrated;
    }

    public void ResetToDefaults()
    {
        // These are the same values as the property initializers, and the two lists must be kept
        // in step. The JsonIgnore status fields are left untouched.
        BaseApiUrl = "https://timeclock.example/";
        FalloverServerUrl = string.Empty;
        OrganizationPin = "YOUR_ORGANIZATION_PIN";
        ClockInEndpoint = "api/clock";
        ClockOutEndpoint = "api/clock";
        ScheduleEndpoint = "/api/{org_pin}/schedules";
        UserManagementEndpoint = "/api/users";
        EnrollmentEndpoint = "api/clock/register";
        ApiSecretKey = string.Empty;
        OAuthClientId = string.Empty;
        ConnectionTimeoutSeconds = 15;
        MaxRetryAttempts = 3;
    }

    public string BuildFullUrl(string endpoint)
    {
        // Example: base "srv/", endpoint "/api/{org_pin}/schedules" and pin "42" give
        // "srv/api/42/schedules", while "api/clock" gives "srv/api/clock". Trailing slashes on the
        // base are trimmed, and a missing leading slash on the endpoint is added.
        var resolved = endpoint.Replace("{org_pin}", OrganizationPin);
        var baseUrl = BaseApiUrl.TrimEnd('/');
        var resolvedEndpoint = resolved.StartsWith("/") ? resolved : "/" + resolved;
        return baseUrl + resolvedEndpoint;
    }
}
