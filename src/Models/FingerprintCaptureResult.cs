namespace NorviVik.Models
{
    /// <summary>
    /// Result of fingerprint capture operation
    /// </summary>
    public class FingerprintCaptureResult
    {
        /// <summary>
        /// Whether the capture was successful
        /// </summary>
        public bool IsSuccessful { get; set; }
        
        /// <summary>
        /// Whether the capture was cancelled by user
        /// </summary>
        public bool IsCancelled { get; set; }
        
        /// <summary>
        /// Whether the operation timed out
        /// </summary>
        public bool IsTimeout { get; set; }
        
        /// <summary>
        /// Captured fingerprint template data (if successful)
        /// </summary>
        public byte[]? TemplateData { get; set; }
        
        /// <summary>
        /// Quality score of the captured fingerprint (0-100, higher is better)
        /// </summary>
        public int QualityScore { get; set; }
        
        /// <summary>
        /// Error message (if not successful)
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Whether the failure was caused by a hardware disconnection.
        /// </summary>
        public bool IsHardwareDisconnection { get; set; }
    }
}
