namespace velsaRa.Domain.SignatureVerify;

/// <summary>Whether the signed revision of the document is unchanged.</summary>
public enum VerifyDocState
{
    /// <summary>The signature covers its revision and nothing but signatures was added after it.</summary>
    Intact,
    /// <summary>The signed revision is intact but content other than signatures was added after it.</summary>
    Modified,
    /// <summary>The signature does not match the document.</summary>
    Broken,
}

/// <summary>The document axis of one signature's result, with the number of signatures added after it.</summary>
public sealed record VerifyDocStatus(VerifyDocState State, int LaterSignatures)
{
    /// <summary>
    /// A "signature_invalid" or "digest_mismatch" problem gives Broken. A signature
    /// covering the whole file is Intact. One followed by later revisions is Intact when the
    /// validator says only signatures were added, Modified when it says otherwise, and Broken
    /// when it cannot tell.
    /// </summary>
    public static VerifyDocStatus Of(PdfVerifySignature signature)
    {
        ArgumentNullException.ThrowIfNull(signature);
        var later = Math.Max(0, signature.LaterSignatures ?? 0);
        var problems = signature.Problems ?? [];
        if (problems.Contains("signature_invalid") || problems.Contains("digest_mismatch"))
            return new(VerifyDocState.Broken, later);
        if (signature.CoversWholeDocument)
            return new(VerifyDocState.Intact, later);
        return signature.ExtendedBySignaturesOnly switch
        {
            true => new(VerifyDocState.Intact, later),
            false => new(VerifyDocState.Modified, later),
            null => new(VerifyDocState.Broken, later),
        };
    }
}

/// <summary>Why a PDF could not be verified.</summary>
public enum VerifyError
{
    /// <summary>The file is empty.</summary>
    Empty,
    /// <summary>The file is larger than the verifier accepts.</summary>
    TooLarge,
    /// <summary>The name does not end in .pdf or the content does not start as a PDF.</summary>
    NotPdf,
    /// <summary>The file could not be read (or changed while it was read).</summary>
    Unreadable,
    /// <summary>The validator could not verify this document.</summary>
    NotVerified,
    /// <summary>The validator (browser runtime) is not available.</summary>
    VerifierUnavailable,
    /// <summary>The validator did not answer in time.</summary>
    Timeout,
    /// <summary>Anything else: a malformed or missing reply, a validator fault.</summary>
    Unknown,
}

public static class VerifyErrors
{
    /// <summary>The localization key of an error's message: <c>SigVerify_Error_</c> and the value's name.</summary>
    public static string MessageKey(VerifyError e) => "SigVerify_Error_" + (Enum.IsDefined(e) ? e : VerifyError.Unknown);
}

/// <summary>The result of one verification: a report, or the error that prevented one.</summary>
public sealed record PdfVerifyOutcome(PdfVerifyReport? Report, VerifyError? Error)
{
    public static PdfVerifyOutcome Success(PdfVerifyReport report) => new(report ?? throw new ArgumentNullException(nameof(report)), null);

    public static PdfVerifyOutcome Failure(VerifyError error) => new(null, error);
}
