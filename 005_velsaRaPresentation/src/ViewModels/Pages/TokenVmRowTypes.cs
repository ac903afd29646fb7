namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>Row in the certificates list.</summary>
public sealed record TokenCertRow(
    string Role,
    string Title,
    string Glyph,
    string Dates,
    string Serial,
    string PillText,
    string PillVariant,
    bool Expanded,
    bool HasCert,
    string Holder,
    string KeyText,
    string ObjectId,
    string SubjectDn,
    string IssuerDn);

/// <summary>Issuance progress row.</summary>
public sealed record IssueStepRow(string Text, string Glyph, string Variant, bool Running, bool Current);

/// <summary>Organization option shown by its label.</summary>
public sealed record TokenOrgOption(string Etsi, string Name, string Label)
{
    /// <summary>
    /// Returns Label so a picker or list that falls back to ToString shows the organization label
    /// instead of the record's generated member listing.
    /// </summary>
    public override string ToString() => Label;
}
