/*
 * Tests how the verify page's view model turns a validator reply into a verdict, signature cards
 * and a registry link, and how it reports rejected files and verifier failures. ReplyVerifier
 * counts its calls and returns either a given failure or what SignatureVerifyRules.ParseReply
 * makes of a serialized report. The JSON therefore goes through the real parsing before the view
 * model renders it. Page builds the program's full registrations only to obtain real localization,
 * then constructs the view model directly around the chosen verifier. Rows on each card are found
 * by their localized field label.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using velsaRa.Application;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.SignatureVerify;
using velsaRa.Infrastructure;
using velsaRa.Presentation;
using velsaRa.Presentation.Services;
using velsaRa.Presentation.ViewModels.Pages;

namespace velsaRa.Tests.Verify;

/// <summary>Verify a PDF: the page's view model with a verifier that hands back what ParseReply makes of a validator reply.</summary>
public class SignatureVerifyJobTests
{
    private const string DocId = "0f8fad5b-d9cb-469f-a165-70867728950e";
    /// <summary>
    /// The document id sits inside a URI in the PDF bytes. The registry link assertion expects it
    /// to be read from there.
    /// </summary>
    private static readonly byte[] Pdf = Encoding.ASCII.GetBytes($"%PDF-1.7\n<< /URI (https://registry.test/verify/{DocId}) >>\n%%EOF\n");

    /// <summary>
    /// A fully valid baseline: the signature covers the whole document, the chain is trusted and
    /// the certificate status is good. Tests derive variants with `with`.
    /// </summary>
    private static readonly PdfVerifySignature Good = new(
        "valid", [], "Bat Dorj", "", "", "", [], "", "2024-01-02T03:04:05Z", null!,
        CoversWholeDocument: true, ExtendedBySignaturesOnly: null, LaterSignatures: 0, VisibleLaterSignature: null,
        ChainTrusted: true, Chain: ["eID Root CA"],
        Certificate: new("BAT DORJ", "eID CA", "01AB", null, null, null, true, new("good", null)),
        CivilId: "", SignatureLevel: "PAdES-B-T", CertificateLevel: "");

    private sealed class ReplyVerifier(string? reply, VerifyError? fails = null) : IPdfSignatureVerifier
    {
        public int Calls { get; private set; }

        public Task<PdfVerifyOutcome> VerifyAsync(byte[] pdf, string options, CancellationToken ct = default)
        {
            Calls++;
            // A configured failure wins over the reply. Otherwise a null reply is handed to
            // ParseReply as is.
            return Task.FromResult(fails is { } e ? PdfVerifyOutcome.Failure(e) : SignatureVerifyRules.ParseReply(reply));
        }
    }

    private static string Reply(string indication, params PdfVerifySignature[] signatures)
        => JsonSerializer.Serialize(new PdfVerifyReport(indication, signatures));

    /// <summary>The view model as SignatureVerifyPage creates it, over the services AppHost builds.</summary>
    private static (SignatureVerifyViewModel Vm, ILocalizationService L) Page(IPdfSignatureVerifier verifier)
    {
        // Supplies the backend base URL setting read by the registrations below.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["velsaRa:Backend:BaseUrl"] = "http://127.0.0.1:9/",
        }).Build();
        var services = new ServiceCollection()
            .AddApplication()
            .AddInfrastructure(configuration)
            .AddPresentation(configuration)
            .AddSingleton<ILocalizationService, LocalizationService>();
        var l10n = services.BuildServiceProvider().GetRequiredService<ILocalizationService>();
        // The view model is built directly so the test's verifier replaces the registered one.
        return (new SignatureVerifyViewModel(l10n, verifier), l10n);
    }

    /// <summary>
    /// The size defaults to the sample's length, and the loader always hands back the same bytes.
    /// </summary>
    private static Task Check(SignatureVerifyViewModel vm, string name = "contract.pdf", long? size = null)
        => vm.CheckAsync(name, size ?? Pdf.Length, Pdf, _ => Task.FromResult(Pdf));

    /// <summary>
    /// Single fails the test if a card lacks the field row or shows it twice.
    /// </summary>
    private static string Row(SignatureVerifyItem card, ILocalizationService l, string field)
        => card.Rows.Single(r => r.Label == l.GetString("SigVerify_Field_" + field)).Value;

    [Fact]
    public async Task Valid_report_renders_verdict_cards_and_registry_link()
    {
        // The first signature stops short of the end, but only later signatures follow it (one
        // here). It renders as intact with later signatures, formatted with the count 1.
        var first = Good with { CoversWholeDocument = false, ExtendedBySignaturesOnly = true, LaterSignatures = 1 };
        var (vm, l) = Page(new ReplyVerifier(Reply("valid", first, Good with { SignerName = "Sarnai" })));

        await Check(vm);

        Assert.True(vm.IsDone);
        Assert.Equal(l.GetString("SigVerify_Verdict_Valid"), vm.VerdictTitle);
        Assert.Equal("OK", vm.VerdictVariant);
        Assert.Equal(["Bat Dorj", "Sarnai"], vm.Signatures.Select(c => c.Who));
        Assert.All(vm.Signatures, c => Assert.Equal(l.GetString("SigVerify_Cert_Good"), Row(c, l, "Certificate")));
        Assert.Equal(string.Format(CultureInfo.CurrentCulture, l.GetString("SigVerify_Doc_IntactLater_Format"), 1),
            Row(vm.Signatures[0], l, "Document"));
        Assert.Equal(l.GetString("SigVerify_Doc_Intact"), Row(vm.Signatures[1], l, "Document"));
        // The registry link ends with the document id taken from the PDF.
        Assert.Equal("https://ca.velsara.mn/verify/" + DocId, vm.RegistryUrl);
    }

    [Theory]
    [InlineData(false, true, "SigVerify_Verdict_Indeterminate", "SigVerify_Cert_Good", "SigVerify_Doc_Modified")]
    [InlineData(true, false, "SigVerify_Verdict_Indeterminate", "SigVerify_Cert_Untrusted", "SigVerify_Doc_Intact")]
    public async Task Modified_document_and_untrusted_chain_render_as_such(
        bool coversWhole, bool chainTrusted, string verdict, string cert, string doc)
    {
        // When the signature does not cover the whole document and was not extended only by
        // signatures, it reads as modified. When coverage is whole, the extension flag is null and
        // only the untrusted chain changes the certificate row.
        var signature = Good with
        {
            Indication = "indeterminate", CoversWholeDocument = coversWhole,
            ExtendedBySignaturesOnly = coversWhole ? null : false, ChainTrusted = chainTrusted,
        };
        var (vm, l) = Page(new ReplyVerifier(Reply("indeterminate", signature)));

        await Check(vm);

        Assert.Equal(l.GetString(verdict), vm.VerdictTitle);
        var card = Assert.Single(vm.Signatures);
        Assert.Equal(l.GetString(cert), Row(card, l, "Certificate"));
        Assert.Equal(l.GetString(doc), Row(card, l, "Document"));
    }

    [Theory]
    [InlineData("notes.txt", 0L, null, VerifyError.NotPdf)]
    [InlineData("big.pdf", 11L * 1024 * 1024, null, VerifyError.TooLarge)]
    [InlineData("contract.pdf", 0L, VerifyError.Timeout, VerifyError.Timeout)]
    public async Task Rejected_file_and_verifier_timeout_show_their_message(
        string name, long size, VerifyError? verifierFails, VerifyError expected)
    {
        var verifier = new ReplyVerifier(null, verifierFails);
        var (vm, l) = Page(verifier);

        // A size of 0 means the sample's own length. Name and size rejections happen before the
        // verifier is called, which is why Calls stays at 0 for them.
        await Check(vm, name, size == 0 ? null : size);

        Assert.True(vm.IsFailed);
        Assert.Equal(expected, vm.Error);
        var key = VerifyErrors.MessageKey(expected);
        Assert.Equal(l.GetString(key), vm.ErrorText);
        // The error text must be a real translation, not the key.
        Assert.NotEqual(key, vm.ErrorText);
        Assert.Empty(vm.Signatures);
        Assert.False(vm.HasRegistryLink);
        Assert.Equal(verifierFails is null ? 0 : 1, verifier.Calls);
    }
}
