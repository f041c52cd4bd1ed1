using System.Runtime.CompilerServices;

namespace NorviVik.Models;

/// <summary>
/// User role enumeration
/// </summary>
public enum UserRole
{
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
