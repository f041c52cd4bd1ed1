/*
 * Checks the models on their own, with no server involved: URL building, saving and migrating
 * server settings, activation state, ApiResponse parsing, schedule time windows and admin session
 * expiry. The persistence tests write real files under TestEnvironment.DataHome and read back what
 * they saved. The server settings live at AldeRo/JaldeRia/server-config.json, the path ConfigPath
 * names.
 */
using System.Text.Json;
using NorviVik.Models;

namespace BioGate.Tests;

public class ServerConfigurationModelTests
{
    private static string ConfigPath => Path.Combine(TestEnvironment.DataHome, "AldeRo", "JaldeRia", "server-config.json");

    [Fact]
    public void BuildFullUrl_puts_in_the_org_pin_and_joins_with_one_slash()
    {
        // With a base ending in a slash, the expected URLs hold exactly one slash at the join, and
        // the pin 42 is put into the schedule endpoint.
        var config = new ServerConfigurationModel { BaseApiUrl = "http://host:5080/", OrganizationPin = "42" };

        Assert.Equal("http://host:5080/api/42/schedules", config.BuildFullUrl(config.ScheduleEndpoint));
        Assert.Equal("http://host:5080/api/clock", config.BuildFullUrl(config.ClockInEndpoint));
    }

    [Fact]
    public void Saved_settings_load_back_and_old_endpoints_are_migrated_on_disk()
    {
        Assert.True(new ServerConfigurationModel { BaseApiUrl = "http://saved/", OrganizationPin = "99" }.SaveToFile());
        var loaded = ServerConfigurationModel.LoadFromFile();
        Assert.Equal(("http://saved/", "99"), (loaded.BaseApiUrl, loaded.OrganizationPin));

        // An old file with separate clocking endpoints and a zero timeout is expected to load with
        // both endpoints set to api/clock and the timeout raised to 15 seconds, and to be written
        // back migrated.
        File.WriteAllText(ConfigPath, """{"BaseApiUrl":"http://old/","ClockInEndpoint":"api/clocking/clock-in-user","ClockOutEndpoint":"api/clocking/clock-out-user","ConnectionTimeoutSeconds":0}""");
        var migrated = ServerConfigurationModel.LoadFromFile();

        Assert.Equal(("api/clock", "api/clock", 15), (migrated.ClockInEndpoint, migrated.ClockOutEndpoint, migrated.ConnectionTimeoutSeconds));
        // The space after the colon matches indented JSON, so the check expects the file to be
        // written in that form.
        Assert.Contains("\"ClockInEndpoint\": \"api/clock\"", File.ReadAllText(ConfigPath));
    }
}

public class ActivationConfigurationModelTests
{
    [Fact]
    public void Activation_is_saved_refused_for_a_blank_id_and_undone_by_deactivate()
    {
        var model = ActivationConfigurationModel.LoadFromFile();
        // A whitespace-only id is refused and leaves the saved state unactivated.
        Assert.False(model.Activate("   "));
        Assert.False(ActivationConfigurationModel.LoadFromFile().CheckIsActivated());

        // The id is trimmed before it is stored, so "  ORG-7 " loads back as "ORG-7".
        Assert.True(model.Activate("  ORG-7 "));
        var loaded = ActivationConfigurationModel.LoadFromFile();
        Assert.True(loaded.CheckIsActivated());
        Assert.Equal("ORG-7", loaded.OrganizationalId);

        Assert.True(loaded.Deactivate());
        Assert.False(ActivationConfigurationModel.LoadFromFile().CheckIsActivated());
    }
}

public class ApiResponseTests
{
    private static ApiResponse Parse(string json) => JsonSerializer.Deserialize<ApiResponse>(json)!;

    /// <summary>
    /// status is read before background, and success false overrides even a green status. A body
    /// with none of these counts as error.
    /// </summary>
    [Theory]
    [InlineData("""{"status":"green"}""", "success")]
    [InlineData("""{"background":"orange"}""", "warning")]
    [InlineData("""{"status":"green","success":false}""", "error")]
    [InlineData("""{}""", "error")]
    public void EffectiveStatus_follows_status_then_background_and_success_false_wins(string json, string expected)
    {
        Assert.Equal(expected, Parse(json).EffectiveStatus);
    }

