// Stand-in for the organisation's time-clock and enrollment API that the AldeRo BioGate kiosk talks to.
// Start: dotnet run --project stubs/TimeclockServer -- --urls http://127.0.0.1:5080 [--schedules FILE]
var app = await TimeclockServer.StandInServer.StartAsync(args);
await app.WaitForShutdownAsync();
