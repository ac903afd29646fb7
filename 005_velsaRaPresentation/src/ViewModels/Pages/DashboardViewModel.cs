using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>One desktop activity entry on the dashboard.</summary>
public sealed record ActivityRow(string ResultLabel, string RpName, string PushText, string Meta, string CreatedAt, string Kind, string Service);

/// <summary>One device the person signed in from.</summary>
public sealed record DeviceRow(string StatusLabel, string PlatformLabel, string CreatedAt);

/// <summary>
/// The dashboard: greeting from the session, the portal's sign-in figures and devices, the number of
/// valid certificates, and this PC's recent activity.
/// </summary>
public sealed partial class DashboardViewModel : ObservableObject, IDisposable
{
    /// <summary>How many entries the recent-activity list shows.</summary>
    public const int RecentCount = 5;

    private readonly IDashboardService _dashboard;
    private readonly IDesktopActivityLog _log;
    private readonly IWebSessionStore _sessions;
    private readonly PersonExtras _extras;
    private readonly ILocalizationService _l10n;
    private readonly CancellationTokenSource _cts = new();

    public DashboardViewModel(IDashboardService dashboard, IDesktopActivityLog log, IWebSessionStore sessions,
        PersonExtras extras, ILocalizationService l10n)
    {
        _dashboard = dashboard;
        _log = log;
        _sessions = sessions;
        _extras = extras;
        _l10n = l10n;
        var name = _sessions.Current?.FullName;
        DisplayName = string.IsNullOrWhiteSpace(name) ? l10n.GetString("Common_User") : name;
        Initials = PersonTexts.Initials(name);
        Greeting = l10n.GetString("Dashboard_Greeting");
        Subtitle = l10n.GetString("Dashboard_Subtitle");
        StatusBadge = l10n.GetString(DemoMode.IsActive ? "Demo_Badge" : "Profile_Active");
        RefreshLabel = l10n.GetString("Common_Refresh");
        StatsLastLoginLabel = l10n.GetString("Dashboard_Stats_LastLogin");
        StatsLoginsLabel = l10n.GetString("Dashboard_Stats_Logins");
        StatsCertificatesLabel = l10n.GetString("Dashboard_Stats_Certificates");
        ActivitySectionTitle = l10n.GetString("Dashboard_Activity_Title");
        ActivityEmpty = l10n.GetString("Dashboard_Activity_Empty");
        DevicesSectionTitle = l10n.GetString("Dashboard_Devices_Title");
        DevicesEmpty = l10n.GetString("Dashboard_Devices_Empty");
    }

    public string Initials { get; }
    public string Greeting { get; }
    public string DisplayName { get; }
    public string Subtitle { get; }
    public string StatusBadge { get; }
    public string RefreshLabel { get; }
    public string StatsLastLoginLabel { get; }
    public string StatsLoginsLabel { get; }
    public string StatsCertificatesLabel { get; }
    public string ActivitySectionTitle { get; }
    public string ActivityEmpty { get; }
    public string DevicesSectionTitle { get; }
    public string DevicesEmpty { get; }

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsError))] private string _errorMessage = string.Empty;
    [ObservableProperty] private string _displayLastLogin = "—";
    [ObservableProperty] private string _displayLoginCount = "—";
    [ObservableProperty] private string _displayCertCount = "—";

    public bool IsError => ErrorMessage.Length > 0;

    /// <summary>Every entry of the desktop activity log, newest first.</summary>
    public ObservableCollection<ActivityRow> Activity { get; } = [];

    /// <summary>The first <see cref="RecentCount"/> entries of <see cref="Activity"/>.</summary>
    public ObservableCollection<ActivityRow> RecentActivity { get; } = [];

    public ObservableCollection<DeviceRow> Devices { get; } = [];

    [RelayCommand]
    private Task LoadAsync() => RefreshAsync();

    /// <summary>Reads the activity log, then the portal's figures and the certificates together.</summary>
    [RelayCommand]
    private async Task RefreshAsync()
    {
        var ct = _cts.Token;
        IsLoading = true;
        ErrorMessage = string.Empty;
        Activity.Clear();
        RecentActivity.Clear();
        foreach (var entry in _log.Entries)
        {
            var row = new ActivityRow(
                PersonTexts.Label(_l10n, "Activity_Result_", entry.Result), string.Empty, entry.Detail ?? string.Empty,
                PersonTexts.Ref(entry.Id), PersonTexts.Time(entry.CreatedAt), PersonTexts.Label(_l10n, "Activity_Kind_", entry.Type), entry.Source);
            Activity.Add(row);
            if (RecentActivity.Count < RecentCount)
                RecentActivity.Add(row);
        }

        var certificates = _extras.LoadAsync(ct);
        var summary = await _dashboard.GetAsync(ct);
        await certificates;
        if (ct.IsCancellationRequested)
            return;
        DisplayCertCount = _extras.CertificatesLoad == ExtrasLoad.Loaded
            ? _extras.ValidCertificateCount.ToString(CultureInfo.CurrentCulture) : "—";
        if (summary.IsSuccess)
        {
            DisplayLastLogin = summary.Value.LastLoginAt is { } last ? PersonTexts.Time(last) : "—";
            DisplayLoginCount = summary.Value.LoginCount.ToString(CultureInfo.CurrentCulture);
            Devices.Clear();
            foreach (var d in summary.Value.Devices)
                Devices.Add(new DeviceRow(PersonTexts.Label(_l10n, "Dashboard_Device_", d.Status), PersonTexts.Platform(d.Platform), PersonTexts.Time(d.CreatedAt)));
        }
        else
        {
            ErrorMessage = _l10n.GetString("Dashboard_Error_Generic");
        }
        IsLoading = false;
    }

    /// <summary>Ends a pending load; the page calls it on each unload, so it may run more than once.</summary>
    public void Dispose() => _cts.Cancel();
}

/// <summary>Small text helpers the person pages share.</summary>
internal static class PersonTexts
{
    /// <summary>The first letters of the first two names, upper case; "?" without a name.</summary>
    public static string Initials(string? name)
    {
        var letters = (name ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(p => p[0]).ToArray();
        return letters.Length == 0 ? "?" : new string(letters).ToUpperInvariant();
    }

    /// <summary>The text of <c>prefix + code</c>; the raw code when there is none.</summary>
    public static string Label(ILocalizationService l10n, string prefix, string? code)
    {
        if (string.IsNullOrEmpty(code)) return string.Empty;
        var key = prefix + code;
        var text = l10n.GetString(key);
        return text == key ? code : text;
    }

    public static string Time(DateTimeOffset at) => at.ToLocalTime().ToString("yyyy.MM.dd HH:mm", CultureInfo.InvariantCulture);

    public static string Date(DateTimeOffset? at) => at?.ToLocalTime().ToString("yyyy.MM.dd", CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>A short reference for a log entry (the first 8 hex digits of its id).</summary>
    public static string Ref(Guid id) => "#" + id.ToString("N")[..8];

    /// <summary>"windows" → "Windows".</summary>
    public static string Platform(string? platform)
        => string.IsNullOrEmpty(platform) ? string.Empty : char.ToUpperInvariant(platform[0]) + platform[1..];
}
