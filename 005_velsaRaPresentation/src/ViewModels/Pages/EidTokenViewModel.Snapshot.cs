/*
 * Keeps the token page's state: the latest token snapshot, the CA-side citizen certificates, the
 * organizations the person can represent, a progress state per action, the PIN and PUK entry
 * fields, and many observable text properties. RefreshAsync starts the certificate and
 * organization loads, which run only when a web session exists, and then awaits a fresh token
 * snapshot. Each async result is handed back through _ui.Post before any shared field is touched,
 * and then Render is called. Changes to the entry fields, the organization pickers, the tab and
 * the culture also call Render. Current, TabEntries, TokenOf and RevokedSerials are computed from
 * this state on each read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Certificates;
using velsaRa.Domain.Org;
using velsaRa.Domain.Tokens.Eid;
using velsaRa.Presentation.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace velsaRa.Presentation.ViewModels.Pages
{
    public partial class EidTokenViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Starts as EidTokenSnapshot.Empty, so Current, TabEntries and TokenOf work before the
        /// first refresh. It is replaced only inside callbacks posted to the UI dispatcher.
        /// </summary>
        private EidTokenSnapshot _snapshot = EidTokenSnapshot.Empty;
        /// <summary>
        /// Only trusted while _certsLoad is Loaded. A failed load leaves the previous list here,
        /// which is why RevokedSerials checks the load state first.
        /// </summary>
        private IReadOnlyList<CitizenCertificate> _caCertificates = Array.Empty<CitizenCertificate>();
        /// <summary>
        /// Filled from the org service with duplicate and blank Etsi values removed.
        /// RebuildOrgOptions adds these to OrgOptions after the personal entry.
        /// </summary>
        private IReadOnlyList<TokenOrganization> _representable = Array.Empty<TokenOrganization>();
        /// <summary>
        /// Uses ordinal comparison, so keys that differ only in letter case count as different
        /// entries.
        /// </summary>
        private readonly HashSet<string> _expandedRoles = new(StringComparer.Ordinal);

        /// <summary>
        /// Each action has its own state field, so the progress of one action does not reset
        /// another. All start Idle.
        /// </summary>
        private ActionState _initState = ActionState.Idle;
        private TokenIssuer _issuingFor = TokenIssuer.Personal;
        private IssueState _issueState = IssueState.Idle;
        private ActionState _testState = ActionState.Idle;
        private ActionState _changeState = ActionState.Idle;
        private ActionState _unblockState = ActionState.Idle;

        /// <summary>
        /// Each of these twelve generated properties calls its matching OnXChanged hook below. The
        /// hook runs only when the value actually changes.
        /// </summary>
        [ObservableProperty] private string _issuePin = string.Empty;
        [ObservableProperty] private string _testPin = string.Empty;
        [ObservableProperty] private string _oldPin = string.Empty;
        [ObservableProperty] private string _newPin = string.Empty;
        [ObservableProperty] private string _newPinConfirm = string.Empty;
        [ObservableProperty] private string _unblockPuk = string.Empty;
        [ObservableProperty] private string _unblockPin = string.Empty;
        [ObservableProperty] private string _unblockPinConfirm = string.Empty;
        [ObservableProperty] private string _initPin = string.Empty;
        [ObservableProperty] private string _initPinConfirm = string.Empty;
        [ObservableProperty] private string _initPuk = string.Empty;
        [ObservableProperty] private string _initPukConfirm = string.Empty;

        /// <summary>
        /// Render runs on every edit, so anything it derives from the typed values is recomputed on
        /// each keystroke.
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
        /// <summary>
        /// The two organization pickers also re-render. RebuildOrgOptions assigns both, so a
        /// rebuild that changes a selection triggers these hooks as well.
        /// </summary>
        partial void OnSelectedIssueOrgChanged(TokenOrgOption? value) => Render();
        partial void OnSelectedFormatOrgChanged(TokenOrgOption? value) => Render();

        /// <summary>
        /// The collections are get-only and changed in place, so bound views keep the same
        /// instances. For example, OrgOptions is cleared and refilled rather than replaced.
        /// </summary>
        public ObservableCollection<TokenCardRow> Cards { get; } = new();
        public ObservableCollection<TokenCardRow> ForeignCards { get; } = new();
        public ObservableCollection<TokenCertRow> CertRows { get; } = new();
        public ObservableCollection<IssueStepRow> IssueSteps { get; } = new();
        public ObservableCollection<TokenOrgOption> OrgOptions { get; } = new();

        /// <summary>
        /// All of these are generated observable properties. In this part only ErrorText is
        /// assigned, in RefreshTokensAsync; the rest are set elsewhere.
        /// </summary>
        [ObservableProperty] private string _title = string.Empty;
        [ObservableProperty] private string _subtitle = string.Empty;
        [ObservableProperty] private string _refreshLabel = string.Empty;
        [ObservableProperty] private string _errorText = string.Empty;
        [ObservableProperty] private string _notBundledText = string.Empty;
        [ObservableProperty] private string _noTokenText = string.Empty;
        [ObservableProperty] private string _unrecognizedText = string.Empty;
        [ObservableProperty] private string _foreignInfoText = string.Empty;
        [ObservableProperty] private string _foreignSerialValue = string.Empty;
        [ObservableProperty] private string _foreignManufacturerValue = string.Empty;
        [ObservableProperty] private string _foreignCertsText = string.Empty;
        [ObservableProperty] private string _serialLabel = string.Empty;
        [ObservableProperty] private string _serialValue = string.Empty;
        [ObservableProperty] private string _manufacturerLabel = string.Empty;
        [ObservableProperty] private string _manufacturerValue = string.Empty;
        [ObservableProperty] private string _issuedOrgLabel = string.Empty;
        [ObservableProperty] private string _issuedOrgValue = string.Empty;
        [ObservableProperty] private string _orgCheckedOnSignText = string.Empty;
        [ObservableProperty] private string _retriesText = string.Empty;
        [ObservableProperty] private string _notInitializedText = string.Empty;
        [ObservableProperty] private string _certsHeading = string.Empty;
        [ObservableProperty] private string _noObjectsText = string.Empty;
        [ObservableProperty] private string _otherObjectsText = string.Empty;
        [ObservableProperty] private string _finishWriteLabel = string.Empty;
        [ObservableProperty] private string _pendingWriteText = string.Empty;
        [ObservableProperty] private string _certActionLabel = string.Empty;
        [ObservableProperty] private string _certActionReason = string.Empty;
        [ObservableProperty] private string _testActionLabel = string.Empty;
        [ObservableProperty] private string _testActionReason = string.Empty;
        [ObservableProperty] private string _pinActionLabel = string.Empty;
        [ObservableProperty] private string _pinActionReason = string.Empty;
        [ObservableProperty] private string _formatActionLabel = string.Empty;
        [ObservableProperty] private string _sheetTitle = string.Empty;
        [ObservableProperty] private string _closeLabel = string.Empty;
        [ObservableProperty] private string _cancelLabel = string.Empty;
        [ObservableProperty] private string _backLabel = string.Empty;
        [ObservableProperty] private string _tokenGoneText = string.Empty;
        [ObservableProperty] private string _pinLabel = string.Empty;
        [ObservableProperty] private string _issuedText = string.Empty;
        [ObservableProperty] private string _issuedOrgText = string.Empty;
        [ObservableProperty] private string _validityLabel = string.Empty;
        [ObservableProperty] private string _validityText = string.Empty;
        [ObservableProperty] private string _testAfterIssueText = string.Empty;
        [ObservableProperty] private string _stepCounterText = string.Empty;
        [ObservableProperty] private string _approveOnPhoneText = string.Empty;
        [ObservableProperty] private string _approveIssueText = string.Empty;
        [ObservableProperty] private string _supersedeText = string.Empty;
        [ObservableProperty] private string _supersedeContinueLabel = string.Empty;
        [ObservableProperty] private string _codeLabel = string.Empty;
        [ObservableProperty] private string _verificationCode = string.Empty;
        [ObservableProperty] private string _codeMatchHint = string.Empty;
        [ObservableProperty] private string _renewConfirmMessage = string.Empty;
        [ObservableProperty] private string _validCertStateText = string.Empty;
        [ObservableProperty] private string _renewConfirmLabel = string.Empty;
        [ObservableProperty] private string _issueDisabledText = string.Empty;
        [ObservableProperty] private string _writeFailedText = string.Empty;
        [ObservableProperty] private string _pendingOrgText = string.Empty;
        [ObservableProperty] private string _rewriteLabel = string.Empty;
        [ObservableProperty] private string _writeRetryReason = string.Empty;
        [ObservableProperty] private string _issueFailedText = string.Empty;
        [ObservableProperty] private string _keyKeptRetryText = string.Empty;
        [ObservableProperty] private string _orgLoadingText = string.Empty;
        [ObservableProperty] private string _organizationLabel = string.Empty;
        [ObservableProperty] private string _scopeLockedValue = string.Empty;
        [ObservableProperty] private string _scopeLockedHint = string.Empty;
        [ObservableProperty] private string _scopeError = string.Empty;
        [ObservableProperty] private string _willRevokeLabel = string.Empty;
        [ObservableProperty] private string _willRevokeIssuer = string.Empty;
        [ObservableProperty] private string _willRevokeLines = string.Empty;
        [ObservableProperty] private string _willIssueLabel = string.Empty;
        [ObservableProperty] private string _willIssueIssuer = string.Empty;
        [ObservableProperty] private string _willIssueLines = string.Empty;
        [ObservableProperty] private string _issueRevokeWarning = string.Empty;
        [ObservableProperty] private string _issueButtonLabel = string.Empty;
        [ObservableProperty] private string _issueReason = string.Empty;
        [ObservableProperty] private string _testDesc = string.Empty;
        [ObservableProperty] private string _perSignPinText = string.Empty;
        [ObservableProperty] private string _testStartLabel = string.Empty;
        [ObservableProperty] private string _testResultOk = string.Empty;
        [ObservableProperty] private string _testResultError = string.Empty;
        [ObservableProperty] private string _pinLockedText = string.Empty;
        [ObservableProperty] private string _changeDesc = string.Empty;
        [ObservableProperty] private string _oldPinLabel = string.Empty;
        [ObservableProperty] private string _newPinLabel = string.Empty;
        [ObservableProperty] private string _newPinConfirmLabel = string.Empty;
        [ObservableProperty] private string _changeStartLabel = string.Empty;
        [ObservableProperty] private string _changeResultOk = string.Empty;
        [ObservableProperty] private string _changeResultError = string.Empty;
        [ObservableProperty] private string _unblockStartLabel = string.Empty;
        [ObservableProperty] private string _unblockResultOk = string.Empty;
        [ObservableProperty] private string _unblockResultError = string.Empty;
        [ObservableProperty] private string _formatDoneText = string.Empty;
        [ObservableProperty] private string _formatTypeTitle = string.Empty;
        [ObservableProperty] private string _formatSameType = string.Empty;
        [ObservableProperty] private string _formatSameTypeDetail = string.Empty;
        [ObservableProperty] private string _formatChangeType = string.Empty;
        [ObservableProperty] private string _formatChangeTypeDetail = string.Empty;
        [ObservableProperty] private string _revokeFirstText = string.Empty;
        [ObservableProperty] private string _revokeCheckError = string.Empty;
        [ObservableProperty] private string _revokeCheckLabel = string.Empty;
        [ObservableProperty] private string _initDesc = string.Empty;
        [ObservableProperty] private string _initWarning = string.Empty;
        [ObservableProperty] private string _initStartLabel = string.Empty;
        [ObservableProperty] private string _tokenTypeLabel = string.Empty;
        [ObservableProperty] private string _formatTypeFixedValue = string.Empty;
        [ObservableProperty] private string _labelLabel = string.Empty;
        [ObservableProperty] private string _ruleLabelValue = string.Empty;
        [ObservableProperty] private string _pinConfirmLabel = string.Empty;
        [ObservableProperty] private string _pukLabel = string.Empty;
        [ObservableProperty] private string _pukConfirmLabel = string.Empty;
        [ObservableProperty] private string _pinRuleText = string.Empty;
        [ObservableProperty] private string _mismatchText = string.Empty;
        [ObservableProperty] private string _initConfirmLabel = string.Empty;
        [ObservableProperty] private string _initRunningText = string.Empty;
        [ObservableProperty] private string _initError = string.Empty;

        /// <summary>
        /// The optional now lets a caller supply the clock; without it DateTimeOffset.UtcNow is
        /// used. The same function goes to TokenIssuanceFlow, so both read one time source.
        /// </summary>
        public EidTokenViewModel(
            IEidTokenService tokens,
            ITokenEnrollmentService enrollment,
            ITokenRecordStore records,
            ICitizenCertificateService certs,
            IOrgService orgs,
            IWebSessionStore sessions,
            ILocalizationService l10n,
            IUiDispatcher ui,
            Func<DateTimeOffset>? now = null)
        {
            _tokens = tokens;
            _enrollment = enrollment;
            _records = records;
            _certs = certs;
            _orgs = orgs;
            _sessions = sessions;
            _l10n = l10n;
            _ui = ui;
            _now = now ?? (() => DateTimeOffset.UtcNow);
            // The flow receives the same token, enrollment and record services, so it acts on the
            // same stores as this view model.
            _flow = new TokenIssuanceFlow(tokens, enrollment, records, _now);
            // The handler does not call Render directly; it posts Render to the UI dispatcher. It
            // is kept in a field so that Dispose can detach this exact delegate instance.
            _onCultureChanged = (_, _) => _ui.Post(Render);
            _l10n.CultureChanged += _onCultureChanged;
            // The first render runs with the empty snapshot and empty lists, before any refresh
            // has happened.
            Render();
        }

        /// <summary>
        /// Detaching the culture handler stops the localization service from calling back into a
        /// disposed view model. The issuance source is cancelled, disposed and set to null, so
        /// calling Dispose a second time skips the null-conditional calls.
        /// </summary>
        public void Dispose()
        {
            _l10n.CultureChanged -= _onCultureChanged;
            _issueCts?.Cancel();
            _issueCts?.Dispose();
            _issueCts = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting the same value does nothing. A real switch changes which entries TabEntries
        /// keeps, by their IsForeign flag, and re-renders.
        /// </summary>
        public bool ForeignTab
        {
            get => _foreignTab;
            set
            {
                if (_foreignTab == value) return;
                _foreignTab = value;
                Render();
            }
        }

        /// <summary>
        /// The toolkit generates an async RefreshCommand from this method.
        /// </summary>
        [RelayCommand]
        public async Task RefreshAsync()
        {
            // The person extras are started without awaiting them, while the token snapshot is
            // awaited. When RefreshAsync finishes, certificates and organizations may still be
            // loading.
            LoadPersonExtras();
            await RefreshTokensAsync().ConfigureAwait(false);
        }

        private async Task RefreshTokensAsync()
        {
            // With no token service available, the snapshot is reset to Empty on the UI thread and
            // no loading state is shown.
            if (!_tokens.IsAvailable)
            {
                _ui.Post(() =>
                {
                    _snapshot = EidTokenSnapshot.Empty;
                    Render();
                });
                return;
            }

            // Because of ConfigureAwait(false), code after the await may run off the UI thread.
            // That is why IsLoading and the snapshot change only inside posted callbacks.
            _ui.Post(() => IsLoading = true);
            string? error = null;
            EidTokenSnapshot snap;
            try
            {
                snap = await _tokens.SnapshotAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is EidTokenException or IOException or InvalidOperationException or Win32Exception or DllNotFoundException or BadImageFormatException)
            {
                snap = EidTokenSnapshot.Empty;
                // Token errors get a localized text from TokenMessages; the other listed
                // exceptions show their raw Message.
                error = ex is EidTokenException ete ? TokenMessages.Message(_l10n, ete) : ex.Message;
            }

            // After a successful snapshot, error is null, so this post also clears any earlier
            // ErrorText.
            _ui.Post(() =>
            {
                _snapshot = snap;
                ErrorText = error ?? string.Empty;
                IsLoading = false;
                Render();
            });
        }

        private void LoadPersonExtras()
        {
            // Without a current web session, both loads are marked Failed and neither service is
            // called.
            if (_sessions.Current is null)
            {
                _ui.Post(() => { _certsLoad = Load.Failed; _orgsLoad = Load.Failed; Render(); });
                return;
            }
            // Both loads are marked Loading before their tasks start, so Render sees the pending
            // state.
            _ui.Post(() => { _certsLoad = Load.Loading; _orgsLoad = Load.Loading; Render(); });
            // The two loads run at the same time, and their tasks are discarded. Each posts its
            // own result, so it does not matter which one finishes first.
            _ = LoadCertificatesAsync();
            _ = LoadOrganizationsAsync();
        }

        private async Task LoadCertificatesAsync()
        {
            // On failure the old _caCertificates stay in place, but _certsLoad becomes Failed.
            // RevokedSerials then returns null instead of using the stale list.
            var result = await _certs.ListAsync().ConfigureAwait(false);
            _ui.Post(() =>
            {
                if (result.IsSuccess)
                {
                    _caCertificates = result.Value.Certificates;
                    _certsLoad = Load.Loaded;
                }
                else
                {
                    _certsLoad = Load.Failed;
                }
                Render();
            });
        }

        private async Task LoadOrganizationsAsync()
        {
            // Only Mongolian is passed through; every other culture asks for English. For example,
            // a current culture of de-DE sends "en".
            string lang = _l10n.Current.TwoLetterISOLanguageName == "mn" ? "mn" : "en";
            var result = await _orgs.ListAsync(lang).ConfigureAwait(false);
            _ui.Post(() =>
            {
                if (result.IsSuccess)
                {
                    // The set is shared across the filter, so the first organization with a given
                    // Etsi wins. For example, Etsi values "A", " ", "A", "B" give "A" and "B",
                    // each with the name from its first occurrence, and the blank one is dropped.
                    var seen = new HashSet<string>(StringComparer.Ordinal);
                    _representable = result.Value
                        .Where(o => !string.IsNullOrWhiteSpace(o.Etsi) && seen.Add(o.Etsi!))
                        .Select(o => new TokenOrganization(o.Etsi!, o.Name))
                        .ToList();
                    _orgsLoad = Load.Loaded;
                }
                else
                {
                    _orgsLoad = Load.Failed;
                }
                // The options are rebuilt even when loading fails, from whatever _representable
                // held before.
                RebuildOrgOptions();
                Render();
            });
        }

        private void RebuildOrgOptions()
        {
            // The selected Etsi values are saved before Clear, because the old option objects are
            // discarded and replaced with new ones.
            string? keepIssue = SelectedIssueOrg?.Etsi;
            string? keepFormat = SelectedFormatOrg?.Etsi;
            OrgOptions.Clear();
            // The personal option always sits at index 0 and has a null Etsi. It is the fallback
            // for both pickers.
            OrgOptions.Add(new TokenOrgOption(null, string.Empty, TokenMessages.T(_l10n, "personalOption")));
            foreach (var org in _representable)
                OrgOptions.Add(new TokenOrgOption(org.Etsi, org.Name, org.Name));

            // When nothing was selected, or the personal option was, the saved Etsi is null and
            // matches the personal option. An organization that no longer appears in the list
            // falls back to index 0 as well.
            SelectedIssueOrg  = OrgOptions.FirstOrDefault(o => o.Etsi == keepIssue)  ?? OrgOptions[0];
            SelectedFormatOrg = OrgOptions.FirstOrDefault(o => o.Etsi == keepFormat) ?? OrgOptions[0];
        }

        /// <summary>
        /// The stored _selection is returned only while it is in the current tab's entries, using
        /// EidTokenEntry's equality. Otherwise the tab's first entry is used, or null when the tab
        /// has none.
        /// </summary>
        private EidTokenEntry? Current
        {
            get
            {
                var entries = TabEntries;
                if (_selection is not null && entries.Contains(_selection))
                    return _selection;
                return entries.FirstOrDefault();
            }
        }

        /// <summary>
        /// Builds a new list on every read, filtered by whether each entry is foreign, to match the
        /// active tab.
        /// </summary>
        private List<EidTokenEntry> TabEntries =>
            _snapshot.Entries.Where(e => e.IsForeign == _foreignTab).ToList();

        /// <summary>
        /// Looks up the token by serial. A null entry or a null serial gives null, as does a serial
        /// that no token has; with duplicates the first matching token is used.
        /// </summary>
        private EidTokenInfo? TokenOf(EidTokenEntry? entry)
        {
            string? serial = entry?.Serial;
            if (serial is null) return null;
            return _snapshot.Tokens.FirstOrDefault(t => t.Serial == serial);
        }

        /// <summary>
        /// Null means the revocation state is unknown because certificates are not loaded. That is
        /// different from an empty set, which means none are revoked. Serials that
        /// CertificateSerial.Hex maps to null are left out, and the ordinal comparison makes
        /// matching case-sensitive.
        /// </summary>
        private HashSet<string>? RevokedSerials
        {
            get
            {
                if (_certsLoad != Load.Loaded) return null;
                return _caCertificates.Where(c => c.IsRevoked)
                    .Select(c => CertificateSerial.Hex(c.SerialNumber))
                    .Where(s => s is not null).Select(s => s!).ToHashSet(StringComparer.Ordinal);
            }
        }
    }
}
