using System.Text.Json;

using Tenon.Auth.Internal;

namespace Tenon.Auth;

/// <summary>The result of <see cref="TenonAuthClient.VerifyAsync(Guid, string, System.Threading.CancellationToken)"/>.</summary>
public sealed record Verification(bool Verified, Challenge Challenge)
{
    /// <summary>Parse the JSON object payload (the data envelope already unwrapped).</summary>
    internal static Verification From(JsonElement j) => new(
        Verified: JsonFields.Bool(j, "verified"),
        Challenge: Challenge.From(JsonFields.Obj(j, "challenge")));
}
