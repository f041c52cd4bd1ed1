// Stand-in for the organisation's time-clock and enrollment API (the server behind ServerConfigurationModel's
// endpoints). It keeps enrolled users in memory per organisation PIN, matches clock requests against their
// templates (equal bytes), records clock-ins and clock-outs, asks the kiosk's two kinds of question and
// serves the schedules from a JSON file. Nothing of the real server is reproduced beyond what the kiosk sends and reads.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TimeclockServer;

public static class StandInServer
{
    private sealed class User
    {
        public required string PhoneNumber { get; init; }
        public required List<byte[]> Templates { get; init; }
        public string FullName { get; set; } = string.Empty;
        public string? Department { get; set; }
        public string Role { get; set; } = "StandardStaff";
        public string Status { get; set; } = "Active";
        public string? Email { get; set; }
        public string? CollegeId { get; set; }
        public bool IsClockedIn { get; set; }
        public List<(DateTime Time, bool In)> Punches { get; } = new();

        public string DisplayName => string.IsNullOrWhiteSpace(FullName) ? PhoneNumber : FullName;

        public object ToManaged() => new { userId = PhoneNumber, fullName = FullName, department = Department, role = Role, status = Status, email = Email, collegeId = CollegeId };
    }

    public sealed record Scan(string? Template, int Quality);
    public sealed record RegisterRequest(string? Pin, string? PhoneNumber, Scan? F1, Scan? F2, Scan? F3);
    public sealed record AnswerRequest(string? Response);
    public sealed record UpdateRequest(string? FullName, string? Department, string? Role, string? Status, string? Email, string? CollegeId, string? OrganizationPin);

    public sealed record ClockRequest(
        [property: JsonPropertyName("isotemplatebase64")] string? Template,
        [property: JsonPropertyName("org_pin")] string? OrgPin,
        [property: JsonPropertyName("in")] bool In,
        [property: JsonPropertyName("answered")] bool Answered,
        [property: JsonPropertyName("question_field")] string? QuestionField,
        [property: JsonPropertyName("response_field")] bool ResponseField);

    private const string NewShiftButton = "Start new shift";

