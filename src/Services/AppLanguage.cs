namespace NorviVik.Services
{
    /// <summary>
    /// Supported application languages for the multilingual feature.
    /// </summary>
    public enum AppLanguage
    {
        /// <summary>
        /// English language.
        /// </summary>
        English,

        /// <summary>
        /// Yiddish language.
        /// </summary>
        Yiddish
    }
}
