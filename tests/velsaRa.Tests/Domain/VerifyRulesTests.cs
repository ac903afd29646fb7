/*
 * Tests for SignatureVerifyRules: parsing the verification service's JSON reply into a report,
 * deriving certificate and document status for each signature, prechecking uploads, and pulling
 * registry document ids out of PDF bytes. Sig is a one-signature JSON template; Signature replaces
 * its uppercase placeholders with values from each row, so a row changes only the fields that
 * matter to the rule under test. ParseReply is expected to return either a report or an error, and
 * never both.
 */
using System.Text;
using velsaRa.Domain.SignatureVerify;

namespace velsaRa.Tests.Domain;

public class VerifyRulesTests
{
    /// <summary>
    /// PROBLEMS, COVERS, EXT, TRUSTED and REV stand for raw JSON fragments, not strings;
    /// later_signatures is fixed at 2.
    /// </summary>
    const string Sig = """
        {"indication":"valid","problems":PROBLEMS,"signer_name":"Бат","claimed_name":"","reason":"","location":"",
         "claimed_time":"","signing_time":"2026-03-01T10:00:00Z","timestamp":null,"covers_whole_document":COVERS,
         "extended_by_signatures_only":EXT,"later_signatures":2,"visible_later_signature":null,"chain_trusted":TRUSTED,
         "certificate":{"common_name":"Бат","serial":"01","revocation":REV},"civil_id":"","signature_level":"","certificate_level":""}
        """;

    /// <summary>
    /// The defaults describe a clean signature: no problems, the whole document covered, a trusted
    /// chain and good revocation.
    /// </summary>
    static PdfVerifySignature Signature(string problems = "[]", string covers = "true", string ext = "null", string trusted = "true", string rev = "{\"status\":\"good\"}")
    {
        // Wraps the signature in a top-level reply with a valid indication and a one-element
        // signatures array.
        var json = "{\"indication\":\"valid\",\"signatures\":[" + Sig.Replace("PROBLEMS", problems).Replace("COVERS", covers)
            .Replace("EXT", ext).Replace("TRUSTED", trusted).Replace("REV", rev) + "]}";
        var outcome = SignatureVerifyRules.ParseReply(json);
        Assert.Null(outcome.Error);
        return outcome.Report!.Signatures[0];
    }

    /// <summary>
    /// Expected ranking: revoked wins over expired, and an untrusted chain wins over
    /// revoked_after_signing. With no problems and no revocation data, the status is Unknown.
    /// </summary>
    [Theory]
    [InlineData("[]", "true", "{\"status\":\"good\"}", VerifyCertStatus.Good)]
    [InlineData("[\"expired\",\"revoked\"]", "true", "null", VerifyCertStatus.Revoked)]
    [InlineData("[\"revoked_after_signing\"]", "false", "null", VerifyCertStatus.Untrusted)]
    [InlineData("[\"revoked_after_signing\"]", "true", "null", VerifyCertStatus.RevokedAfterSigning)]
    [InlineData("[]", "true", "null", VerifyCertStatus.Unknown)]
    public void Certificate_status(string problems, string trusted, string rev, VerifyCertStatus status)
        => Assert.Equal(status, Signature(problems: problems, trusted: trusted, rev: rev).CertificateStatus);

    /// <summary>
    /// A signature that covers the whole document is Intact. Otherwise, extended_by_signatures_only
    /// true gives Intact, false gives Modified and null gives Broken. A digest_mismatch problem
    /// gives Broken even when the document is covered.
    /// </summary>
    [Theory]
    [InlineData("[]", "true", "null", VerifyDocState.Intact)]
    [InlineData("[]", "false", "true", VerifyDocState.Intact)]
    [InlineData("[]", "false", "false", VerifyDocState.Modified)]
    [InlineData("[]", "false", "null", VerifyDocState.Broken)]
    [InlineData("[\"digest_mismatch\"]", "true", "null", VerifyDocState.Broken)]
    public void Document_status(string problems, string covers, string ext, VerifyDocState state)
    {
        var doc = Signature(problems: problems, covers: covers, ext: ext).DocumentStatus;
        Assert.Equal((state, 2), (doc.State, doc.LaterSignatures));
    }

