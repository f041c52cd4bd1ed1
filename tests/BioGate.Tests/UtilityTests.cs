/*
 * Checks pure helpers: the snake-case policy against ClockRequest's JSON names, time conversions
 * including spans over midnight, Yiddish detection with translation pass-through, and https-only
 * installer URL normalisation.
 */
using System.Reflection;
using System.Text.Json.Serialization;
using NorviVik.Models;
using NorviVik.Services;
using NorviVik.Utilities;

namespace BioGate.Tests;

public class UtilityTests
{
    [Fact]
    public void Snake_case_policy_gives_the_names_the_clock_request_is_sent_with()
    {
        // A ClockRequest property without JsonPropertyName makes this loop throw and fail the
        // test.
        foreach (var property in typeof(ClockRequest).GetProperties())
            Assert.Equal(SnakeCaseLowerNamingPolicy.Instance.ConvertName(property.Name), property.GetCustomAttribute<JsonPropertyNameAttribute>()!.Name);
        Assert.Equal("", SnakeCaseLowerNamingPolicy.Instance.ConvertName(" "));
    }

    [Fact]
    public void Time_utilities_convert_and_handle_overnight_spans()
    {
        Assert.Equal(9 * 3600 + 30 * 60, TimeUtilities.TimeStringToSeconds("09:30"));
        // 22:00 to 06:00 crosses midnight: 2 h plus 6 h gives 28800 s.
        Assert.Equal(8 * 3600, TimeUtilities.CalculateDuration(22 * 3600, 6 * 3600));
        // 01:00 lies inside the overnight span; noon lies outside it.
        Assert.True(TimeUtilities.IsWithinSchedule(3600, 22 * 3600, 6 * 3600));
        Assert.False(TimeUtilities.IsWithinSchedule(12 * 3600, 22 * 3600, 6 * 3600));
        // 9000 s is 7200 s (2 h) plus 1800 s (30 m).
        Assert.Equal("2h 30m", TimeUtilities.FormatDuration(9000));
        // 90000 s is 25 h, yet the result is 23:59.
        Assert.Equal((23, 59), TimeUtilities.SecondsToHoursMinutes(90000));
        // 63900 s is 61200 s (17 h) plus 2700 s (45 m).
        Assert.Equal("17:45", TimeUtilities.SecondsToTimeString(63900, use24Hour: true));
    }

    [Fact]
    public async Task Translation_leaves_text_without_yiddish_untouched()
    {
        using var translation = new TranslationService();

        Assert.Equal("Clocked in at 9:00", await translation.TranslateToEnglishAsync("Clocked in at 9:00"));
        Assert.True(TranslationService.ContainsYiddish("שלום"));
        Assert.False(TranslationService.ContainsYiddish("hello"));
    }

    [Theory]
    [InlineData("updates.example/setup.exe", true, "https://updates.example/setup.exe")]
    [InlineData("http://updates.example/setup.exe", false, null)]
    [InlineData("ftp://updates.example/setup.exe", false, null)]
    [InlineData("  ", false, null)]
    public void Installer_urls_are_normalised_to_https_only(string input, bool valid, string? expected)
    {
        Assert.Equal(valid, AppUpdateService.TryNormalizeInstallerUrl(input, out var uri));
        Assert.Equal(expected, uri?.ToString());
    }
}
