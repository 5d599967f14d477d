/*
 * Enumerations for authentication outcomes; ChallengeStatus, FactorStatus and FactorType end in
 * Unknown, which JsonFields.Enum returns for unrecognised values.
 */
namespace Tenon.Auth;

public enum UnavailableReason { Unreachable, Timeout, ServerError }

public enum SecondStepKind { CodeEntry, PushWait, Trusted, NoMethod, RecoveryOnly }

public enum SecondStepStatus { Approved, Pending, WrongCode, Denied, Failed, Expired }

public enum ChallengeStatus { Pending, Approved, Denied, Failed, Expired, Unknown }

public enum FactorStatus { Pending, Active, Deleted, Unknown }

public enum FactorType { Totp, Push, Email, Unknown }
