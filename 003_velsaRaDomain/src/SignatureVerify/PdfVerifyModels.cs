/*
 * Records that bind the snake_case JSON of a PDF signature check to C# properties through
 * JsonPropertyName. The report holds a raw indication string, from which its verdict is derived.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace velsaRa.Domain.SignatureVerify;

/// <summary>
/// Verify report.
/// </summary>
public sealed record PdfVerifyReport(
    [property: JsonPropertyName("indication")] string Indication,
    [property: JsonPropertyName("signatures")] IReadOnlyList<PdfVerifySignature> Signatures)
{
    /// <summary>
    /// Parsed from Indication on every read rather than stored, so it always follows the current
    /// string.
    /// </summary>
    public VerifyVerdict Verdict => VerifyVerdicts.Parse(Indication);
}

/// <summary>
/// Time is kept as the raw string, with no date parsing.
/// </summary>
public sealed record PdfVerifyTimestamp(
    [property: JsonPropertyName("time")] string Time,
    [property: JsonPropertyName("serial")] string Serial,
    [property: JsonPropertyName("tsa")] string Tsa,
    [property: JsonPropertyName("trusted")] bool Trusted);

/// <summary>
/// RevokedAt is nullable and can be absent when no revocation time is given.
/// </summary>
public sealed record PdfVerifyRevocation(
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("revoked_at")] string? RevokedAt);

/// <summary>
/// Every field is nullable. IssuedByEid is bool? so an absent value stays distinct from false.
/// </summary>
public sealed record PdfVerifyCertificate(
    [property: JsonPropertyName("common_name")] string? CommonName,
    [property: JsonPropertyName("issuer")] string? Issuer,
    [property: JsonPropertyName("serial")] string? Serial,
    [property: JsonPropertyName("not_before")] string? NotBefore,
    [property: JsonPropertyName("not_after")] string? NotAfter,
    [property: JsonPropertyName("usage")] string? Usage,
    [property: JsonPropertyName("issued_by_eid")] bool? IssuedByEid,
    [property: JsonPropertyName("revocation")] PdfVerifyRevocation? Revocation);
