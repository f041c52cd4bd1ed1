using NorviVik.Models;
using NorviVik.Services;

namespace BioGate.Tests;

/// <summary>
/// The kiosk's own services, joined as the window joins them, against the time-clock
/// stand-in and the SecuGen stand-in.
/// </summary>
public class StandInTests : IAsyncLifetime
{
    private const string OrgPin = "314159265";
    private readonly AppConfiguration _config = new() { OrganizationPin = OrgPin, FingerprintCaptureTimeoutMs = 2000 };
    /// <summary>
    /// Built as a field initializer, so the constructor sets SECUGEN_STANDIN_DIR before
    /// InitializeAsync creates the scanner that reads the folder.
    /// </summary>
    private readonly SensorFolder _sensor = new();
    private Microsoft.AspNetCore.Builder.WebApplication _server = null!;
    private string _url = null!;
    private FingerprintService _scanner = null!;
    private ClockingService _clocking = null!;
    private AdminService _admin = null!;

    public async Task InitializeAsync()
    {
        (_server, _url) = await Servers.StartStandInAsync();
        // The config file is written before the services are built; the admin service picks up a
        // later rewrite only through RefreshConfiguration, as the connection test shows.
        Servers.PointConfigAt(_url, OrgPin);
        _scanner = new FingerprintService(_config);
        Assert.True(await _scanner.InitializeDeviceAsync());
        _clocking = new ClockingService(_config);
        _admin = new AdminService(OrgPin);
    }

    public async Task DisposeAsync()
    {
        _scanner.Dispose();
        _clocking.Dispose();
        _admin.Dispose();
        _sensor.Dispose();
        // The server is stopped last, after every service that might still call it is disposed.
        await _server.DisposeAsync();
    }

    /// <summary>
    /// Writes the image as finger.raw and captures it; a failed capture fails the test with the
    /// scanner's own error text.
    /// </summary>
    private async Task<byte[]> ScanAsync(byte[] finger)
    {
        _sensor.Place(finger);
        var capture = await _scanner.CaptureFingerprintAsync();
        Assert.True(capture.IsSuccessful, capture.ErrorMessage);
        return capture.TemplateData!;
    }

    private async Task<AdminOperationResult> EnrollAsync(string phone, byte[] finger)
    {
        // TemplatesCreated matches the three captures below; the random UserId is not what the
        // listing reports, which keys users by phone digits.
        var data = new UserEnrollmentData { UserId = Guid.NewGuid().ToString("N"), PhoneNumber = phone, OrganizationId = OrgPin, TemplatesCreated = 3 };
        data.FingerprintTemplate = await ScanAsync(finger);
        data.VerificationTemplate = await ScanAsync(finger);
        data.ThirdTemplate = await ScanAsync(finger);
        return await _admin.EnrollUserAsync(data);
    }

    [Fact]
    public async Task An_enrolled_finger_clocks_in_and_out_and_an_unknown_finger_is_denied()
    {
        byte[] finger = SensorFolder.Finger(10);
        var enrolled = await EnrollAsync("(212) 555-1234", finger);
        Assert.True(enrolled.Success, enrolled.Message);

        // Same finger in and out, then seed 11 as a finger that was never enrolled.
        var clockIn = await _clocking.SubmitClockingAsync(await ScanAsync(finger), isClockIn: true);
        var clockOut = await _clocking.SubmitClockingAsync(await ScanAsync(finger), isClockIn: false);
        var stranger = await _clocking.SubmitClockingAsync(await ScanAsync(SensorFolder.Finger(11)), isClockIn: true);

        Assert.Equal("success", clockIn.EffectiveStatus);
        // "(212) 555-1234" comes back reduced to its digits, 2125551234.
        Assert.Contains("2125551234 clocked in", clockIn.Message);
        Assert.Equal("success", clockOut.EffectiveStatus);
        Assert.Contains("clocked out", clockOut.Message);
        Assert.Equal("error", stranger.EffectiveStatus);
    }

    [Fact]
    public async Task Enrolling_a_phone_twice_or_a_phone_without_digits_is_refused()
    {
        Assert.True((await EnrollAsync("2125550000", SensorFolder.Finger(20))).Success);

        // "212-555-0000" reduces to the same digits as the first phone, so it counts as a
        // duplicate even with another finger.
        var again = await EnrollAsync("212-555-0000", SensorFolder.Finger(21));
        // A whitespace-only phone is refused before any scan is taken.
        var blank = await _admin.EnrollUserAsync(new UserEnrollmentData { PhoneNumber = " ", OrganizationId = OrgPin });
        var noDigits = await EnrollAsync("()-", SensorFolder.Finger(22));

        Assert.False(again.Success);
        Assert.StartsWith("This person already has fingerprints registered", again.Message);
        Assert.Equal("Phone number is required for enrollment", blank.Message);
        Assert.StartsWith("Phone number must contain at least one digit", noDigits.Message);
        // Only the first enrollment is stored.
        Assert.Equal(1, (await _admin.GetUsersAsync()).TotalCount);
    }

    [Fact]
    public async Task Clocking_out_while_out_asks_and_the_confirm_deny_answer_decides()
    {
        byte[] finger = SensorFolder.Finger(30);
        await EnrollAsync("2125553000", finger);

        // Clocking out while not clocked in returns a question with an empty AnswerUrl, so the
        // answer is sent with the template and question text instead.
        var asked = await _clocking.SubmitClockingAsync(await ScanAsync(finger), isClockIn: false);
        Assert.Equal("warning", asked.EffectiveStatus);
        Assert.Equal("", asked.Question!.AnswerUrl);

        // Denying leaves a warning; confirming the same question completes the clock-out.
        var denied = await _clocking.SubmitQuestionAnswerAsync(asked.UidIsotemplate, asked.Question.QuestionText, false, isClockIn: false);
        var confirmed = await _clocking.SubmitQuestionAnswerAsync(asked.UidIsotemplate, asked.Question.QuestionText, true, isClockIn: false);

        Assert.Equal("warning", denied.EffectiveStatus);
        Assert.Equal("success", confirmed.EffectiveStatus);
        Assert.Contains("clocked out", confirmed.Message);
    }

