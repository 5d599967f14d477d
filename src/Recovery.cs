using System.Text.Json;

using Tenon.Auth.Internal;

namespace Tenon.Auth;

/// <summary>The result of a successful <see cref="TenonAuthClient.RecoverAsync(Guid, string, string, System.Threading.CancellationToken)"/>.</summary>
public sealed record Recovery(bool Verified, Challenge Challenge, int RecoveryCodesRemaining)
{
    /// <summary>Parse the JSON object payload (the data envelope already unwrapped).</summary>
    internal static Recovery From(JsonElement j) => new(
        Verified: JsonFields.Bool(j, "verified"),
        Challenge: Challenge.From(JsonFields.Obj(j, "challenge")),
        RecoveryCodesRemaining: JsonFields.Int(j, "recoveryCodesRemaining"));
}
