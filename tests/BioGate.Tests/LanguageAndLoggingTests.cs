/*
 * Checks the static LanguageService and the LoggerService singleton, both process-wide state, so
 * each language test restores English in finally for the tests that follow.
 */
using NorviVik.Services;

namespace BioGate.Tests;

public class LanguageServiceTests
{
    [Fact]
    public void Yiddish_is_looked_up_and_a_missing_key_shows_itself()
    {
        try
        {
            LanguageService.SetLanguage(AppLanguage.Yiddish);

            Assert.Equal("פויזירט", LanguageService.Get("Paused"));
            // An unknown key is expected to come back unchanged, so a missing translation shows
            // its key instead of failing.
            Assert.Equal("NoSuchKey", LanguageService.Get("NoSuchKey"));
        }
        finally
        {
            LanguageService.SetLanguage(AppLanguage.English);
        }
    }

    [Fact]
    public void The_saved_preference_is_loaded_and_announced()
    {
        int changes = 0;
        EventHandler count = (_, _) => changes++;
        LanguageService.LanguageChanged += count;
        try
        {
            LanguageService.SetLanguage(AppLanguage.Yiddish);
            LanguageService.SavePreference();
            LanguageService.SetLanguage(AppLanguage.English);

            LanguageService.LoadPreference();

            Assert.Equal(AppLanguage.Yiddish, LanguageService.CurrentLanguage);
            // Three changes come from the two SetLanguage calls and from LoadPreference switching
            // back to the saved Yiddish. SavePreference is expected to raise none.
            Assert.Equal(3, changes);
        }
        finally
        {
            LanguageService.LanguageChanged -= count;
            LanguageService.SetLanguage(AppLanguage.English);
            // Saving English again keeps the Yiddish preference from carrying over into later
            // runs.
            LanguageService.SavePreference();
        }
    }
}

public class LoggerServiceTests
{
    [Fact]
    public async Task The_daily_log_file_is_created_and_written()
    {
        Assert.True(await LoggerService.Instance.InitializeAsync());
        await LoggerService.Instance.InfoAsync("Tests", "clock-in recorded");

        string logs = Path.Combine(TestEnvironment.DataHome, "AldeRo", "BioGate", "Logs");
        string file = Assert.Single(Directory.GetFiles(logs, $"BioGate-{DateTime.Now:yyyyMMdd}-*.log"));
        // The level is padded to seven characters inside its brackets, "INFO" plus three spaces,
        // and is followed by the source in brackets.
        Assert.Contains("[INFO   ] [Tests] clock-in recorded", File.ReadAllText(file));
    }
}
