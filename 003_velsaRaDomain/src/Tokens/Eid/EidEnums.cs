namespace velsaRa.Domain.Tokens.Eid;

/// <summary>What the token's eID certificate pair amounts to (see <see cref="EidCertState.Of"/>).</summary>
public enum EidCertStateKind
{
    /// <summary>No complete certificate pair.</summary>
    None,
    Revoked,
    Expired,
    /// <summary>A complete pair, valid, and the revocation list was read.</summary>
    Valid,
    /// <summary>A complete valid pair whose revocation is not known.</summary>
    Unknown,
}

/// <summary>
/// What kind of token a format turns the card into. <see cref="Software"/> keeps the active
/// certificate (no revocation needed); the others need it revoked first.
/// </summary>
public enum TokenFormatMode
{
    Software,
    SameType,
    AnyDomestic,
    Rebrand,
}

/// <summary>The step a format request is at (see <see cref="TokenFormatStep.Resolve"/>).</summary>
public enum TokenFormatStepKind
{
    Confirm,
    ChooseType,
    RevokeFirst,
}

/// <summary>What the identity step of the issuance may show (see <see cref="TokenIssueScope.Resolve"/>).</summary>
public enum TokenIssueScopeKind
{
    /// <summary>The holder picks personal or an organization.</summary>
    Choose,
    /// <summary>The CA list is still loading, so the issuer is not known.</summary>
    Pending,
    /// <summary>The token's certificates name no known issuer: the personnel route.</summary>
    Personnel,
    /// <summary>The issuer is fixed by the token's certificates.</summary>
    Locked,
    /// <summary>The organization list failed to load.</summary>
    ListFailed,
    /// <summary>The organization list is still loading.</summary>
    Waiting,
    /// <summary>The token's organization is not one the person may represent.</summary>
    OrgNotRepresented,
}

/// <summary>Why a token enrollment with the portal failed.</summary>
public enum TokenEnrollmentFailure
{
    /// <summary>Any failure without a more specific kind.</summary>
    Failed,
    /// <summary>The person or organization already holds the allowed number of tokens.</summary>
    LimitReached,
    /// <summary>The token is registered to someone else.</summary>
    TokenInUse,
    /// <summary>The request would move the token between personal and organization scope.</summary>
    ScopeChange,
    /// <summary>The portal session does not match the token's holder.</summary>
    SessionBinding,
    /// <summary>A portal refusal with a code not listed above.</summary>
    Refused,
    /// <summary>The issuance session expired or is gone.</summary>
    Expired,
    /// <summary>Token enrollment is switched off.</summary>
    Disabled,
    /// <summary>The code the approver entered did not match.</summary>
    VerificationCodeMismatch,
    /// <summary>The CA failed to issue the certificates.</summary>
    Issuance,
}
