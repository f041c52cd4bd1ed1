namespace NorviVik.Models
{
    /// <summary>
    /// Represents the application configuration
    /// </summary>
    public class AppConfiguration
    {
        /// <summary>
        /// URL of the remote authentication server
        /// </summary>
        public string AuthenticationServerUrl { get; set; } = "https://attendance.example/api/clock";
        
        /// <summary>
        /// College ID for authentication requests
        /// </summary>
        public string CollegeId { get; set; } = "COLLEGE_ID_PENDING";
        
        /// <summary>
        /// Kiosk terminal ID (should be set during deployment to identify this specific machine)
        /// </summary>
        public string KioskTerminalId { get; set; } = "TERMINAL_001";
        
        /// <summary>
        /// Timeout for clocking API calls in milliseconds
        /// </summary>
        public int ClockingApiTimeoutMs { get; set; } = 30000;
        
        /// <summary>
        /// Whether to automatically clock in when authentication succeeds
        /// </summary>
        public bool AutoClockInOnAuth { get; set; } = true;
        
        /// <summary>
        /// Duration to display fingerprint captured message (in milliseconds)
        /// </summary>
        public int FingerprintCapturedDisplayMs { get; set; } = 1000;
        
        /// <summary>
        /// Timeout for fingerprint capture (in milliseconds)
        /// </summary>
        public int FingerprintCaptureTimeoutMs { get; set; } = 10000;
        
        /// <summary>
        /// Timeout for fingerprint authentication (in milliseconds)
        /// </summary>
        public int AuthenticationTimeoutMs { get; set; } = 30000;
        
        /// <summary>
        /// Duration to display access granted message (in milliseconds)
        /// </summary>
        public int AccessGrantedDisplayMs { get; set; } = 2000;
        
        /// <summary>
        /// Duration to display access denied message (in milliseconds)
        /// </summary>
        public int AccessDeniedDisplayMs { get; set; } = 2000;
        
        /// <summary>
        /// Timeout for a question response (in milliseconds)
        /// </summary>
        public int QuestionResponseTimeoutMs { get; set; } = 60000;
        
        /// <summary>
        /// Minimum fingerprint quality score (0-100)
        /// </summary>
        public int MinimumFingerprintQuality { get; set; } = 50;
        
        /// <summary>
        /// Whether to play audio tones (success/error)
        /// </summary>
        public bool EnableAudioTones { get; set; } = true;
        
        /// <summary>
        /// Whether to provide haptic feedback (if supported)
        /// </summary>
        public bool EnableHapticFeedback { get; set; } = true;
        
        /// <summary>
        /// Security level for fingerprint matching
        /// </summary>
        public int FingerprintSecurityLevel { get; set; } = 4;
        
        /// <summary>
        /// Application version
        /// </summary>
        public string AppVersion { get; set; } = "1.18.0";
        
        /// <summary>
        /// Application name
        /// </summary>
        public string AppName { get; set; } = "AldeRo BioGate";

        /// <summary>
        /// Base URL for the Bravevia API (e.g. enrollment endpoint).
        /// </summary>
        public string BraveviaApiBaseUrl { get; set; } = "https://attendance.example/";

        /// <summary>
        /// 9-digit PIN of the organization.
        /// </summary>
        public string OrganizationPin { get; set; } = "YOUR_ORGANIZATION_PIN";
    }
}
