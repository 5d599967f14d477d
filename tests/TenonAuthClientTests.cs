/*
 * Starts one in-process stub on a free loopback port, shares it across all tests through static
 * fields, and drives the client against it end to end. The stub keeps its users in memory for the
 * whole process, so the recovery code used in one test stays used. The other tests read only user
 * state that this test leaves unchanged.
 */
using System.Net;
using Tenon.Auth;
using Xunit;

public class TenonAuthClientTests
{
    /// <summary>
    /// Port 0 lets the system pick a free port, and Urls is read after Start returns, so it holds
    /// the bound address.
    /// </summary>
    private static readonly string Url = TenonAuthStub.Start(["--urls", "http://127.0.0.1:0"]).Urls.First();
    private static readonly TenonAuthClient Auth = Client("stub-key", Url);
    private static readonly Guid Totp = TenonAuthStub.TotpUser;

    private static TenonAuthClient Client(string apiKey, params string[] urls) =>
        new(new() { BaseUrls = urls, ApiKey = apiKey, AllowInsecureHttp = true });

    [Fact]
    public async Task SecondStepByCode()
    {
        var step = await Auth.StartSecondStepAsync(Totp, "phone");
        // The Totp user on "phone", which is not its trusted "laptop", gets a code-entry
        // challenge.
        Assert.Equal((SecondStepKind.CodeEntry, FactorType.Totp), (step.Kind, step.Method));
        var id = step.ChallengeId!.Value;
        // The stub's code is "123456", so "000000" is refused and the challenge stays pending for
        // the next try.
        Assert.Equal(SecondStepStatus.WrongCode, (await Auth.CompleteSecondStepAsync(id, "000000")).Status);
        Assert.Equal("totp", (await Auth.CompleteSecondStepAsync(id, "123456")).ApprovedWith);
    }

    [Fact]
    public async Task PushApprovedThroughVerify()
    {
        var step = await Auth.StartSecondStepAsync(TenonAuthStub.PushUser, "phone");
        Assert.Equal(SecondStepKind.PushWait, step.Kind);
        var id = step.ChallengeId!.Value;
        Assert.Equal(SecondStepStatus.Pending, (await Auth.CompleteSecondStepAsync(id, null)).Status);
        // For push users the stub's expected code is the shown number, so its text verifies.
        var verification = await Auth.VerifyAsync(id, step.Number.ToString()!);
        Assert.Equal(new Verification(true, new Challenge(id, ChallengeStatus.Approved)), verification);
        // A null code only reads the status, which Verify has set to approved.
        Assert.True((await Auth.CompleteSecondStepAsync(id, null)).Approved);
    }

    [Fact]
    public async Task RecoveryCodeUsedOnce()
    {
        var recovery = await Auth.RecoverAsync(Totp, "r1", "phone");
        // The Totp user starts with codes r1 and r2, so one remains.
        Assert.Equal((true, ChallengeStatus.Approved, 1), (recovery.Verified, recovery.Challenge.Status, recovery.RecoveryCodesRemaining));
        Assert.Equal(1, (await Auth.GetRecoveryStatusAsync(Totp)).Remaining);
        // The stub has removed r1 and answers 400, and the client rethrows that instead of failing
        // over.
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => Auth.RecoverAsync(Totp, "r1", "phone"));
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
    }

    [Fact]
    public async Task TrustedDevice()
    {
        Assert.True((await Auth.CheckDeviceAsync(Totp, "laptop")).ExpiresAt > DateTimeOffset.UtcNow.AddDays(29));
        Assert.Equal(new DeviceCheck(false, null), await Auth.CheckDeviceAsync(Totp, "phone"));
    }

    [Fact]
    public async Task FailsOverThenUnavailable()
    {
        // Nothing listens on port 1, so the connection fails and the client moves on to the stub;
        // RecoveryUser's single code is not used by any test.
        Assert.Equal(1, (await Client("stub-key", "http://127.0.0.1:1", Url).GetRecoveryStatusAsync(TenonAuthStub.RecoveryUser)).Remaining);
        var down = await Assert.ThrowsAsync<TenonUnavailableException>(
            () => Client("stub-key", "http://127.0.0.1:1", "http://127.0.0.1:2").GetRecoveryStatusAsync(Totp));
        // Reason reports the failure of the last URL tried.
        Assert.Equal(UnavailableReason.Unreachable, down.Reason);
    }

    [Fact]
    public async Task RefusesPlainHttpAndWrongKey()
    {
        // Url is http and AllowInsecureHttp is off, so the constructor throws before any request.
        Assert.Throws<ArgumentException>(() => new TenonAuthClient(new() { BaseUrl = Url }));
        // The stub's middleware answers 401 to any key other than stub-key.
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => Client("wrong-key", Url).CheckDeviceAsync(Totp, "laptop"));
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
    }
}
