namespace NorviVik.Models;

/// <summary>
/// Activity log types for categorizing events
/// </summary>
public enum ActivityLogType
{
    /// <summary>
    /// First member is zero, so an unset ActivityLogType reads as Info.
    /// </summary>
    Info,       // General information
    Success,    // Successful operations
    Auth,       // Authentication events
    Warning,    // Warnings
    Error       // Errors
}
