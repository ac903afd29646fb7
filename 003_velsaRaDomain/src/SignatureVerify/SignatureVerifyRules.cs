using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace velsaRa.Domain.SignatureVerify;

/// <summary>
/// The local rules around a verification: which picks are rejected before the validator runs,
/// how its reply is read, and what the page shows of times and registry ids.
/// </summary>
public static partial class SignatureVerifyRules
{
    /// <summary>The largest PDF the validator is given (10 MiB).</summary>
    public const long MaxBytes = 10 * 1024 * 1024;

    /// <summary>
    /// Rejects a pick before the file is read: an empty file, one over <see cref="MaxBytes"/>,
    /// a name not ending in ".pdf" (any case), or a head that has no "%PDF-" within its first
    /// 1024 bytes. Null when the file may be verified.
    /// </summary>
    public static VerifyError? Precheck(string fileName, long size, byte[] head)
    {
        if (size <= 0) return VerifyError.Empty;
        if (size > MaxBytes) return VerifyError.TooLarge;
        if (!(fileName ?? string.Empty).Trim().EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) return VerifyError.NotPdf;
        var window = (head ?? []).AsSpan(0, Math.Min(head?.Length ?? 0, 1024));
        return window.IndexOf("%PDF-"u8) < 0 ? VerifyError.NotPdf : null;
    }

    /// <summary>
    /// The registry document ids the PDF carries: each UUID that follows "/verify/" (the link of
    /// the verify page), distinct, in order of appearance, lower-cased. Empty when there is none.
    /// </summary>
    public static IReadOnlyList<string>? RegistryDocIds(byte[] pdf)
    {
        if (pdf is null) return null;
        var text = Encoding.Latin1.GetString(pdf);
        return VerifyLink().Matches(text).Select(m => m.Groups[1].Value.ToLowerInvariant()).Distinct().ToList();
    }

    [GeneratedRegex(@"/verify/([0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12})(?![0-9A-Fa-f])")]
    private static partial Regex VerifyLink();

    /// <summary>
    /// A report time (ISO 8601) as local "yyyy.MM.dd HH:mm:ss"; a time without an offset is read
    /// as UTC. Empty for a missing time; text that is no time is shown trimmed, as given.
    /// </summary>
    public static string FormatTime(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return string.Empty;
        return DateTimeOffset.TryParse(raw.Trim(), CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out var at)
            ? at.ToLocalTime().ToString("yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture)
            : raw.Trim();
    }

    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = false };

    /// <summary>
    /// Reads the validator's reply (the <c>result</c> string of its message): a report object
    /// (<see cref="PdfVerifyReport"/> field names) gives the report; an object with an
    /// <c>error</c> string gives <see cref="VerifyError.NotVerified"/>, or
    /// <see cref="VerifyError.TooLarge"/> for "too_large" and <see cref="VerifyError.NotPdf"/> for
    /// "not_pdf"; no reply, non-JSON, or a report without an indication or a signature list gives
    /// <see cref="VerifyError.Unknown"/>. Missing lists in a signature read as empty.
    /// </summary>
    public static PdfVerifyOutcome ParseReply(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return PdfVerifyOutcome.Failure(VerifyError.Unknown);
        try
        {
            using (var doc = JsonDocument.Parse(json))
            {
                var root = doc.RootElement;
                if (root.ValueKind != JsonValueKind.Object) return PdfVerifyOutcome.Failure(VerifyError.Unknown);
                if (root.TryGetProperty("error", out var error) && error.ValueKind == JsonValueKind.String)
                {
                    return PdfVerifyOutcome.Failure(error.GetString() switch
                    {
                        "too_large" => VerifyError.TooLarge,
                        "not_pdf" => VerifyError.NotPdf,
                        _ => VerifyError.NotVerified,
                    });
                }
            }

            var report = JsonSerializer.Deserialize<PdfVerifyReport>(json, Json);
            if (report is not { Indication: not null, Signatures: not null } || report.Signatures.Any(s => s is null))
                return PdfVerifyOutcome.Failure(VerifyError.Unknown);
            return PdfVerifyOutcome.Success(report with
            {
                Signatures = report.Signatures.Select(s => s with
                {
                    Problems = s.Problems ?? [],
                    ClaimedRoles = s.ClaimedRoles ?? [],
                    Chain = s.Chain ?? [],
                }).ToList(),
            });
        }
        catch (JsonException)
        {
            return PdfVerifyOutcome.Failure(VerifyError.Unknown);
        }
    }
}
