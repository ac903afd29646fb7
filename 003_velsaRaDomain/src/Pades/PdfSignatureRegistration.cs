using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;

namespace velsaRa.Domain.Pades;

/// <summary>
/// Everything a host needs to register a finished PDF signature. A
/// <c>sessionId</c> is absent exactly when <see cref="OnBehalfOf"/> is set.
/// Hashes only, no PDF bytes.
/// </summary>
public sealed record PdfSignatureRegistration(
    Guid?                   SessionId,       // absent only for on-behalf-of
    string                  DocId,
    byte[]                  Cms,
    int                     RevIndex,
    IReadOnlyList<string>   PriorCmsSha256,
    string                  FileName,
    string                  InSha256,
    string                  PageSha256,
    string                  SigRevSha256,
    string                  OutSha256,
    string?                 OnBehalfOf = null)
{
    /// <summary>Builds a registration from a finished bundle:
    /// <paramref name="sessionId"/> present ⇒ ordinary signing
    /// (<c>onBehalfOf</c> is dropped); absent ⇒ the on-behalf-of path
    /// (<c>onBehalfOf</c> is kept).</summary>
    public static PdfSignatureRegistration From(
        PadesCompleted completed,
        Guid?          sessionId,
        string         fileName,
        string?        onBehalfOf = null)
    {
        ArgumentNullException.ThrowIfNull(completed);
        // Dropping onBehalfOf whenever a session is present keeps the rule that exactly one of
        // SessionId and OnBehalfOf is set.
        return new PdfSignatureRegistration(
            SessionId:       sessionId,
            DocId:           completed.DocId,
            Cms:             completed.Cms,
            RevIndex:        completed.RevIndex,
            PriorCmsSha256:  completed.PriorCmsSha256,
            FileName:        fileName,
            InSha256:        completed.InSha256,
            PageSha256:      completed.PageSha256,
            SigRevSha256:    completed.SigRevSha256,
            OutSha256:       completed.OutSha256,
            OnBehalfOf:      sessionId is null ? onBehalfOf : null);
    }
}

/// <summary>
/// The signer's-screen alignment code derived from the DTBS: the last three
/// bytes of <c>sha256(dtbs)</c> read as a big-endian integer, reduced mod
/// 100000 and written as 5 decimal digits.
/// </summary>
public static class DigestVerificationCode
{
    public static string FromDtbs(byte[] dtbs)
    {
        ArgumentNullException.ThrowIfNull(dtbs);
        byte[] digest = SHA256.HashData(dtbs);
        // Only the low 24 bits of the digest feed the code, so the value is at most 16777215
        // before the reduction. For example, trailing bytes 0x01 0x86 0xA0 give 100000, which
        // reduces to 0 and is written as "00000".
        uint low = (uint)((digest[29] << 16) | (digest[30] << 8) | digest[31]);
        // The invariant culture and the "D5" format keep the code at exactly five ASCII digits
        // whatever the host locale, so both screens show the same string.
        return (low % 100000).ToString("D5", CultureInfo.InvariantCulture);
    }
}
