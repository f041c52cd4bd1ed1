using System;

namespace NorviVik.Models
{
    /// <summary>
    /// Response model for authentication requests
    /// </summary>
    public class AuthenticationResponse
    {
        /// <summary>
        /// Whether authentication was successful
        /// </summary>
        public bool IsAuthenticated { get; set; }
        
        /// <summary>
        /// Authenticated user's ID (if successful)
        /// </summary>
        public string? UserId { get; set; }
        
        /// <summary>
        /// Authenticated user's name (if successful)
        /// </summary>
        public string? UserName { get; set; }
        
        /// <summary>
        /// Error message (if not successful)
        /// </summary>
        public string Message { get; set; } = string.Empty;
        
        /// <summary>
        /// Error code for programmatic handling
        /// </summary>
        public int? ErrorCode { get; set; }
        
        /// <summary>
        /// Timestamp of the response
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Whether the user has an administrator role
        /// </summary>
        public bool IsAdministrator
        {
            get
            {
                // A null or empty Role is never an administrator. Matching is ordinal and ignores
                // case, so "admin" or "SUPERADMIN" qualify, while padded values such as " Admin"
                // do not. The result depends on Role alone; IsAuthenticated is not consulted.
                return !string.IsNullOrEmpty(Role) && (
                    Role.Equals("Administrator", StringComparison.OrdinalIgnoreCase) ||
                    Role.Equals("Admin", StringComparison.OrdinalIgnoreCase) ||
                    Role.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase));
            }
        }
        
        /// <summary>
        /// Role of the authenticated user
        /// </summary>
        public string? Role { get; set; }
    }
}