    [Fact]
    public async Task Clocking_in_twice_asks_through_an_answer_url_that_is_used_once()
    {
        byte[] finger = SensorFolder.Finger(40);
        await EnrollAsync("2125554000", finger);
        await _clocking.SubmitClockingAsync(await ScanAsync(finger), isClockIn: true);

        var asked = await _clocking.SubmitClockingAsync(await ScanAsync(finger), isClockIn: true);
        var question = asked.Question!;
        var newShift = await _clocking.SubmitAnswerAsync(question.AnswerUrl, question.ButtonText1!);
        // The same URL a second time gives Not Found, so each answer URL is spent after one use.
        var reused = await _clocking.SubmitAnswerAsync(question.AnswerUrl, question.ButtonText1!);

        var second = (await _clocking.SubmitClockingAsync(await ScanAsync(finger), isClockIn: true)).Question!;
        // The second button on a fresh question leaves the result at warning.
        var cancelled = await _clocking.SubmitAnswerAsync(second.AnswerUrl, second.ButtonText2!);

        Assert.Equal("warning", asked.EffectiveStatus);
        Assert.StartsWith($"http://127.0.0.1", question.AnswerUrl);
        Assert.Equal("success", newShift.EffectiveStatus);
        Assert.Equal("Answer submission failed: Not Found", reused.Message);
        Assert.Equal("warning", cancelled.EffectiveStatus);
    }

    [Fact]
    public async Task Users_are_listed_updated_and_deleted_through_the_admin_service()
    {
        await EnrollAsync("2125555000", SensorFolder.Finger(50));
        await EnrollAsync("2125555001", SensorFolder.Finger(51));

        // Two users with pageSize 1 give two pages; the first holds the earlier phone, which
        // serves as UserId.
        var firstPage = await _admin.GetUsersAsync(pageSize: 1);
        Assert.Equal((2, 2, "2125555000"), (firstPage.TotalCount, firstPage.TotalPages, firstPage.Users.Single().UserId));

        var user = firstPage.Users[0];
        user.FullName = "Dina Levi";
        user.Department = "Kitchen";
        user.Role = UserRole.Supervisor;
        user.Status = UserStatus.Inactive;
        Assert.True((await _admin.UpdateUserAsync(user)).Success);

        // The search "dina" finds "Dina Levi" together with the status and department filters.
        var inactive = await _admin.GetUsersAsync(statusFilter: UserStatus.Inactive, departmentFilter: "Kitchen", searchQuery: "dina");
        var updated = Assert.Single(inactive.Users);
        Assert.Equal(("Dina Levi", UserRole.Supervisor, UserStatus.Inactive), (updated.FullName, updated.Role, updated.Status));

        Assert.True((await _admin.DeleteUserAsync("2125555000")).Success);
        // Deleting again fails, and so does updating the deleted user.
        Assert.False((await _admin.DeleteUserAsync("2125555000")).Success);
        Assert.False((await _admin.UpdateUserAsync(user)).Success);
        Assert.Equal("2125555001", Assert.Single((await _admin.GetUsersAsync()).Users).UserId);
    }

    [Fact]
    public async Task Todays_schedules_come_from_the_stand_in()
    {
        var result = await _clocking.GetSchedulesAsync();

        Assert.True(result.Success);
        var today = Assert.Single(result.Schedules, s => s.DayOfWeek == (int)DateTime.Now.DayOfWeek);
        Assert.True(today.IsTimeWithinSchedule(NorviVik.Utilities.TimeUtilities.GetCurrentTimeAsSeconds()));
    }

    [Fact]
    public async Task The_connection_test_passes_against_the_stand_in_and_fails_on_a_closed_port()
    {
        Assert.True(await _admin.TestConnectionAsync());

        // FreePort returns a port it has just released, so nothing listens there and the test must
        // fail.
        Servers.PointConfigAt($"http://127.0.0.1:{TestEnvironment.FreePort()}/", OrgPin);
        _admin.RefreshConfiguration();
        Assert.False(await _admin.TestConnectionAsync());

        // The PIN the admin service was given outlives a reload of a file that names another
        Servers.PointConfigAt(_url, "271828182");
        _admin.RefreshConfiguration();
        byte[] finger = SensorFolder.Finger(60);
        Assert.True((await EnrollAsync("2125556000", finger)).Success);
        Assert.Equal("success", (await _clocking.SubmitClockingAsync(await ScanAsync(finger), isClockIn: true)).EffectiveStatus);
    }
}

public class AppUpdateDownloadTests
{
    [Fact]
    public async Task The_installer_is_saved_as_the_server_sent_it()
    {
        await using var server = await HttpsServer.StartAsync("MZ-installer-bytes");

        string path = await new AppUpdateService().DownloadInstallerAsync(server.Url + "AldeRo-BioGate-Setup.exe");

        // DataHome is the temp folder the module initializer set as LOCALAPPDATA and
        // XDG_DATA_HOME.
        Assert.StartsWith(Path.Combine(TestEnvironment.DataHome, "AldeRo", "BioGate", "Updates"), path);
        // The saved name is the URL's file name with a prefix ending in a hyphen.
        Assert.EndsWith("-AldeRo-BioGate-Setup.exe", path);
        Assert.Equal("MZ-installer-bytes", File.ReadAllText(path));
    }
}