    /// <summary>Builds and starts the server for the given command-line arguments (--urls, --schedules).</summary>
    public static async Task<WebApplication> StartAsync(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        string schedulesFile = builder.Configuration["schedules"] ?? Path.Combine(AppContext.BaseDirectory, "schedules.json");
        var schedules = JsonDocument.Parse(File.ReadAllText(schedulesFile)).RootElement;
        if (schedules.ValueKind != JsonValueKind.Array)
            throw new InvalidDataException($"{schedulesFile} must hold a JSON array of schedule entries.");

        var app = builder.Build();
        var organisations = new Dictionary<string, Dictionary<string, User>>();
        var pendingAnswers = new Dictionary<string, User>();
        var gate = new object();

        Dictionary<string, User> Users(string? pin)
        {
            pin ??= string.Empty;
            if (!organisations.TryGetValue(pin, out var users))
                organisations[pin] = users = new Dictionary<string, User>();
            return users;
        }

        object Punch(User user, bool isIn)
        {
            var now = DateTime.Now;
            user.IsClockedIn = isIn;
            user.Punches.Add((now, isIn));
            return new { status = "green", message = $"{user.DisplayName} clocked {(isIn ? "in" : "out")} at {now:HH:mm}", user = user.DisplayName };
        }

        object NoChange(User user) => new { status = "orange", message = $"No change recorded for {user.DisplayName}." };

        app.MapGet("/", () => Results.Ok(new { service = "AldeRo time-clock stand-in" }));

        app.MapGet("/api/{org_pin}/schedules", (string org_pin) => Results.Json(schedules));

        app.MapPost("/api/clock/register", (RegisterRequest request) =>
        {
            if (string.IsNullOrWhiteSpace(request.Pin) || string.IsNullOrWhiteSpace(request.PhoneNumber))
                return Results.BadRequest(new { error = "Pin and PhoneNumber are required." });

            var templates = new List<byte[]>();
            foreach (var scan in new[] { request.F1, request.F2, request.F3 })
            {
                if (string.IsNullOrWhiteSpace(scan?.Template))
                    return Results.BadRequest(new { error = "Three scans (f1, f2, f3) with a template each are required." });
                try { templates.Add(Convert.FromBase64String(scan.Template)); }
                catch (FormatException) { return Results.BadRequest(new { error = "A template is not valid base64." }); }
            }

            lock (gate)
            {
                var users = Users(request.Pin);
                if (users.ContainsKey(request.PhoneNumber))
                    return Results.Conflict(new { error = $"Phone number {request.PhoneNumber} is already registered." });
                users[request.PhoneNumber] = new User { PhoneNumber = request.PhoneNumber, Templates = templates };
            }
            return Results.Ok(new { background = "green", message = $"{request.PhoneNumber} enrolled with 3 templates." });
        });

        app.MapPost("/api/clock", (ClockRequest request, HttpRequest http) =>
        {
            byte[] template;
            try { template = Convert.FromBase64String(request.Template ?? string.Empty); }
            catch (FormatException) { return Results.BadRequest(new { status = "red", message = "The template is not valid base64." }); }

            lock (gate)
            {
                var user = Users(request.OrgPin).Values.FirstOrDefault(u => u.Templates.Any(t => t.AsSpan().SequenceEqual(template)));
                if (user == null || template.Length == 0)
                    return Results.Ok(new { status = "red", message = "Fingerprint not recognized." });

                if (request.Answered)
                    return Results.Ok(request.ResponseField ? Punch(user, request.In) : NoChange(user));

                if (request.In != user.IsClockedIn)
                    return Results.Ok(Punch(user, request.In));

                if (!request.In)
                {
                    return Results.Ok(new
                    {
                        status = "orange",
                        message = $"{user.DisplayName} is not clocked in.",
                        question = "Clock out anyway?",
                        showConfirmButton = true,
                        confirmButtonText = "Yes",
                        showDenyButton = true,
                        denyButtonText = "No",
                        uid_isotemplate = Convert.ToBase64String(template)
                    });
                }

                string token = Guid.NewGuid().ToString("N");
                pendingAnswers[token] = user;
                return Results.Ok(new
                {
                    status = "orange",
                    message = $"{user.DisplayName} is already clocked in.",
                    question = new
                    {
                        question_text = "Start a new shift?",
                        button_text_1 = NewShiftButton,
                        button_text_2 = "Cancel",
                        answer_url = $"{http.Scheme}://{http.Host}/api/clock/answer/{token}"
                    }
                });
            }
        });

        app.MapPost("/api/clock/answer/{token}", (string token, AnswerRequest answer) =>
        {
            lock (gate)
            {
                if (!pendingAnswers.Remove(token, out var user))
                    return Results.NotFound(new { status = "red", message = "Unknown or answered question." });
                return Results.Ok(answer.Response == NewShiftButton ? Punch(user, true) : NoChange(user));
            }
        });

        app.MapGet("/api/users", (string? organizationPin, int? page, int? pageSize, string? status, string? department, string? search) =>
        {
            int size = Math.Max(1, pageSize ?? 10);
            int current = Math.Max(1, page ?? 1);
            lock (gate)
            {
                var matching = Users(organizationPin).Values
                    .Where(u => status == null || string.Equals(u.Status, status, StringComparison.OrdinalIgnoreCase))
                    .Where(u => department == null || string.Equals(u.Department, department, StringComparison.OrdinalIgnoreCase))
                    .Where(u => search == null || new[] { u.PhoneNumber, u.FullName, u.Email ?? "" }.Any(f => f.Contains(search, StringComparison.OrdinalIgnoreCase)))
                    .OrderBy(u => u.PhoneNumber)
                    .ToList();
                return Results.Ok(new
                {
                    success = true,
                    users = matching.Skip((current - 1) * size).Take(size).Select(u => u.ToManaged()),
                    totalCount = matching.Count,
                    currentPage = current,
                    totalPages = Math.Max(1, (matching.Count + size - 1) / size)
                });
            }
        });

        app.MapPut("/api/users/{userId}", (string userId, UpdateRequest update) =>
        {
            lock (gate)
            {
                if (!Users(update.OrganizationPin).TryGetValue(userId, out var user))
                    return Results.NotFound(new { success = false, message = $"No user {userId}." });
                user.FullName = update.FullName ?? user.FullName;
                user.Department = update.Department;
                user.Role = update.Role ?? user.Role;
                user.Status = update.Status ?? user.Status;
                user.Email = update.Email;
                user.CollegeId = update.CollegeId;
                return Results.Ok(new { success = true, user = user.ToManaged() });
            }
        });

        app.MapDelete("/api/users/{userId}", (string userId, string? organizationPin) =>
        {
            lock (gate)
            {
                return Users(organizationPin).Remove(userId)
                    ? Results.Ok(new { success = true })
                    : Results.NotFound(new { success = false, message = $"No user {userId}." });
            }
        });

        await app.StartAsync();
        return app;
    }
}
