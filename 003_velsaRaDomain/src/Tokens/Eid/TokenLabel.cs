using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace velsaRa.Domain.Tokens.Eid;

/// <summary>
/// Turns a name into the label the owner reads on the token.
/// </summary>
public static class TokenLabel
{
    /// <summary>
    /// The label used when there is no usable name.
    /// </summary>
    public const string Fallback = "eID";

    /// <summary>
    /// The largest label, in UTF-8 bytes.
    /// </summary>
    public const int MaxBytes = 32;

    /// <summary>
    /// The middle dot is two UTF-8 bytes, so the prefix takes seven of the 32 bytes.
    /// </summary>
    public const string PersonalPrefix = "eID · ";

    /// <summary>
    /// Upper-casing goes by Mongolian rules, so an initial is the same whatever the server culture.
    /// </summary>
    static readonly CultureInfo Mongolian = CultureInfo.GetCultureInfo("mn-MN");

    /// <summary>
    /// The initials of the surname and the given name, in that order, joined by
    /// a dot after <see cref="PersonalPrefix"/> and fitted to the byte cap.
    /// Pure and deterministic, so it is testable without a token.
    /// </summary>
    /// <remarks>
    /// A single name with an initial still gives a label; with neither the
    /// result is <see cref="Fallback"/>.
    /// </remarks>
    public static string Personal(string? surname, string? givenName)
    {
        // Nameless parts drop out, so "Bat" with no given name gives "eID · B" and no trailing
        // dot.
        var initials = new[] { surname, givenName }.Select(Initial).Where(i => i is not null).ToList();
        return initials.Count == 0
            ? Fallback
            : Fit(PersonalPrefix + string.Join('.', initials));
    }

    /// <summary>The personal label, or <c>null</c> when the name gives no initial at all.</summary>
    public static string Personal(PersonName? name) =>
        name is not null && (Initial(name.Surname) is not null || Initial(name.GivenName) is not null)
            ? Personal(name.Surname, name.GivenName)
            : null;

    /// <summary>
    /// The personal label built from the surname and given name in a
    /// certificate's subject, or <c>null</c> when the certificate is missing,
    /// unreadable or names nobody.
    /// </summary>
    public static string Personal(byte[]? certificateDer)
    {
        // A null or empty array never reaches the certificate constructor.
        if (certificateDer is not { Length: > 0 })
            return null;
        try
        {
            using var certificate = new X509Certificate2(certificateDer);
            string surname = null;
            string givenName = null;
            // The first surname and the first given name of the subject, in
            // display order; multi-valued entries are skipped.
            foreach (var field in certificate.SubjectName.EnumerateRelativeDistinguishedNames(true))
            {
                // A multi-valued entry has no single type to read, so it is passed over.
                if (field.HasMultipleElements)
                    continue;
                switch (field.GetSingleElementType().Value)
                {
                    // The surname attribute type; only its first occurrence counts.
                    case "2.5.4.4" when surname is null:
                        surname = field.GetSingleElementValue();
                        break;
                    // The given-name attribute type; only its first occurrence counts.
                    case "2.5.4.42" when givenName is null:
                        givenName = field.GetSingleElementValue();
                        break;
                }
            }
            // This overload returns null when neither name gives an initial, so a subject with no
            // names never yields the fallback.
            return Personal(new PersonName(surname, givenName));
        }
        catch (CryptographicException)
        {
            // An unreadable certificate counts as naming nobody, so For moves on to the next one.
            return null;
        }
    }

    public static string Organization(string name)
    {
        // A name that is blank after cleaning gives an empty string here, which becomes the
        // fallback.
        var label = Fit(name);
        return label.Length == 0 ? Fallback : label;
    }

    /// <summary>
    /// The label written to a token: the organization's name when the issuer
    /// is an organization, otherwise the personal label from the profile, then
    /// from the first person certificate that gives one, then
    /// <see cref="Fallback"/>.
    /// </summary>
    public static string For(
        TokenIssuer issuer,
        PersonName? profile,
        IEnumerable<byte[]> personCertificates)
    {
        ArgumentNullException.ThrowIfNull(issuer);
        // An organization issuer never falls back to a personal label, even when its name is
        // blank.
        return issuer.Organization is { } organization
            ? Organization(organization.Name)
            : Personal(profile)
                ?? personCertificates.Select(Personal).FirstOrDefault(label => label is not null)
                ?? Fallback;
    }

    /// <summary>
    /// Replaces the issuer with the requested organization only when the issuer
    /// already is an organization with the same ETSI identifier and the
    /// requested name is not empty; otherwise the issuer stays as it is.
    /// </summary>
    public static TokenIssuer LabelIssuer(
        TokenIssuer issuer, TokenOrganization requested)
    {
        ArgumentNullException.ThrowIfNull(issuer);
        // A differing ETSI identifier, a person issuer or an empty name keeps the current issuer,
        // so a request cannot turn one organization into another.
        return issuer.Organization is { } asserted && requested is { } &&
               requested.Etsi == asserted.Etsi && requested.Name.Length > 0
            ? TokenIssuer.For(requested)
            : issuer;
    }

    /// <summary>Public for the tests.</summary>
    /// <remarks>
    /// The first text element of the trimmed name, upper-cased, or <c>null</c>
    /// when the name is missing, blank or does not begin with a letter.
    /// </remarks>
    public static string Initial(string name)
    {
        if (name is null)
            return null;
        // Composing first makes a letter plus a combining mark one code point where a composed
        // form exists.
        var trimmed = name.Normalize(NormalizationForm.FormC).Trim();
        if (trimmed.Length == 0)
            return null;
        // The first text element keeps any combining marks with the base letter.
        var grapheme = new StringInfo(trimmed).SubstringByTextElements(0, 1);
        // Only the base rune is tested for being a letter, so a name starting with a digit or sign
        // gives no initial.
        return Rune.TryGetRuneAt(grapheme, 0, out var first) && Rune.IsLetter(first)
            ? grapheme.ToUpper(Mongolian)
            : null;
    }

    /// <summary>
    /// Normalizes to form C, turns control and format characters into spaces,
    /// trims, then cuts to <see cref="MaxBytes"/> by adding the UTF-8 size of
    /// each text element and stopping before the one that would exceed it.
    /// </summary>
    public static string Fit(string text)
    {
        ArgumentNullException.ThrowIfNull(text);

        var sb = new StringBuilder();
        foreach (var rune in text.Normalize(NormalizationForm.FormC).EnumerateRunes())
        {
            var category = Rune.GetUnicodeCategory(rune);
            // Control and format runes become spaces and are never dropped, so neighbouring words
            // stay apart.
            sb.Append(category is UnicodeCategory.Control or UnicodeCategory.Format
                ? ' '
                : rune.ToString());
        }

        var cleaned = sb.ToString().Trim();

        var result = new StringBuilder();
        var bytes = 0;
        var graphemes = StringInfo.GetTextElementEnumerator(cleaned);

        while (graphemes.MoveNext())
        {
            var grapheme = graphemes.GetTextElement();
            var size = Encoding.UTF8.GetByteCount(grapheme);
            // Whole text elements only: a 3-byte letter with 2 bytes left is left out rather than
            // split.
            if (bytes + size > MaxBytes)
                break;
            result.Append(grapheme);
            bytes += size;
        }

        // Trimmed again because the cut can end just after a space.
        return result.ToString().Trim();
    }
}
