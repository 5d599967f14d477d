// A stand-in for the Tenon Auth server, which can't be had here: four fixed users held in memory, enough
// for the client to run. Every request needs "Authorization: Bearer stub-key".
using System.Collections.Concurrent;

TenonAuthStub.Start(args).WaitForShutdown();

public static class TenonAuthStub
{
    public static readonly Guid TotpUser = new("00000000-0000-0000-0000-000000000001"),
        PushUser = new("00000000-0000-0000-0000-000000000002"),
        RecoveryUser = new("00000000-0000-0000-0000-000000000003"),
        NoMethodUser = new("00000000-0000-0000-0000-000000000004");

    public sealed record Body(Guid UserId, string? DeviceId, string? Code);

    private sealed record User(string? Method, List<string> RecoveryCodes, string? TrustedDevice = null);

    private sealed class Challenge(string method, string code)
    {
        public string Method = method, Code = code, Status = "pending";
    }

    /// <summary>Builds the app from args (so --urls works), maps the calls and starts listening.</summary>
    public static WebApplication Start(string[] args)
    {
        var trustedUntil = DateTimeOffset.UtcNow.AddDays(30);
        var users = new Dictionary<Guid, User>
        {
            [TotpUser] = new("totp", ["r1", "r2"], "laptop"),
            [PushUser] = new("push", []),
            [RecoveryUser] = new(null, ["r3"]),
            [NoMethodUser] = new(null, []),
        };
        var challenges = new ConcurrentDictionary<Guid, Challenge>();
        bool Check(Challenge c, string? code)
        {
            if (code != c.Code) return false;
            c.Status = "approved";
            return true;
        }
        IResult Data(object data) => Results.Ok(new { data });

        var app = WebApplication.Create(args);
        app.Use(async (context, next) =>
        {
            if (context.Request.Headers.Authorization != "Bearer stub-key") context.Response.StatusCode = 401;
            else await next();
        });
        app.MapPost("/v1/second-step", (Body b) =>
        {
            if (!users.TryGetValue(b.UserId, out var u)) return Results.NotFound();
            if (b.DeviceId == u.TrustedDevice) return Data(new { kind = "trusted", userId = b.UserId });
            if (u.Method is null)
                return Data(new { kind = u.RecoveryCodes.Count > 0 ? "recovery_only" : "no_method", userId = b.UserId });
            int? number = u.Method == "push" ? Random.Shared.Next(10, 100) : null;
            var id = Guid.NewGuid();
            challenges[id] = new(u.Method, number?.ToString() ?? "123456");
            return Data(new
            {
                kind = number is null ? "code_entry" : "push_wait", userId = b.UserId, method = u.Method, challengeId = id, number,
            });
        });
        app.MapPost("/v1/second-step/{id:guid}", (Guid id, Body b) =>
        {
            if (!challenges.TryGetValue(id, out var c)) return Results.NotFound();
            if (b.Code is null) return Data(new { status = c.Status, challengeId = id });
            var ok = Check(c, b.Code);
            return Data(new { status = ok ? "approved" : "wrong_code", challengeId = id, approvedWith = ok ? c.Method : null });
        });
        app.MapPost("/v1/challenges/{id:guid}/verify", (Guid id, Body b) =>
            challenges.TryGetValue(id, out var c)
                ? Data(new { verified = Check(c, b.Code), challenge = new { id, status = c.Status } })
                : Results.NotFound());
        app.MapPost("/v1/users/{id:guid}/recovery", (Guid id, Body b) =>
        {
            if (!users.TryGetValue(id, out var u)) return Results.NotFound();
            lock (u)
            {
                if (b.Code is null || !u.RecoveryCodes.Remove(b.Code)) return Results.BadRequest();
                var challengeId = Guid.NewGuid();
                challenges[challengeId] = new("recovery", b.Code) { Status = "approved" };
                return Data(new
                {
                    verified = true, challenge = new { id = challengeId, status = "approved" },
                    recoveryCodesRemaining = u.RecoveryCodes.Count,
                });
            }
        });
        app.MapGet("/v1/users/{id:guid}/recovery", (Guid id) =>
            users.TryGetValue(id, out var u) ? Data(new { remaining = u.RecoveryCodes.Count }) : Results.NotFound());
        app.MapGet("/v1/users/{id:guid}/devices/{deviceId}", (Guid id, string deviceId) =>
        {
            if (!users.TryGetValue(id, out var u)) return Results.NotFound();
            var trusted = deviceId == u.TrustedDevice;
            return Data(new { trusted, expiresAt = trusted ? trustedUntil : (DateTimeOffset?)null });
        });
        app.Start();
        return app;
    }
}
