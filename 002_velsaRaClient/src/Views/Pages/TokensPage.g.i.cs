#pragma warning disable 1591

namespace velsaRa.Client.Views.Pages
{
    /// <summary>
    /// TokensPage
    /// </summary>
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IUIElementOverrides")]
    [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.velsaRa_ClientVtableClasses.velsaRa_Client_Views_Pages_TokensPageWinRTTypeDetails))]
    public sealed partial class TokensPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.Markup.IComponentConnector")]
        [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.velsaRa_ClientVtableClasses.velsaRa_Client_Views_Pages_TokensPage_TokensPage_obj1_BindingsWinRTTypeDetails))]
        private partial class TokensPage_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            ITokensPage_Bindings
        {
            // Update methods for each path node used in binding steps.
            private void Update_ViewModel_Eid_ShowPinLocked(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj87, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowUnblockForm(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj88, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowChangeForm(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj89, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ChangeDesc(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj90, obj, null);
                }
            }
            private void Update_ViewModel_Eid_UnblockResultOk(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj91, (global::System.Boolean)LookupConverter("StringToBoolConverter").Convert(obj, typeof(global::System.Boolean), null, null));
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj91, obj, null);
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj105, (global::System.Boolean)LookupConverter("StringToBoolConverter").Convert(obj, typeof(global::System.Boolean), null, null));
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj105, obj, null);
                }
            }
            private void Update_ViewModel_Eid_OldPinLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Header(obj92, obj, null);
                }
            }
            private void Update_ViewModel_Eid_OldPin(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(obj92, obj, null);
                }
            }
            private void Update_ViewModel_Eid_NewPinLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Header(obj93, obj, null);
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Header(obj102, obj, null);
                }
            }
            private void Update_ViewModel_Eid_NewPin(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(obj93, obj, null);
                }
            }
            private void Update_ViewModel_Eid_NewPinConfirmLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Header(obj94, obj, null);
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Header(obj103, obj, null);
                }
            }
            private void Update_ViewModel_Eid_NewPinConfirm(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(obj94, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ChangeResultOk(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj95, (global::System.Boolean)LookupConverter("StringToBoolConverter").Convert(obj, typeof(global::System.Boolean), null, null));
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj95, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ChangeResultError(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj96, (global::System.Boolean)LookupConverter("StringToBoolConverter").Convert(obj, typeof(global::System.Boolean), null, null));
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj96, obj, null);
                }
            }
            private void Update_ViewModel_Eid_RunChangeCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj97, obj, null);
                }
            }
            private void Update_ViewModel_Eid_CanChange(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj97, obj);
                }
            }
            private void Update_ViewModel_Eid_IsChangeRunning(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj99, obj);
                }
            }
            private void Update_ViewModel_Eid_ChangeStartLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj100, obj, null);
                }
            }
            private void Update_ViewModel_Eid_UnblockPuk(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(obj101, obj, null);
                }
            }
            private void Update_ViewModel_Eid_UnblockPin(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(obj102, obj, null);
                }
            }
            private void Update_ViewModel_Eid_UnblockPinConfirm(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(obj103, obj, null);
                }
            }
            private void Update_ViewModel_Eid_IsUnblockRunning(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj104, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj107, obj);
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj110, (global::System.Boolean)LookupConverter("InverseBoolConverter").Convert(obj, typeof(global::System.Boolean), null, null));
                }
            }
            private void Update_ViewModel_Eid_UnblockResultError(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj106, (global::System.Boolean)LookupConverter("StringToBoolConverter").Convert(obj, typeof(global::System.Boolean), null, null));
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj106, obj, null);
                }
            }
            private void Update_ViewModel_Eid_UnblockStartLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj108, obj, null);
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj109, obj, null);
                }
            }
            private void Update_ViewModel_Eid_RunUnblockCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj109, obj, null);
                }
            }
            private void Update_ViewModel_Eid_CanUnblock(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj109, obj);
                }
            }
            private void Update_ViewModel_Eid_PinLockedText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj111, obj, null);
                }
            }
            private void Update_ViewModel_Eid_TestDesc(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj113, obj, null);
                }
            }
            private void Update_ViewModel_Eid_PerSignPinText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj114, obj, null);
                }
            }
            private void Update_ViewModel_Eid_TestPin(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(obj115, obj, null);
                }
            }
            private void Update_ViewModel_Eid_TestResultOk(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj116, (global::System.Boolean)LookupConverter("StringToBoolConverter").Convert(obj, typeof(global::System.Boolean), null, null));
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj116, obj, null);
                }
            }
            private void Update_ViewModel_Eid_TestResultError(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj117, (global::System.Boolean)LookupConverter("StringToBoolConverter").Convert(obj, typeof(global::System.Boolean), null, null));
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj117, obj, null);
                }
            }
            private void Update_ViewModel_Eid_RunTestCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj118, obj, null);
                }
            }
            private void Update_ViewModel_Eid_CanRunTest(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj118, obj);
                }
            }
            private void Update_ViewModel_Eid_IsTestRunning(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj120, obj);
                }
            }
            private void Update_ViewModel_Eid_TestStartLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj121, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ShowIssued(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj122, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowSteps(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj123, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowSupersede(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj124, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowApprove(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj125, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowRenewConfirm(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj126, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowIssueDisabled(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj127, obj);
                }
            }
            private void Update_ViewModel_Eid_IssueDisabledText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj127, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ShowWriteRetry(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj128, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowIssueForm(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj129, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_IssueFailedText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj130, (global::System.Boolean)LookupConverter("StringToBoolConverter").Convert(obj, typeof(global::System.Boolean), null, null));
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj130, obj, null);
                }
            }
            private void Update_ViewModel_Eid_KeyKeptRetryText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj131, obj, null);
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj131, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("StringNonEmptyToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowOrgLoading(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj132, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_OrganizationLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(obj133, obj, null);
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj153, obj, null);
                }
            }
            private void Update_ViewModel_Eid_SelectedIssueOrg(global::velsaRa.Presentation.ViewModels.Pages.TokenOrgOption obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(obj133, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ShowOrgPicker(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj133, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowScopeLocked(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj134, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ScopeError(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj135, (global::System.Boolean)LookupConverter("StringToBoolConverter").Convert(obj, typeof(global::System.Boolean), null, null));
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj135, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ReloadPersonExtrasCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj136, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ShowScopeRefresh(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj136, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowChangeSummary(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj137, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_IssuePin(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(obj138, obj, null);
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(obj157, obj, null);
                }
            }
            private void Update_ViewModel_Eid_IssueReason(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj139, obj, null);
                }
            }
            private void Update_ViewModel_Eid_StartIssueCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj140, obj, null);
                }
            }
            private void Update_ViewModel_Eid_CanIssue(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj140, obj);
                }
            }
            private void Update_ViewModel_Eid_IssueButtonLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj142, obj, null);
                }
            }
            private void Update_ViewModel_Eid_IssueRevokeWarning(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj143, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ShowWillRevoke(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj143, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj144, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj145, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_WillIssueIssuer(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj146, obj, null);
                }
            }
            private void Update_ViewModel_Eid_WillIssueLines(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj147, obj, null);
                }
            }
            private void Update_ViewModel_Eid_WillIssueLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj148, obj, null);
                }
            }
            private void Update_ViewModel_Eid_WillRevokeIssuer(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj149, obj, null);
                }
            }
            private void Update_ViewModel_Eid_WillRevokeLines(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj150, obj, null);
                }
            }
            private void Update_ViewModel_Eid_WillRevokeLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj151, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ScopeLockedHint(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj152, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ScopeLockedValue(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj154, obj, null);
                }
            }
            private void Update_ViewModel_Eid_OrgLoadingText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj155, obj, null);
                }
            }
            private void Update_ViewModel_Eid_WriteFailedText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj156, obj, null);
                }
            }
            private void Update_ViewModel_Eid_WriteRetryReason(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj158, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ResumeWriteCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj159, obj, null);
                }
            }
            private void Update_ViewModel_Eid_CanRewrite(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj159, obj);
                }
            }
            private void Update_ViewModel_Eid_RewriteLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj159, obj, null);
                }
            }
            private void Update_ViewModel_Eid_IssuedOrgLabel(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj161, obj, null);
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj191, obj, null);
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj237, obj, null);
                }
            }
            private void Update_ViewModel_Eid_PendingOrgText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 0) | (1 << 31) | (1 << 30))) != 0)
                {
                    global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj162, obj, null);
                }
            }
        }
    }
}

#pragma warning restore 1591
