namespace velsaRa.Domain.Tokens.Eid;

/// <summary>
/// Where a format request stands, decided from what the token holds rather than
/// from what the person last answered.
/// </summary>
/// <remarks>
/// A token with no active certificate is confirmed directly. With an active
/// certificate, no mode means the type still has to be chosen, the software
/// mode is confirmed, and any other mode needs the active certificate revoked
/// first.
/// </remarks>
public sealed record TokenFormatStep(TokenFormatStepKind Kind, bool StillActive = false)
{
    /// <param name="hasActiveCertificate">Whether any of the token's own certificates is active.</param>
    /// <param name="mode">The mode the caller asked for, or <c>null</c> to put none.</param>
    /// <param name="checkedAgain">
    /// Whether the caller has been told the token is still active since the
    /// last answer; carried on a revoke-first step.
    /// </param>
    public static TokenFormatStep Resolve(
        bool hasActiveCertificate, TokenFormatMode? mode, bool checkedAgain) =>
        !hasActiveCertificate
            ? new TokenFormatStep(TokenFormatStepKind.Confirm)
            : mode switch
            {
                null => new TokenFormatStep(TokenFormatStepKind.ChooseType),
                TokenFormatMode.Software => new TokenFormatStep(TokenFormatStepKind.Confirm),
                _ => new TokenFormatStep(TokenFormatStepKind.RevokeFirst, checkedAgain),
            };
}
