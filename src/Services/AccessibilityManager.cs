/*
 * Supplies one shared instance holding fixed accessibility settings: on/off flags, hex colour
 * strings, a font multiplier, border and focus thicknesses, and animation timing. Every setting is
 * an expression-bodied getter that returns a constant and reads no stored state. The instance is
 * created lazily on the first read of Instance, under a lock, and nothing changes after that.
 */
using System;
using System.Windows;

namespace NorviVik.Services
{
    /// <summary>
    /// Manages BioGate's fixed accessibility settings.
    /// No operator-facing accessibility choices or system accessibility detection.
    /// </summary>
    public class AccessibilityManager
    {
        private static AccessibilityManager _instance;
        private static readonly object _lock = new object();

        public static AccessibilityManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The second null check inside the lock stops a thread that was waiting on the
                    // lock from creating another instance after the first thread already assigned
                    // one.
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new AccessibilityManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain an object.
        /// </summary>
        private AccessibilityManager() { }

        public bool HighContrastMode => true;
        public bool ReduceMotion => true;
        public bool LargeTextMode => false;
        public bool ScreenReaderOptimized => true;

        public string PrimaryBlue => "#0035A0";
        public string SuccessGreen => "#006600";
        public string ErrorRed => "#CC0000";
        public string PrimaryText => "#000000";
        public string SecondaryText => "#333333";
        public string Background => "#FFFFFF";

        public double FontSizeMultiplier => 1.0;
        public Thickness HighContrastBorderThickness => new Thickness(2);
        public TimeSpan AnimationDuration => TimeSpan.Zero;
        public bool UseAnimations => false;

        public Thickness FocusIndicatorThickness => new Thickness(3);
        public string FocusIndicatorColor => "#0035A0";
    }
}
