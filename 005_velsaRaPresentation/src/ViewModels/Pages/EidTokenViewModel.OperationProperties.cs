/*
 * Holds the bindable state for a page of token operations: issuing, testing the PIN, changing it,
 * unblocking and formatting. The MVVM toolkit's source generator turns each private field into a
 * public property that raises change notifications, and that is how a bound view refreshes. The
 * fields fall into three kinds: Can flags that gate actions, IsRunning flags that track progress,
 * and Show flags for visibility. Text fields hold labels, descriptions and result messages.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>EidTokenViewModel class</summary>
public partial class EidTokenViewModel : ObservableObject, IDisposable
{
    #region Issue
    /// <summary>
    /// Marking a nullable string field as NotNull stops the compiler from warning when it is read
    /// as non-null. The field is still null at runtime until something assigns it.
    /// </summary>
    [ObservableProperty] [NotNull] private string? _issueReason;
    [ObservableProperty] private bool _canIssue;
    #endregion

    #region Test
    [ObservableProperty] [NotNull] private string? _testDesc;
    [ObservableProperty] [NotNull] private string? _perSignPinText;
    [ObservableProperty] [NotNull] private string? _testStartLabel;
    [ObservableProperty] private bool _canRunTest;
    [ObservableProperty] private bool _isTestRunning;
    /// <summary>
    /// Success and error messages are kept as separate properties, so the view can bind each one to
    /// its own element.
    /// </summary>
    [ObservableProperty] [NotNull] private string? _testResultOk;
    [ObservableProperty] [NotNull] private string? _testResultError;
    [ObservableProperty] private bool _showPinLocked;
    [ObservableProperty] [NotNull] private string? _pinLockedText;
    #endregion

    #region Change
    [ObservableProperty] private bool _showChangeForm;
    [ObservableProperty] [NotNull] private string? _changeDesc;
    [ObservableProperty] [NotNull] private string? _oldPinLabel;
    [ObservableProperty] [NotNull] private string? _newPinLabel;
    [ObservableProperty] [NotNull] private string? _newPinConfirmLabel;
    [ObservableProperty] [NotNull] private string? _changeStartLabel;
    [ObservableProperty] private bool _canChange;
    [ObservableProperty] private bool _isChangeRunning;
    [ObservableProperty] [NotNull] private string? _changeResultOk;
    [ObservableProperty] [NotNull] private string? _changeResultError;
    #endregion

    #region Unblock
    [ObservableProperty] private bool _showUnblockForm;
    [ObservableProperty] [NotNull] private string? _unblockStartLabel;
    [ObservableProperty] private bool _canUnblock;
    [ObservableProperty] private bool _isUnblockRunning;
    [ObservableProperty] [NotNull] private string? _unblockResultOk;
    [ObservableProperty] [NotNull] private string? _unblockResultError;
    #endregion

    #region Format
    /// <summary>
    /// The format state has two visibility flags: one for the finished message and one for the
    /// choice between keeping the same type and changing it. Each flag goes with the text fields
    /// that follow it.
    /// </summary>
    [ObservableProperty] private bool _showFormatDone;
    [ObservableProperty] [NotNull] private string? _formatDoneText;
    [ObservableProperty] private bool _showChooseType;
    [ObservableProperty] [NotNull] private string? _formatTypeTitle;
    [ObservableProperty] [NotNull] private string? _formatSameType;
    [ObservableProperty] [NotNull] private string? _formatSameTypeDetail;
    [ObservableProperty] [NotNull] private string? _formatChangeType;
    [ObservableProperty] [NotNull] private string? _formatChangeTypeDetail;
    #endregion
}