    /// <summary>
    /// Null, empty or non-JSON text, a non-object root, a missing indication or signatures field,
    /// and a null signature entry all give Unknown. An error field maps encrypted to NotVerified
    /// and the other codes to the errors of the same name.
    /// </summary>
    [Theory]
    [InlineData(null, VerifyError.Unknown)]
    [InlineData("", VerifyError.Unknown)]
    [InlineData("not json", VerifyError.Unknown)]
    [InlineData("[1]", VerifyError.Unknown)]
    [InlineData("{\"indication\":\"valid\"}", VerifyError.Unknown)]
    [InlineData("{\"signatures\":[]}", VerifyError.Unknown)]
    [InlineData("{\"indication\":\"valid\",\"signatures\":[null]}", VerifyError.Unknown)]
    [InlineData("{\"error\":\"encrypted\"}", VerifyError.NotVerified)]
    [InlineData("{\"error\":\"too_large\"}", VerifyError.TooLarge)]
    [InlineData("{\"error\":\"not_pdf\"}", VerifyError.NotPdf)]
    public void Bad_or_error_replies_give_an_error(string? json, VerifyError error)
    {
        var outcome = SignatureVerifyRules.ParseReply(json);
        Assert.Equal((null, error), (outcome.Report, outcome.Error));
    }

    [Fact]
    public void Good_reply_gives_a_report_with_empty_lists_for_missing_ones()
    {
        // A minimal reply with only indication and covers_whole_document: problems and chain
        // default to empty lists, and certificate status to Unknown.
        var outcome = SignatureVerifyRules.ParseReply("{\"indication\":\"invalid\",\"signatures\":[{\"indication\":\"valid\",\"covers_whole_document\":true}]}");
        var s = outcome.Report!.Signatures.Single();
        Assert.Equal(VerifyVerdict.Invalid, outcome.Report.Verdict);
        Assert.Empty(s.Problems);
        Assert.Empty(s.Chain);
        Assert.Equal(VerifyCertStatus.Unknown, s.CertificateStatus);
        Assert.Equal(VerifyDocState.Intact, s.DocumentStatus.State);
    }

    /// <summary>
    /// A size of zero gives Empty and anything over 10 MiB gives TooLarge, while exactly 10 MiB
    /// passes. The extension is matched without regard to case, and the %PDF header may follow a
    /// UTF-8 byte order mark.
    /// </summary>
    [Theory]
    [InlineData("a.pdf", 0, "%PDF-1.7", VerifyError.Empty)]
    [InlineData("a.pdf", 10 * 1024 * 1024 + 1, "%PDF-1.7", VerifyError.TooLarge)]
    [InlineData("a.txt", 10, "%PDF-1.7", VerifyError.NotPdf)]
    [InlineData("a.PDF", 10, "GIF89a", VerifyError.NotPdf)]
    [InlineData("a.PDF", 10, "\uFEFF%PDF-1.4", null)]
    [InlineData("a.pdf", 10 * 1024 * 1024, "%PDF-2.0", null)]
    public void Precheck(string name, long size, string head, VerifyError? error)
        => Assert.Equal(error, SignatureVerifyRules.Precheck(name, size, Encoding.UTF8.GetBytes(head)));

    [Fact]
    public void Registry_doc_ids_follow_verify_links()
    {
        // Latin-1 keeps one byte per character. The expected ids are lowercased and deduplicated,
        // in order of first appearance; an id followed by an extra hex digit, or text that is not
        // an id, is rejected.
        var pdf = Encoding.Latin1.GetBytes("%PDF-1.7 /URI (https://ca.velsara.mn/verify/0B1C2D3E-0000-4000-8000-00000000000A) " +
            "/verify/0b1c2d3e-0000-4000-8000-00000000000a /verify/0b1c2d3e-0000-4000-8000-00000000000ab /verify/not-an-id " +
            "/verify/11111111-2222-4333-8444-555555555555");
        Assert.Equal(["0b1c2d3e-0000-4000-8000-00000000000a", "11111111-2222-4333-8444-555555555555"], SignatureVerifyRules.RegistryDocIds(pdf));
        Assert.Empty(SignatureVerifyRules.RegistryDocIds("%PDF-1.7"u8.ToArray())!);
    }
}
