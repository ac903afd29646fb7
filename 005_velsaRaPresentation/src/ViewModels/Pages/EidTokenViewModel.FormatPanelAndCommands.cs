/*
 * Holds the observable state and relay commands for the eID token page's dashboard, sub-forms,
 * revoke pre-check, init confirmation modal and format panel. Commands move the page between
 * sub-forms by setting CurrentView, pick the card slot, expand rows, and start issuing or renewal.
 * Nearly every state change ends in Render(), which redraws the page from shared fields such as
 * _errorText, _result and CurrentView. Each PIN, PUK and organisation field has a change hook that
 * also calls Render(), so on-screen validation follows each keystroke.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application.Classes;
using velsaRa.Application.Interfaces;
using velsaRa.Domain.Utilities;
using velsaRa.Presentation.Models.About;
using velsaRa.Presentation.Models.Login;
using velsaRa.Presentation.Models.Token;
using velsaRa.Presentation.Services.Internal;
using Microsoft.Extensions.DependencyInjection;

namespace velsaRa.Presentation.ViewModels.Pages
{
    /// <summary>eID Token page.</summary>
    public partial class EidTokenViewModel : ObservableObject, IDisposable
    {
        [ObservableProperty] private bool _showRevokeFirst;
        [ObservableProperty] private string _revokeFirstText = "The selected certificate is not available.";

        // ── Revoke pre-check panel ─────────────────────────────────────────────────
        [ObservableProperty] private string _revokeCheckError = "";
        [ObservableProperty] private string _revokeCheckLabel = "Checking certificate validity. Please be patient.";

        // ── Init confirmation modal ────────────────────────────────────────────────
        [ObservableProperty] private bool _isRevokeChecking;
        [ObservableProperty] private bool _showInitConfirm;

        // ── Form-format & label-setup panel ─────────────────────────────────────
        [ObservableProperty] private string _initDesc = "";
        [ObservableProperty] private string _initWarning = "";
        [ObservableProperty] private string _initStartLabel = "";
        [ObservableProperty] private bool _showInitFormPanel;
        [ObservableProperty] private string _tokenTypeLabel = "";
        [ObservableProperty] private bool _showFormatTypeFixed;
        [ObservableProperty] private bool _showFormatOrgPicker;
        [ObservableProperty] private string _formatTypeFixedValue = "";
        [ObservableProperty] private string _labelLabel = "";
        [ObservableProperty] private string _ruleLabelValue = "";
        [ObservableProperty] private string _pinConfirmLabel = "";
        [ObservableProperty] private string _pukLabel = "";
        [ObservableProperty] private string _pukConfirmLabel = "";
        [ObservableProperty] private string _pinRuleText = "";
        [ObservableProperty] private string _mismatchText = "";
        [ObservableProperty] private string _initConfirmLabel = "";
        [ObservableProperty] private bool _canRunInit;
        [ObservableProperty] private bool _isInitRunning;
        [ObservableProperty] private string _initRunningText = "";
        [ObservableProperty] private string _initError = "";
        /// <summary>
        /// These fields start as "********" rather than empty, so StartIssue's empty-password check
        /// passes until the user clears the field. The confirm fields and the init PIN and PUK
        /// fields start empty.
        /// </summary>
        [ObservableProperty] private string _issuePin = "********";
        [ObservableProperty] private string _testPin = "********";
        [ObservableProperty] private string _oldPin = "********";
        [ObservableProperty] private string _newPin = "********";
        [ObservableProperty] private string _newPinConfirm = "";
        [ObservableProperty] private string _unblockPuk = "********";
        [ObservableProperty] private string _unblockPin = "********";
        [ObservableProperty] private string _unblockPinConfirm = "";
        [ObservableProperty] private string _initPin = "";
        [ObservableProperty] private string _initPinConfirm = "";
        [ObservableProperty] private string _initPuk = "";
        [ObservableProperty] private string _initPukConfirm = "";
        /// <summary>
        /// StartIssue reads IsValid on the backing field _selectedIssueOrg directly, not through
        /// the generated property.
        /// </summary>
        [ObservableProperty] private TokenOrgOption _selectedIssueOrg;
        [ObservableProperty] private TokenOrgOption _selectedFormatOrg;

        // ── Async commands (<c>[RelayCommand]</c> generates <c>RefreshCommand</c>, …) ─
        [RelayCommand]
        private async Task RefreshAsync() => await LoadAsync();

        [RelayCommand]
        private void Select(string slot)
        {
            // Any slot other than "test", null included, selects the real card. Render runs first
            // so the new slot shows at once. The task from LoadAsync is discarded, so the command
            // returns before loading finishes.
            _selectedSlot = slot == "test" ? CardTypeSelect.TestCard : CardTypeSelect.RealCard;
            Render();
            _ = LoadAsync();
        }

        [RelayCommand]
        private void ToggleRow(string rowId)
        {
            // At most one row is expanded at a time. With "a" expanded, toggling "a" collapses it
            // to null, while toggling "b" replaces it with "b".
            ExpandedRows = ExpandedRows == rowId ? null : rowId;
            Render();
        }

        /// <summary>
        /// Each hook runs a full Render() on every change, so a typed password re-renders the page
        /// per keystroke.
        /// </summary>
        partial void OnIssuePinChanged(string value) => Render();
        partial void OnTestPinChanged(string value) => Render();
        partial void OnOldPinChanged(string value) => Render();
        partial void OnNewPinChanged(string value) => Render();
        partial void OnNewPinConfirmChanged(string value) => Render();
        partial void OnUnblockPukChanged(string value) => Render();
        partial void OnUnblockPinChanged(string value) => Render();
        partial void OnUnblockPinConfirmChanged(string value) => Render();
        partial void OnInitPinChanged(string value) => Render();
        partial void OnInitPinConfirmChanged(string value) => Render();
        partial void OnInitPukChanged(string value) => Render();
        partial void OnInitPukConfirmChanged(string value) => Render();
        partial void OnSelectedIssueOrgChanged(TokenOrgOption value) => Render();
        partial void OnSelectedFormatOrgChanged(TokenOrgOption value) => Render();

        [RelayCommand]
        private void Open(string action)
        {
            // The last result is cleared before the view switch so a new sub-form shows no old
            // outcome. This also happens for an unknown action, which leaves CurrentView
            // unchanged.
            _result = null;
            switch (action)
            {
                case "issue":
                    // nameof turns the member name into the view key string, for example "Issue".
                    CurrentView = nameof(EidTokenViewModel.Issue);
                    Render();
                    return;
                case "changePin":
                    CurrentView = nameof(EidTokenViewModel.ChangePin);
                    Render();
                    return;
                case "unblock":
                    CurrentView = nameof(EidTokenViewModel.Unblock);
                    Render();
                    return;
                case "revoke":
                    CurrentView = nameof(EidTokenViewModel.Revoke);
                    Render();
                    return;
                case "init":
                    // Init does not set CurrentView or call Render here. StartInit takes over the
                    // whole flow.
                    StartInit();
                    return;
            }
        }

        /// <summary>
        /// Cancel button on every sub-form — back to the dashboard.
        /// </summary>
        [RelayCommand]
        private void Close()
        {
            // Clearing _errorText before Render keeps a stale error from showing when a form is
            // opened again. _result is left as is until Open clears it.
            CurrentView = null;
            _errorText = null;
            Render();
        }

        /// <summary>Confirm button on the init modal — runs <c>RenewToken()</c>.</summary>
        [RelayCommand]
        private void ConfirmRenew()
        {
            // The modal is hidden before RenewToken runs, so the flag is already false when
            // renewal starts.
            ShowInitConfirm = false;
            RenewToken();
        }

        [RelayCommand]
        private void ReloadPersonExtras()
        {
            // Issue org options must be rebuilt before the purpose options, because
            // BuildCertyPurposeOptions is fed the fresh issue list. Only the issue section is
            // re-rendered, not the whole page.
            _issueOrgOptions = BuildOrgOptions(forFormat: false);
            _issueCertyPurposeOptions = BuildCertyPurposeOptions(_issueOrgOptions);
            _formatOrgOptions = BuildOrgOptions(forFormat: true);
            RenderIssueSection();
        }

        // ── Issue form ─────────────────────────────────────────────────────────────

        [RelayCommand]
        private void StartIssue()
        {
            // Error and earlier result details are reset before validation. The checks run in
            // order, so an empty password with an invalid org shows only the password message.
            _errorText = null;
            _resultArgs = null;
            _resultOrgName = null;
            if (string.IsNullOrEmpty(IssuePin))
            {
                _errorText = "Enter the issue password.";
                Render();
            }
            else if (!_selectedIssueOrg.IsValid)
            {
                // The text is stored in _errorText exactly as written.
                _errorText = "BRILENIA_ISSUE_ORG_NOT_SELECTED";
                Render();
            }
            else
            {
                // Issue() runs only when a password is present and the selected issue org is
                // valid.
                Issue();
            }
        }

        /// <summary>Notification modal Continue — runs <c>RenewToken()</c>.</summary>
        [RelayCommand]
        private void ContinueSupersede()
        {
            // It does the same steps in the same order as ConfirmRenew: hide the modal, then
            // renew.
            ShowInitConfirm = false;
            RenewToken();
        }
    }
}
