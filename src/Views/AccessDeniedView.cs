using System.Windows.Controls;

namespace NorviVik.Views
{
    /// <summary>
    /// Access denied view handed to ResponseHandler; results are shown as the StartupView overlay.
    /// </summary>
    public class AccessDeniedView : UserControl
    {
    }
}
