using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorviVik.Services
{
    /// <summary>
    /// Service for providing visual feedback to users  
    /// Simple green (success) and red (error) border flashes
    /// </summary>
    public class VisualFeedbackService
    {
        // Success: Green border (#006600 - medium-dark green)
        private static readonly Color SuccessColor = 
            (Color)ColorConverter.ConvertFromString("#006600");
        
        // Error: Red border (#CC0000 - strong red)
        private static readonly Color ErrorColor = 
            (Color)ColorConverter.ConvertFromString("#CC0000");
        
        // Processing: Blue border (#0035A0)
        private static readonly Color ProcessingColor = 
            (Color)ColorConverter.ConvertFromString("#0035A0");

        public VisualFeedbackService()
        {
        }

        /// <summary>
        /// Shows success border flash (GREEN, 500ms)
        /// Used for successful authentication and fingerprint capture
        /// </summary>
        public async Task ShowSuccessFlashAsync(FrameworkElement element)
        {
            // A null element completes without touching any border. The same holds when no Border
            // is found.
            if (element == null) return;

            await ShowStaticBorderAsync(element, SuccessColor, 500);
        }

        /// <summary>
        /// Shows success border flash with custom color (500ms)
        /// </summary>
        public async Task ShowSuccessFlashAsync(FrameworkElement element, Color color)
        {
            if (element == null) return;

            await ShowStaticBorderAsync(element, color, 500);
        }

        /// <summary>
        /// Shows error border flash (RED, 1500ms - LONGER to stand out)
        /// Used for authentication failures and errors
        /// </summary>
        public async Task ShowErrorFlashAsync(FrameworkElement element)
        {
            if (element == null) return;

            await ShowStaticBorderAsync(element, ErrorColor, 1500);
        }
        
        /// <summary>
        /// Shows error border flash with custom color (1500ms)
        /// </summary>
        public async Task ShowErrorFlashAsync(FrameworkElement element, Color color)
        {
            if (element == null) return;

            await ShowStaticBorderAsync(element, color, 1500);
        }

        /// <summary>
        /// Shows processing feedback with progress percentage (BLUE)
        /// </summary>
        public async Task ShowProcessingFeedbackAsync(FrameworkElement element, IProgress<int>? progress = null, int durationMs = 1000)
        {
            if (element == null) return;

            // Uses the element itself if it is a Border, otherwise the nearest Border among its
            // logical ancestors.
            Border? border = element as Border ?? FindParentBorder(element);
            if (border == null) return;

            // Saved before anything changes, so the finally block restores them even if a progress
            // callback throws.
            var originalBrush = border.BorderBrush;
            var originalThickness = border.BorderThickness;

            try
            {
                border.BorderBrush = new SolidColorBrush(ProcessingColor);
                border.BorderThickness = new Thickness(3);

                // Report progress
                int steps = 10;
                // Integer division: a durationMs below 10 gives no delay at all.
                int stepDelay = durationMs / steps;
                // Runs for i = 0, 10, ..., 100, giving eleven reports and eleven delays. The
                // default 1000 ms therefore lasts about 1100 ms, and 100 is reported before the
                // last wait.
                for (int i = 0; i <= 100; i += (100 / steps))
                {
                    progress?.Report(i);
                    await Task.Delay(stepDelay);
                }
            }
            finally
            {
                border.BorderBrush = originalBrush;
                border.BorderThickness = originalThickness;
            }
        }

        /// <summary>
        /// Shows brief processing feedback (BLUE, 300ms)
        /// </summary>
        public async Task ShowBriefProcessingAsync(FrameworkElement element)
        {
            if (element == null) return;

            await ShowStaticBorderAsync(element, ProcessingColor, 300);
        }

        /// <summary>
        /// Shows ready indicator for quick actions (GREEN, 300ms)
        /// </summary>
        public async Task ShowReadyIndicatorAsync(FrameworkElement element)
        {
            if (element == null) return;

            await ShowStaticBorderAsync(element, SuccessColor, 300);
        }

        /// <summary>
        /// Shows static border flash (main method for all feedback)
        /// Changes border color on parent Border element temporarily
        /// Does NOT animate - simple on/off flash
        /// </summary>
        private async Task ShowStaticBorderAsync(FrameworkElement element, Color color, int durationMs)
        {
            Border? border = element as Border ?? FindParentBorder(element);
            if (border == null) return;

            var originalBrush = border.BorderBrush;
            var originalThickness = border.BorderThickness;

            // Border properties must be set on the UI thread. When called from it, the await
            // resumes there, so the restore also runs on that thread.
            try
            {
                // Set color immediately (no fade)
                border.BorderBrush = new SolidColorBrush(color);
                // Flash thickness is 5, against 3 for the progress feedback. Durations are 500 ms
                // for success, 1500 ms for error, and 300 ms for brief and ready.
                border.BorderThickness = new Thickness(5); // Thicker border for visibility

                // Hold for the specified duration
                await Task.Delay(durationMs);
            }
            finally
            {
                // Restore original appearance
                border.BorderBrush = originalBrush;
                border.BorderThickness = originalThickness;
            }
        }

        /// <summary>
        /// Finds parent Border element
        /// </summary>
        private Border? FindParentBorder(FrameworkElement element)
        {
            // Walks logical parents only. The walk stops when a parent is not a FrameworkElement,
            // so a Border reached only through the visual tree or a template is not found.
            DependencyObject parent = element.Parent;
            while (parent != null)
            {
                if (parent is Border border)
                {
                    return border;
                }
                parent = (parent as FrameworkElement)?.Parent;
            }
            return null;
        }
    }
}
