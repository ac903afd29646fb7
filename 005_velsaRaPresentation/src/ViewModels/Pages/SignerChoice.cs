using CommunityToolkit.Mvvm.ComponentModel;

namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>Kind of signer chosen for a batch.</summary>
public enum SignerKind
{
    Personal,
    Organization,
    /// <summary>
    /// Key and Glyph treat Token as their fallback arm, so any kind not listed here is keyed and
    /// drawn as a token.
    /// </summary>
    Token
}

/// <summary>One signer option: personal certificate or an organization slot.</summary>
public sealed partial class SignerChoice(SignerKind kind, string title, string detail)
    : ObservableObject
{
    /// <summary>
    /// The generated IsSelected property raises change notifications when the selection flips.
    /// </summary>
    [ObservableProperty] private bool _isSelected;

    public SignerKind Kind { get; } = kind;
    public string Title { get; } = title;
    public string Detail { get; } = detail;

    /// <summary>Subject organization ETSI id for organization signers.</summary>
    public string? OrgEtsi { get; init; }

    /// <summary>Organization role/title text from the certificate, for context.</summary>
    public string? ClaimedRole { get; init; }

    /// <summary>Token card serial for token signers; <c>null</c> for personal/org.</summary>
    public string? TokenSerial { get; init; }

    /// <summary>Organization display name.</summary>
    public string OrgName { get; init; } = string.Empty;

    /// <summary>State text for organization signers; empty for others.</summary>
    public string StateText { get; init; } = string.Empty;
    public string StateVariant { get; init; } = "Idle";

    /// <summary>Tint for the signer picker header.</summary>
    public string Tint { get; init; } = "Accent";

    /// <summary>Key for team grouping/matching.</summary>
    public string Key => Kind switch
    {
        SignerKind.Personal => "p",
        SignerKind.Organization => "o:" + OrgEtsi,
        _ => "t:" + TokenSerial
    };

    /// <summary>Glyph for row/picker header.</summary>
    public string Glyph => Kind switch
    {
        SignerKind.Personal => "\uE77B",
        SignerKind.Organization => "\uE731",
        _ => TokenSerial is null ? "\uE8D7" : IsOrgToken ? "\uE731" : "\uE77B",
    };

    /// <summary>True when the connected token carries an organization key
    /// (sign attributed to the org), false for a personal token.</summary>
    public bool IsOrgToken { get; init; }
    /// <summary>
    /// False for the empty default, so signers created without StateText report no state.
    /// </summary>
    public bool HasState => StateText.Length > 0;

    /// <summary>
    /// String conversions and untemplated display show the Title.
    /// </summary>
    public override string ToString() => Title;
}
