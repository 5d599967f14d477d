using System.Text.Json;
using Tenon.Auth.Internal;

namespace Tenon.Auth;

/// <summary>A second-step challenge and where it stands.</summary>
public sealed record Challenge(Guid Id, ChallengeStatus Status)
{
    internal static Challenge From(JsonElement j) =>
        new(JsonFields.Guid(j, "id"), JsonFields.Enum<ChallengeStatus>(j, "status"));
}
