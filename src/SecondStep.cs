/*
 * Parses JSON into two records: the second login step a user must take, with its factor, challenge
 * and delivery details, and the result of answering that step. Optional fields become null when
 * the OptGuid, OptInt, OptStr or OptTime readers return null.
 */
using System.Text.Json;
using Tenon.Auth.Internal;

namespace Tenon.Auth;

public sealed record SecondStep(
    SecondStepKind Kind,
    Guid UserId,
    Guid? FactorId = null,
    FactorType? Method = null,
    Guid? ChallengeId = null,
    int? Number = null,
    string? EmailSentTo = null,
    DateTimeOffset? ExpiresAt = null)
{
    internal static SecondStep From(JsonElement j) => new(
        JsonFields.Enum<SecondStepKind>(j, "kind"),
        JsonFields.Guid(j, "userId"),
        JsonFields.OptGuid(j, "factorId"),
        JsonFields.OptStr(j, "method") is null ? null : JsonFields.Enum<FactorType>(j, "method"),
        JsonFields.OptGuid(j, "challengeId"),
        JsonFields.OptInt(j, "number"),
        JsonFields.OptStr(j, "emailSentTo"),
        JsonFields.OptTime(j, "expiresAt"));
}

public sealed record SecondStepResult(
    SecondStepStatus Status,
    Guid? ChallengeId,
    int? AttemptsRemaining,
    int? RecoveryCodesRemaining,
    string? ApprovedWith)
{
    /// <summary>
    /// Approved is true only for the Approved status.
    /// </summary>
    public bool Approved => Status == SecondStepStatus.Approved;

    internal static SecondStepResult From(JsonElement j) => new(
        JsonFields.Enum<SecondStepStatus>(j, "status"),
        JsonFields.OptGuid(j, "challengeId"),
        JsonFields.OptInt(j, "attemptsRemaining"),
        JsonFields.OptInt(j, "recoveryCodesRemaining"),
        JsonFields.OptStr(j, "approvedWith"));
}