    [Fact]
    public void A_question_object_is_read_with_its_answer_url()
    {
        var question = Parse("""{"question":{"question_text":"New shift?","button_text_1":"Yes","button_text_2":"No","answer_url":"http://s/a/1"}}""").Question!;

        Assert.Equal(("New shift?", "Yes", "No", "http://s/a/1"), (question.QuestionText, question.ButtonText1, question.ButtonText2, question.AnswerUrl));
    }

    [Fact]
    public void A_question_string_takes_the_confirm_and_deny_buttons_and_needs_one()
    {
        // A string question takes its button texts from confirmButtonText and denyButtonText and
        // gets an empty AnswerUrl, unlike the object form.
        var question = Parse("""{"question":"Clock out?","showConfirmButton":true,"confirmButtonText":"Yes","showDenyButton":true,"denyButtonText":"No"}""").Question!;
        Assert.Equal(("Clock out?", "Yes", "No", ""), (question.QuestionText, question.ButtonText1, question.ButtonText2, question.AnswerUrl));

        // With no buttons, a string question is not counted as interactive.
        Assert.False(Parse("""{"question":"Clock out?"}""").HasInteractiveQuestion);
    }
}

public class ScheduleEntryTests
{
    [Fact]
    public void A_day_schedule_holds_its_own_hours_only()
    {
        var entry = new ScheduleEntry { StartTimeSeconds = 9 * 3600, EndTimeSeconds = 17 * 3600 };

        Assert.True(entry.IsTimeWithinSchedule(12 * 3600));
        Assert.False(entry.IsTimeWithinSchedule(8 * 3600));
        // With 15 minutes of early check-in the window opens at 08:45, so 08:50 is inside and
        // 08:30 is still outside.
        Assert.True(entry.IsTimeWithinScheduleWindow(8 * 3600 + 50 * 60, earlyCheckInMinutes: 15, lateCheckOutMinutes: 0));
        Assert.False(entry.IsTimeWithinScheduleWindow(8 * 3600 + 30 * 60, earlyCheckInMinutes: 15, lateCheckOutMinutes: 0));
    }

    [Fact]
    public void An_overnight_schedule_wraps_past_midnight()
    {
        // An end before the start marks an overnight shift, 22:00 to 06:00, so 23:00 and 02:00
        // fall inside and noon outside.
        var entry = new ScheduleEntry { StartTimeSeconds = 22 * 3600, EndTimeSeconds = 6 * 3600 };

        Assert.True(entry.IsTimeWithinSchedule(23 * 3600));
        Assert.True(entry.IsTimeWithinSchedule(2 * 3600));
        Assert.False(entry.IsTimeWithinSchedule(12 * 3600));
        // The early window wraps back past midnight: 600 s minus 900 s is -300 s, which is 86100 s
        // on the day before. So 86200 s (23:56:40) is inside.
        Assert.True(new ScheduleEntry { StartTimeSeconds = 600, EndTimeSeconds = 3600 }.IsTimeWithinScheduleWindow(86200, 15, 0));
    }
}

public class AdminSessionTests
{
    [Fact]
    public void A_session_is_valid_only_until_its_timeout_after_the_last_refresh()
    {
        var session = new AdminSession { SessionTimeoutMinutes = 5 };
        // A session that has never been refreshed is expected to be invalid.
        Assert.False(session.IsValid);

        session.RefreshSession();
        Assert.True(session.IsValid);
        // RefreshSession is expected to set the expiry five minutes ahead. The remaining time is
        // at most 5 minutes and at least 4.9, which allows for the test's own run time.
        Assert.InRange(session.TimeRemaining, TimeSpan.FromMinutes(4.9), TimeSpan.FromMinutes(5));

        session.SessionExpiresAt = DateTime.UtcNow.AddSeconds(-1);
        Assert.False(session.IsValid);
        // Past the expiry, TimeRemaining is expected to stop at zero rather than go negative.
        Assert.Equal(TimeSpan.Zero, session.TimeRemaining);
    }
}
