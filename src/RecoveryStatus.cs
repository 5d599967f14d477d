/*
 * Builds a recovery status from the "remaining" count and optional "createdAt" JSON fields.
 */
using System.Text.Json;
using Tenon.Auth.Internal;

namespace Tenon.Auth;

public sealed record RecoveryStatus(int Remaining, DateTimeOffset? CreatedAt)
{
    internal static RecoveryStatus From(JsonElement j) =>
        new(JsonFields.Int(j, "remaining"), JsonFields.OptTime(j, "createdAt"));
}
