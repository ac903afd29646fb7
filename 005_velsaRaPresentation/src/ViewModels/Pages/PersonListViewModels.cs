/*
 * Provides a base for pages that show one list. The subclass fetches rows as a Result, and the
 * base's LoadAsync command fills Items and sets the loading, failed and empty flags the page binds
 * to. Each derived page turns its service result into row records with Map and builds its display
 * labels from localization keys. Dispose cancels the shared token, after which load results are
 * dropped.
 */
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Certificates;
using velsaRa.Domain.Org;
using velsaRa.Domain.Primitives;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>
/// A page that shows one list loaded on demand: loading, failed and empty states and a refresh.
/// </summary>
public abstract partial class PersonListViewModel<TRow> : ObservableObject, IDisposable
{
    /// <summary>
    /// One source for the page's whole life: it is never replaced, so once Dispose cancels it,
    /// every later load drops its result.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    protected PersonListViewModel(ILocalizationService l10n, string subtitleKey, string emptyKey)
    {
        L10n = l10n;
        // These labels are read once here, in the culture current at construction.
        Subtitle = l10n.GetString(subtitleKey);
        EmptyLabel = l10n.GetString(emptyKey);
        LoadFailedLabel = l10n.GetString("Common_LoadFailedShort");
        RefreshLabel = l10n.GetString("Common_Refresh");
    }

    protected ILocalizationService L10n { get; }

    public string Subtitle { get; }
    public string EmptyLabel { get; }
    public string LoadFailedLabel { get; }
    public string RefreshLabel { get; }

    public ObservableCollection<TRow> Items { get; } = [];

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private bool _isLoadFailed;
    [ObservableProperty] private bool _isEmpty;

    /// <summary>The page runs this when it is shown; the refresh button runs it again.</summary>
    [RelayCommand]
    private async Task LoadAsync()
    {
        var ct = _cts.Token;
        IsLoading = true;
        // Both flags are cleared before fetching so a previous failed or empty state is not shown
        // during the load.
        IsLoadFailed = IsEmpty = false;
        var rows = await FetchAsync(ct);
        // A load that finishes after the page unloaded returns here without touching Items or the
        // flags.
        if (ct.IsCancellationRequested)
            return;
        // Items is cleared only after the fetch, so old rows stay visible while loading; a failure
        // leaves Items empty.
        Items.Clear();
        if (rows.IsSuccess)
            foreach (var row in rows.Value)
                Items.Add(row);
        IsLoadFailed = rows.IsFailure;
        // Empty means a successful fetch with no rows; a failure sets only IsLoadFailed.
        IsEmpty = rows.IsSuccess && Items.Count == 0;
        IsLoading = false;
    }

    protected abstract Task<Result<IEnumerable<TRow>>> FetchAsync(CancellationToken ct);

    /// <summary>
    /// Converts a service result into a row result; the rows function runs only on success, and a
    /// failure keeps its original error.
    /// </summary>
    protected static Result<IEnumerable<TRow>> Map<T>(Result<T> result, Func<T, IEnumerable<TRow>> rows)
        => result.IsSuccess ? Result<IEnumerable<TRow>>.Success(rows(result.Value)) : Result<IEnumerable<TRow>>.Failure(result.Error);

    /// <summary>Ends a pending load; the page calls it on each unload, so it may run more than once.</summary>
    public void Dispose() => _cts.Cancel();
}

/// <summary>The activity page: this PC's own actions while signed in (the desktop activity log).</summary>
public sealed class ActivityViewModel(IDesktopActivityLog log, ILocalizationService l10n)
    : PersonListViewModel<LogRow>(l10n, "Activity_Subtitle", "Dashboard_Activity_Empty")
{
    /// <summary>
    /// Built synchronously from the in-memory log. AUTH and PDF_SIGN entries get their own glyph
    /// and colour variant, and any other type gets a shared fallback. A result of OK gets the OK
    /// variant, and anything else gets Bad.
    /// </summary>
    protected override Task<Result<IEnumerable<LogRow>>> FetchAsync(CancellationToken ct)
        => Task.FromResult(Result<IEnumerable<LogRow>>.Success(log.Entries.Select(e => new LogRow(
            e.Id.ToString(), e.Type, PersonTexts.Label(L10n, "Activity_Kind_", e.Type),
            e.Type switch { "AUTH" => "\uE77B", "PDF_SIGN" => "\uE70F", _ => "\uE81C" },
            e.Type switch { "AUTH" => "Accent", "PDF_SIGN" => "OK", _ => "Idle" },
            PersonTexts.Time(e.CreatedAt), e.Source, e.Detail ?? string.Empty,
            PersonTexts.Label(L10n, "Activity_Result_", e.Result), e.Result == "OK" ? "OK" : "Bad", e.Result)).ToList()));
}

