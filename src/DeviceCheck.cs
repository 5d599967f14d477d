using System.Text.Json;
using Tenon.Auth.Internal;

namespace Tenon.Auth;

/// <summary>Whether a login's device is trusted, and until when.</summary>
public sealed record DeviceCheck(bool Trusted, DateTimeOffset? ExpiresAt)
{
    /// <summary>
    /// Trusted is read as required; ExpiresAt is null when the response has no "expiresAt".
    /// </summary>
    internal static DeviceCheck From(JsonElement j) =>
        new(
            JsonFields.Bool(j, "trusted"),
            JsonFields.OptTime(j, "expiresAt")
        );
}
