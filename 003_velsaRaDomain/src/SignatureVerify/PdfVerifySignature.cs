/*
 * Holds one signature's verification result as read by System.Text.Json, with each positional
 * property bound to a snake_case JSON name. Three derived properties turn the raw indication,
 * problem codes, chain flag and certificate into typed verdicts and statuses. They are recomputed
 * on every read rather than stored.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace velsaRa.Domain.SignatureVerify;

/// <summary>
/// Нэг гарын үсгийг шалгасан хариу.
/// </summary>
public sealed record PdfVerifySignature(
    [property: JsonPropertyName("indication")]
    string Indication,
    [property: JsonPropertyName("problems")]
    IReadOnlyList<string> Problems,
    [property: JsonPropertyName("signer_name")]
    string SignerName,
    [property: JsonPropertyName("claimed_name")]
    string ClaimedName,
    [property: JsonPropertyName("reason")]
    string Reason,
    [property: JsonPropertyName("location")]
    string Location,
    [property: JsonPropertyName("claimed_roles")]
    IReadOnlyList<string> ClaimedRoles,
    [property: JsonPropertyName("claimed_time")]
    string ClaimedTime,
    [property: JsonPropertyName("signing_time")]
    string SigningTime,
    [property: JsonPropertyName("timestamp")]
    PdfVerifyTimestamp Timestamp,
    [property: JsonPropertyName("covers_whole_document")]
    bool CoversWholeDocument,
    [property: JsonPropertyName("extended_by_signatures_only")]
    bool? ExtendedBySignaturesOnly,
    [property: JsonPropertyName("later_signatures")]
    int? LaterSignatures,
    [property: JsonPropertyName("visible_later_signature")]
    bool? VisibleLaterSignature,
    [property: JsonPropertyName("chain_trusted")]
    bool ChainTrusted,
    [property: JsonPropertyName("chain")]
    IReadOnlyList<string> Chain,
    [property: JsonPropertyName("certificate")]
    PdfVerifyCertificate Certificate,
    [property: JsonPropertyName("civil_id")]
    string CivilId,
    [property: JsonPropertyName("signature_level")]
    string SignatureLevel,
    [property: JsonPropertyName("certificate_level")]
    string CertificateLevel)
{
    /// <summary><see cref="Indication"/>-ийн төрөлжүүлсэн төлөв.</summary>
    public VerifyVerdict Verdict => VerifyVerdicts.Parse(Indication);
    // Delegates to VerifyCertStatuses.Of. The result depends on Problems, ChainTrusted and
    // Certificate.Revocation.Status, so a record with no certificate reports Unknown whatever its
    // problems list holds.
    public VerifyCertStatus CertificateStatus => VerifyCertStatuses.Of(this);
    // Passes the whole record to VerifyDocStatus.Of, in the same way CertificateStatus hands
    // itself to VerifyCertStatuses.
    public VerifyDocStatus DocumentStatus => VerifyDocStatus.Of(this);
}
