/*
 * Holds bindable view state as private fields. The CommunityToolkit source generator turns each
 * [ObservableProperty] field into a public property named without the underscore and capitalized,
 * so _showRenewConfirm becomes ShowRenewConfirm. That property raises PropertyChanging and
 * PropertyChanged only when the new value differs from the old one, and bound views update from
 * that event. The class must stay partial so the generated members can join it.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace velsaRa.Presentation.ViewModels.Pages;

public partial class EidTokenViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Set the generated CodeMatchHint property rather than this field. Writing the field directly
    /// skips change notification, and bindings keep showing the stale value.
    /// </summary>
    [ObservableProperty] private string _codeMatchHint;

    /// <summary>
    /// None of these fields is initialized, so each bool starts false and each string starts null
    /// until it is assigned.
    /// </summary>
    [ObservableProperty] private bool   _showRenewConfirm;
    [ObservableProperty] private string _renewConfirmMessage;
    [ObservableProperty] private string _validCertStateText;
    [ObservableProperty] private string _renewConfirmLabel;

    [ObservableProperty] private bool   _showIssueDisabled;
    [ObservableProperty] private string _issueDisabledText;

    [ObservableProperty] private bool   _showWriteRetry;
    [ObservableProperty] private string _writeFailedText;
    [ObservableProperty] private string _pendingOrgText;
    [ObservableProperty] private string _rewriteLabel;

    [ObservableProperty] private string _writeRetryReason;

    /// <summary>
    /// The generated property is CanRewrite. Renaming this field renames that property and breaks
    /// any binding that uses the old name.
    /// </summary>
    [ObservableProperty] private bool _canRewrite;

    [ObservableProperty] private bool   _showIssueForm;
    [ObservableProperty] private string _issueFailedText;
    [ObservableProperty] private string _keyKeptRetryText;

    [ObservableProperty] private bool   _showOrgPicker;
    [ObservableProperty] private bool   _showOrgLoading;
    [ObservableProperty] private string _orgLoadingText;
    [ObservableProperty] private string _organizationLabel;

    [ObservableProperty] private bool   _showScopeLocked;
    [ObservableProperty] private string _scopeLockedValue;
    [ObservableProperty] private string _scopeLockedHint;
    [ObservableProperty] private string _scopeError;

    [ObservableProperty] private bool _showScopeRefresh;

    [ObservableProperty] private bool   _showChangeSummary;
    [ObservableProperty] private bool   _showWillRevoke;
    [ObservableProperty] private string _willRevokeLabel;
    [ObservableProperty] private string _willRevokeIssuer;
    [ObservableProperty] private string _willRevokeLines;
    [ObservableProperty] private string _willIssueLabel;
    [ObservableProperty] private string _willIssueIssuer;
    [ObservableProperty] private string _willIssueLines;
    [ObservableProperty] private string _issueRevokeWarning;
    /// <summary>
    /// The generated property is IssueButtonLabel, and it raises change notification like the
    /// others.
    /// </summary>
    [ObservableProperty] private string _issueButtonLabel;
}
