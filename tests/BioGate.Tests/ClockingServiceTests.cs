/*
 * Drives ClockingService against scripted local HTTP servers, each built from a status code and a
 * body, checking both the JSON the service sends and how it reads what comes back. Each test
 * points the saved server configuration at its scripted server before it builds the service. The
 * last test shows that a later change of address takes effect only after RefreshConfiguration.
 * Clocking replies are judged through EffectiveStatus. Schedule replies are judged through Success
 * and IsServerDown, which tell an unreachable server apart from one that refuses.
 */
using System.Text.Json;
using NorviVik.Models;
using NorviVik.Services;

namespace BioGate.Tests;

public class ClockingServiceTests
{
    /// <summary>
    /// Every service gets the same organisation PIN, which the first test expects to find in the
    /// request body as org_pin.
    /// </summary>
    private static ClockingService Service() => new(new AppConfiguration { OrganizationPin = "555000111" });

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task A_clock_request_carries_the_template_the_org_pin_and_the_direction(bool isClockIn)
    {
        using var server = new ScriptedServer(200, """{"status":"green","message":"ok"}""");
        Servers.PointConfigAt(server.Url);
        using var service = Service();

        await service.SubmitClockingAsync(new byte[] { 1, 2, 3 }, isClockIn);

        // Assert.Single fails unless exactly one request reached the server, so a retry or a
        // second call would break this test.
        using var sent = JsonDocument.Parse(Assert.Single(server.Requests));
        // The bytes 1, 2, 3 encode in base64 as "AQID", the value expected under
        // isotemplatebase64.
        Assert.Equal("AQID", sent.RootElement.GetProperty("isotemplatebase64").GetString());
        Assert.Equal("555000111", sent.RootElement.GetProperty("org_pin").GetString());
        Assert.Equal(isClockIn, sent.RootElement.GetProperty("in").GetBoolean());
        // A first clock attempt is expected to carry no answer: answered false, an empty
        // question_field and response_field false.
        Assert.False(sent.RootElement.GetProperty("answered").GetBoolean());
        Assert.Equal("", sent.RootElement.GetProperty("question_field").GetString());
        Assert.False(sent.RootElement.GetProperty("response_field").GetBoolean());
    }

    /// <summary>
    /// Maps the server's colours to statuses: green to success, red to error, orange to warning.
    /// Only the orange body holds a question, so HasInteractiveQuestion is expected to be true only
    /// for warning.
    /// </summary>
    [Theory]
    [InlineData("""{"status":"green","message":"Clocked in"}""", "success")]
    [InlineData("""{"status":"red","message":"No match"}""", "error")]
    [InlineData("""{"status":"orange","message":"Already in","question":{"question_text":"New shift?","button_text_1":"Yes","answer_url":"http://x/a"}}""", "warning")]
    public async Task Server_answers_come_back_as_api_responses(string body, string effectiveStatus)
    {
        using var server = new ScriptedServer(200, body);
        Servers.PointConfigAt(server.Url);
        using var service = Service();

        var response = await service.SubmitClockingAsync(new byte[] { 9 }, true);

        Assert.Equal(effectiveStatus, response.EffectiveStatus);
        Assert.Equal(effectiveStatus == "warning", response.HasInteractiveQuestion);
    }

    /// <summary>
    /// With a 403 the status is error whatever the body. The message is expected to come from
    /// message, from html with its tags stripped, or, when the body is not JSON, from the HTTP
    /// reason phrase Forbidden.
    /// </summary>
    [Theory]
    [InlineData("""{"message":"Template rejected"}""", "Template rejected")]
    [InlineData("""{"html":"<b>Not</b> enrolled"}""", "Not enrolled")]
    [InlineData("not json", "Forbidden")]
    public async Task A_failed_status_shows_the_servers_message(string body, string expected)
    {
        using var server = new ScriptedServer(403, body);
        Servers.PointConfigAt(server.Url);
        using var service = Service();

        var response = await service.SubmitClockingAsync(new byte[] { 9 }, false);

        Assert.Equal("error", response.EffectiveStatus);
        Assert.Equal(expected, response.Message);
    }

    /// <summary>
    /// The entry runs from 3600 s to 7200 s after midnight, 01:00 to 02:00, on day 2. It is
    /// expected to read the same whether the list arrives wrapped in an object with success or as a
    /// bare array.
    /// </summary>
    [Theory]
    [InlineData("""{"success":true,"schedules":[{"id":"a","start":3600,"end":7200,"day_of_week":2}]}""")]
    [InlineData("""[{"id":"a","start":3600,"end":7200,"day_of_week":2}]""")]
    public async Task Schedules_are_read_as_an_object_or_a_raw_array(string body)
    {
        using var server = new ScriptedServer(200, body);
        Servers.PointConfigAt(server.Url, orgPin: "777");
        using var service = Service();

        var result = await service.GetSchedulesAsync();

        Assert.True(result.Success);
        var entry = Assert.Single(result.Schedules);
        Assert.Equal((3600, 7200, 2), (entry.StartTimeSeconds, entry.EndTimeSeconds, entry.DayOfWeek));
    }

    [Fact]
    public async Task Schedules_from_an_unreachable_server_mark_it_down()
    {
        // The test expects nothing to answer on this port, so the call should fail to connect and
        // set IsServerDown as well as clearing Success.
        Servers.PointConfigAt($"http://127.0.0.1:{TestEnvironment.FreePort()}/");
        using var service = Service();

        var result = await service.GetSchedulesAsync();

        Assert.False(result.Success);
        Assert.True(result.IsServerDown);
    }

    [Fact]
    public async Task Schedules_refused_by_the_server_pause_without_marking_it_down()
    {
        // A 500 reply means the server was reached, so Success is false but IsServerDown stays
        // false, unlike the unreachable case above.
        using var server = new ScriptedServer(500, "{}");
        Servers.PointConfigAt(server.Url);
        using var service = Service();

        var result = await service.GetSchedulesAsync();

        Assert.False(result.Success);
        Assert.False(result.IsServerDown);
    }

    [Fact]
    public async Task RefreshConfiguration_sends_the_next_request_to_the_saved_address()
    {
        using var oldServer = new ScriptedServer(200, """{"status":"red"}""");
        using var newServer = new ScriptedServer(200, """{"status":"green"}""");
        Servers.PointConfigAt(oldServer.Url);
        using var service = Service();

        // The address changes after the service was built. Without RefreshConfiguration the
        // service is expected to keep using the old server, whose red reply would turn the status
        // into error.
        Servers.PointConfigAt(newServer.Url);
        service.RefreshConfiguration();
        var response = await service.SubmitClockingAsync(new byte[] { 1 }, true);

        Assert.Equal("success", response.EffectiveStatus);
        // Empty proves that the request went only to the new address and not to both.
        Assert.Empty(oldServer.Requests);
    }
}
