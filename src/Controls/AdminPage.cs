namespace NorviVik.Controls
{
    /// <summary>
    /// Pages available in the administration area.
    /// </summary>
    public enum AdminPage
    {
        Dashboard,
        ApiConfiguration
    }
}
