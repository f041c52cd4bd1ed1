namespace NorviVik.Models;

/// <summary>
/// User role enumeration
/// </summary>
public enum UserRole
{
    /// <summary>
    /// Being zero, this is the default for an unset Role.
    /// </summary>
    StandardStaff,
    Supervisor,
    Administrator
}

/// <summary>
/// User status enumeration
/// </summary>
public enum UserStatus
{
    Active,
    Inactive
}

/// <summary>
/// User record managed through the server's user management endpoint
/// </summary>
public class ManagedUser
{
    public string UserId { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public string? Department { get; set; }

    /// <summary>
    /// Written and read as the member name, so renaming a member changes the JSON text.
    /// </summary>
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public UserRole Role { get; set; }

    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public UserStatus Status { get; set; }

    public string? Email { get; set; }
    public string? CollegeId { get; set; }
}
