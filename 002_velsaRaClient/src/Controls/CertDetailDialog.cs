/*
 * Shows one certificate's identifying fields in a scrollable dialog built from its DER bytes. The
 * constructor sets the style, title and close button. LoadFromDer must then be called to fill the
 * body, and each call replaces the previous content.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using velsaRa.Presentation.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace velsaRa.Client.Controls;

/// <summary>
/// Shows one certificate's fields (subject, issuer, serial, validity, SHA-256 fingerprint) from its DER bytes.
/// </summary>
public sealed partial class CertDetailDialog : ContentDialog
{
    private readonly ILocalizationService _l = App.Services.GetRequiredService<ILocalizationService>();

    public CertDetailDialog()
    {
        Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["DefaultContentDialogStyle"];
        Title = _l.GetString("Certificate_Details");
        CloseButtonText = _l.GetString("Tk_close");
        DefaultButton = ContentDialogButton.Close;
    }

    /// <summary>Fills the dialog from the certificate's DER encoding.</summary>
    public void LoadFromDer(byte[] der)
    {
        // The certificate object is disposed when the method returns, after its fields have been
        // copied into text. Bytes that do not parse make the loader throw before the content is
        // touched.
        using var cert = X509CertificateLoader.LoadCertificate(der);
        var fields = PageLayout.Column(12);
        fields.Children.Add(PageLayout.Field(_l.GetString("SigVerify_Field_Certificate"), cert.Subject));
        fields.Children.Add(PageLayout.Field(_l.GetString("Verify_Field_Issuer"), cert.Issuer));
        fields.Children.Add(PageLayout.Field(_l.GetString("SigVerify_Field_Serial"), cert.SerialNumber));
        fields.Children.Add(PageLayout.Field(_l.GetString("Tk_validity"),
            cert.NotBefore.ToString("yyyy.MM.dd", CultureInfo.InvariantCulture) + " – " +
            cert.NotAfter.ToString("yyyy.MM.dd", CultureInfo.InvariantCulture)));
        // The fingerprint is hashed from the bytes passed in and printed as uppercase hex.
        fields.Children.Add(PageLayout.Field("SHA-256", Convert.ToHexString(SHA256.HashData(der))));
        Content = new ScrollViewer { Content = fields, MaxHeight = 480 };
    }
}