/// <summary>One organization the person represents.</summary>
public sealed record OrgRow(string? Etsi, string Name, OrgRole Role, string RoleLabel);

/// <summary>The organizations page: the organizations the person represents, with the person's role.</summary>
public sealed class OrganizationsViewModel(IOrgService orgs, ILocalizationService l10n)
    : PersonListViewModel<OrgRow>(l10n, "Org_Subtitle", "Org_Empty")
{
    /// <summary>
    /// Asks for organization names in mn when the UI language is Mongolian and in en for every
    /// other culture; each role label key is Org_Role_ plus the role's enum name.
    /// </summary>
    protected override async Task<Result<IEnumerable<OrgRow>>> FetchAsync(CancellationToken ct)
        => Map(await orgs.ListAsync(L10n.Current.TwoLetterISOLanguageName == "mn" ? "mn" : "en", ct),
            list => list.Select(o => new OrgRow(o.Etsi, o.Name, o.Role, L10n.GetString("Org_Role_" + o.Role))).ToList());
}

/// <summary>One of the person's certificates; <see cref="Der"/> opens the details.</summary>
public sealed record CertificateRow(
    string SerialNumber, string TypeLabel, string HolderLabel, string StorageLabel, string Subject, string ValidUntil,
    string StateLabel, string StateVariant, byte[] Der);

/// <summary>The certificates page: the person's certificates as the portal lists them.</summary>
public sealed class CertificatesViewModel(ICitizenCertificateService certificates, ILocalizationService l10n)
    : PersonListViewModel<CertificateRow>(l10n, "Cert_Subtitle", "Cert_Empty")
{
    public string DetailsLabel { get; } = l10n.GetString("Certificate_Details");

    protected override async Task<Result<IEnumerable<CertificateRow>>> FetchAsync(CancellationToken ct)
        => Map(await certificates.ListAsync(ct), list => list.Certificates.Select(Row).ToList());

    /// <summary>
    /// Decoding is best-effort. Invalid base64 leaves der empty. A certificate that does not parse
    /// keeps its bytes but leaves subject and expiry blank. In both cases the row is still shown.
    /// </summary>
    private CertificateRow Row(CitizenCertificate c)
    {
        byte[] der = [];
        string subject = string.Empty, until = string.Empty;
        try
        {
            der = Convert.FromBase64String(c.CertValueB64);
            using var cert = X509CertificateLoader.LoadCertificate(der);
            subject = cert.GetNameInfo(X509NameType.SimpleName, forIssuer: false);
            until = PersonTexts.Date(cert.NotAfter);
        }
        catch (Exception e) when (e is FormatException or CryptographicException)
        {
        }
        // Revoked takes precedence over valid; a certificate that is neither revoked nor valid is
        // shown as expired.
        var (state, variant) = c.IsRevoked ? ("Tk_statusRevoked", "Bad") : c.IsValid ? ("Tk_statusValid", "OK") : ("Tk_statusExpired", "Warn");
        // The holder is the organization's name, or the personal-issuer label when the certificate
        // has no organization.
        return new CertificateRow(c.SerialNumber, PersonTexts.Label(L10n, "Cert_Type_", c.Type),
            c.Organization?.Name ?? L10n.GetString("Tk_personalIssuer"), L10n.GetString(c.IsToken ? "Cert_Storage_Token" : "Cert_Storage_Remote"),
            subject, until, L10n.GetString(state), variant, der);
    }
}
