namespace NorviVik.Models
{
    /// <summary>
    /// User Enrollment Data Model
    /// Contains biometric template and user information for enrollment
    /// </summary>
    public class UserEnrollmentData
    {
        // User Identification
        /// <summary>
        /// User ID number
        /// </summary>
        public string UserId { get; set; } = string.Empty;

        /// <summary>
        /// Full name of the user
        /// </summary>
        public string FullName { get; set; } = string.Empty;

        /// <summary>
        /// User role for permissions
        /// </summary>
        public UserRole Role { get; set; }

        /// <summary>
        /// Department (optional, may be null)
        /// </summary>
        public string? Department { get; set; }

        /// <summary>
        /// Email address (optional, may be null)
        /// </summary>
        public string? Email { get; set; }

        /// <summary>
        /// Phone number
        /// </summary>
        public string PhoneNumber { get; set; } = string.Empty;

        /// <summary>
        /// Organization ID for association
        /// </summary>
        public string OrganizationId { get; set; } = string.Empty;

        // Biometric Data - Three templates captured during enrollment
        /// <summary>
        /// Fingerprint template (first scan)
        /// </summary>
        public byte[]? FingerprintTemplate { get; set; }

        /// <summary>
        /// Quality score of first scan (0-100, higher is better)
        /// </summary>
        public int FirstTemplateQuality { get; set; }

        /// <summary>
        /// Fingerprint template (second scan)
        /// </summary>
        public byte[]? VerificationTemplate { get; set; }

        /// <summary>
        /// Quality score of second scan (0-100, higher is better)
        /// </summary>
        public int SecondTemplateQuality { get; set; }

        /// <summary>
        /// Fingerprint template (third scan)
        /// </summary>
        public byte[]? ThirdTemplate { get; set; }

        /// <summary>
        /// Quality score of third scan (0-100, higher is better)
        /// </summary>
        public int ThirdTemplateQuality { get; set; }

        /// <summary>
        /// Number of templates successfully created (1, 2, or 3)
        /// </summary>
        public int TemplatesCreated { get; set; }
    }
}
