using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application.Abstractions;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>
/// The guardian's children, one card each, with loading, failed and empty states.
/// </summary>
public sealed partial class ChildrenViewModel : ObservableObject, IDisposable
{
    private readonly IGuardianService _guardian;
    private readonly ILocalizationService _l10n;
    private readonly CancellationTokenSource _cts = new();

    public ChildrenViewModel(IGuardianService guardian, ILocalizationService l10n)
    {
        _guardian = guardian;
        _l10n = l10n;
        Subtitle = l10n.GetString("Child_Subtitle");
        LoadFailedTitle = l10n.GetString("Child_LoadFailed_Title");
        LoadFailedBody = l10n.GetString("Child_LoadFailed_Body");
        RefreshLabel = l10n.GetString("Common_Refresh");
        EmptyListLabel = l10n.GetString("Child_Empty");
    }

    public string Subtitle { get; }
    public string LoadFailedTitle { get; }
    public string LoadFailedBody { get; }
    public string RefreshLabel { get; }
    public string EmptyListLabel { get; }

    public ObservableCollection<ChildRow> Items { get; } = [];

    [ObservableProperty] private bool _isLoadingList;
    [ObservableProperty] private bool _isLoadFailed;
    [ObservableProperty] private bool _isEmptyList;

    /// <summary>Set when a refresh fails while a list is shown (the list stays); empty otherwise.</summary>
    [ObservableProperty] private string _errorMessage = string.Empty;

    [RelayCommand]
    private async Task LoadListAsync()
    {
        var ct = _cts.Token;
        IsLoadingList = true;
        IsLoadFailed = IsEmptyList = false;
        ErrorMessage = string.Empty;
        var result = await _guardian.ListChildrenAsync(ct);
        if (ct.IsCancellationRequested)
            return;
        if (result.IsSuccess)
        {
            Items.Clear();
            foreach (var c in result.Value)
                Items.Add(new ChildRow(c.Etsi, c.RegNo, c.Name, c.BirthDate,
                    _l10n.GetString(c.Registered ? "Child_Registered" : "Child_NotRegistered"),
                    c.Registered ? "OK" : "Warn", PersonTexts.Date(c.CertNotAfter)));
            IsEmptyList = Items.Count == 0;
        }
        else if (Items.Count > 0)
        {
            ErrorMessage = LoadFailedTitle;
        }
        else
        {
            IsLoadFailed = true;
        }
        IsLoadingList = false;
    }

    [RelayCommand]
    private Task RefreshAsync() => LoadListAsync();

    /// <summary>
    /// The card's revoke action. The portal offers the guardian only the list (no revoke route), so
    /// the command never runs.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRevoke))]
    private void Revoke(ChildRow? row)
    {
    }

    private static bool CanRevoke(ChildRow? row) => false;

    /// <summary>Ends a pending load; the page calls it on each unload, so it may run more than once.</summary>
    public void Dispose() => _cts.Cancel();
}
