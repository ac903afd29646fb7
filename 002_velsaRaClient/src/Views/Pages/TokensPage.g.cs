#pragma warning disable 1591

namespace velsaRa.Client.Views.Pages
{
    public sealed partial class TokensPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        private partial class TokensPage_obj1_Bindings:
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            ITokensPage_Bindings
        {
            private void Update_ViewModel_Eid_RenewConfirmMessage(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj163, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ValidCertStateText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj164, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ConfirmRenewCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj165, obj, null);
                }
            }
            private void Update_ViewModel_Eid_RenewConfirmLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj167, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ApproveOnPhoneText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj168, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ApproveIssueText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj169, obj, null);
                }
            }
            private void Update_ViewModel_Eid_CodeLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj170, obj, null);
                }
            }
            private void Update_ViewModel_Eid_VerificationCode(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj171, obj, null);
                }
            }
            private void Update_ViewModel_Eid_CodeMatchHint(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj172, obj, null);
                }
            }
            private void Update_ViewModel_Eid_CancelIssueCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj173, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj176, obj, null);
                }
            }
            private void Update_ViewModel_Eid_SupersedeText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj174, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ContinueSupersedeCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj175, obj, null);
                }
            }
            private void Update_ViewModel_Eid_SupersedeContinueLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj175, obj, null);
                }
            }
            private void Update_ViewModel_Eid_StepCounterText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj177, obj, null);
                }
            }
            private void Update_ViewModel_Eid_IssueSteps(global::System.Collections.ObjectModel.ObservableCollection<global::velsaRa.Presentation.ViewModels.Pages.IssueStepRow> obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsRepeater_ItemsSource(obj178, obj, null);
                }
            }
            private void Update_ViewModel_Eid_IssuedText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj184, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ShowValidity(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj185, (global::Microsoft.UI.Xaml.Visibility) ((global::Microsoft.UI.Xaml.Data.IValueConverter)this.LookupConverter("BoolToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_TestAfterIssueText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj186, obj, null);
                }
            }
            private void Update_ViewModel_Eid_OpenCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand<string> obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj187, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj201, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj203, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj206, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj209, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj212, obj, null);
                }
            }
            private void Update_ViewModel_Eid_TestActionLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj187, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj206, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj208, obj, null);
                }
            }
            private void Update_ViewModel_Eid_CanTestAfterIssue(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj187, (global::Microsoft.UI.Xaml.Visibility) ((global::Microsoft.UI.Xaml.Data.IValueConverter)this.LookupConverter("BoolToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ValidityLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj189, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ValidityText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj190, obj, null);
                }
            }
            private void Update_ViewModel_Eid_IssuedOrgText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj192, obj, null);
                }
            }
            private void Update_ViewModel_Eid_TokenGoneText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj193, obj, null);
                }
            }
            private void Update_ViewModel_Eid_SheetTitle(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj195, obj, null);
                }
            }
            private void Update_ViewModel_Eid_IsBlankSelected(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj197, obj);
                }
            }
            private void Update_ViewModel_Eid_UnrecognizedText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj197, obj, null);
                }
            }
            private void Update_ViewModel_Eid_HasToken(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj198, (global::Microsoft.UI.Xaml.Visibility) ((global::Microsoft.UI.Xaml.Data.IValueConverter)this.LookupConverter("BoolToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowCertsSection(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj199, (global::Microsoft.UI.Xaml.Visibility) ((global::Microsoft.UI.Xaml.Data.IValueConverter)this.LookupConverter("BoolToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowPendingWrite(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj200, (global::Microsoft.UI.Xaml.Visibility) ((global::Microsoft.UI.Xaml.Data.IValueConverter)this.LookupConverter("BoolToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_FormatActionLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj201, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj202, obj, null);
                }
            }
            private void Update_ViewModel_Eid_PinActionLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj203, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj205, obj, null);
                }
            }
            private void Update_ViewModel_Eid_CanPinAction(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj203, obj);
                }
            }
            private void Update_ViewModel_Eid_PinActionReason(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj204, obj, null);
                }
            }
            private void Update_ViewModel_Eid_CanTestAction(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj206, obj);
                }
            }
            private void Update_ViewModel_Eid_TestActionReason(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj207, obj, null);
                }
            }
            private void Update_ViewModel_Eid_CertActionLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj209, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj211, obj, null);
                }
            }
            private void Update_ViewModel_Eid_CanCertAction(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj209, obj);
                }
            }
            private void Update_ViewModel_Eid_CertActionReason(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj210, obj, null);
                }
            }
            private void Update_ViewModel_Eid_FinishWriteLabel(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj212, obj, null);
                }
            }
            private void Update_ViewModel_Eid_PendingWriteText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj213, obj, null);
                }
            }
            private void Update_ViewModel_Eid_NoObjectsText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj215, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ShowNoObjects(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj215, (global::Microsoft.UI.Xaml.Visibility) ((global::Microsoft.UI.Xaml.Data.IValueConverter)this.LookupConverter("BoolToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_CertRows(global::System.Collections.ObjectModel.ObservableCollection<global::velsaRa.Presentation.ViewModels.Pages.TokenCertRow> obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED )) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsRepeater_ItemsSource(obj216, obj, null);
                }
            }
            private void Update_ViewModel_Eid_OtherObjectsText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj217, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj217, (global::Microsoft.UI.Xaml.Visibility) ((global::Microsoft.UI.Xaml.Data.IValueConverter)this.LookupConverter("StringNonEmptyToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowIssuedOrg(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj233, (global::Microsoft.UI.Xaml.Visibility) ((global::Microsoft.UI.Xaml.Data.IValueConverter)this.LookupConverter("BoolToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_OrgCheckedOnSignText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj234, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ShowOrgCheckedOnSign(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj234, (global::Microsoft.UI.Xaml.Visibility) ((global::Microsoft.UI.Xaml.Data.IValueConverter)this.LookupConverter("BoolToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_RetriesText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj235, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj235, (global::Microsoft.UI.Xaml.Visibility) ((global::Microsoft.UI.Xaml.Data.IValueConverter)this.LookupConverter("StringNonEmptyToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowNotInitialized(bool obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj236, obj);
                }
            }
            private void Update_ViewModel_Eid_NotInitializedText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj236, obj, null);
                }
            }
            private void Update_ViewModel_Eid_IssuedOrgValue(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj238, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ManufacturerValue(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj240, obj, null);
                }
            }
            private void Update_ViewModel_Eid_SerialValue(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj242, obj, null);
                }
            }
            private void Update_ViewModel_Eid_NoTokenText(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj243, obj, null);
                }
            }
            private void Update_ViewModel_Eid_Title(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj248, obj, null);
                }
            }
            private void Update_ViewModel_Eid_Subtitle(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj249, obj, null);
                }
            }
            private void UpdateTwoWay_47_SelectedItem()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.SelectedFormatOrg = (global::velsaRa.Presentation.ViewModels.Pages.TokenOrgOption)((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)obj47).SelectedItem;
                }
            }
            private void UpdateTwoWay_48_Password()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.InitPin = obj48.Password;
                }
            }
            private void UpdateTwoWay_49_Password()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.InitPinConfirm = obj49.Password;
                }
            }
            private void UpdateTwoWay_50_Password()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.InitPuk = obj50.Password;
                }
            }
            private void UpdateTwoWay_51_Password()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.InitPukConfirm = obj51.Password;
                }
            }
            private void UpdateTwoWay_92_Password()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.OldPin = obj92.Password;
                }
            }
            private void UpdateTwoWay_93_Password()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.NewPin = obj93.Password;
                }
            }
            private void UpdateTwoWay_94_Password()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.NewPinConfirm = obj94.Password;
                }
            }
            private void UpdateTwoWay_101_Password()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.UnblockPuk = obj101.Password;
                }
            }
            private void UpdateTwoWay_102_Password()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.UnblockPin = obj102.Password;
                }
            }
            private void UpdateTwoWay_103_Password()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.UnblockPinConfirm = obj103.Password;
                }
            }
            private void UpdateTwoWay_115_Password()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.TestPin = obj115.Password;
                }
            }
            private void UpdateTwoWay_133_SelectedItem()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.SelectedIssueOrg = (global::velsaRa.Presentation.ViewModels.Pages.TokenOrgOption)((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)obj133).SelectedItem;
                }
            }
            private void UpdateTwoWay_138_Password()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.IssuePin = obj138.Password;
                }
            }
            private void UpdateTwoWay_157_Password()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.ViewModel != null && this.dataRoot.ViewModel.Eid != null)
                {
                    this.dataRoot.ViewModel.Eid.IssuePin = obj157.Password;
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private partial class TokensPage_obj1_BindingsTracking
            {
                private global::System.WeakReference<TokensPage.TokensPage_obj1_Bindings> weakRefToBindingObj; 

                public TokensPage_obj1_BindingsTracking(TokensPage.TokensPage_obj1_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<TokensPage.TokensPage_obj1_Bindings>(obj);
                }

                public TokensPage.TokensPage_obj1_Bindings TryGetBindingObject()
                {
                    TokensPage.TokensPage_obj1_Bindings bindingObject = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }

                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_ViewModel(null);
                    UpdateChildListeners_ViewModel_Eid(null);
                }
                public void PropertyChanged_ViewModel(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    TokensPage.TokensPage_obj1_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        global::velsaRa.Presentation.ViewModels.Pages.TokensViewModel obj = sender as global::velsaRa.Presentation.ViewModels.Pages.TokensViewModel;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (obj != null)
                            {
                                bindings.Update_ViewModel_Eid(obj.Eid, DATA_CHANGED);
                                bindings.Update_ViewModel_IsScanningTokens(obj.IsScanningTokens, DATA_CHANGED);
                                bindings.Update_ViewModel_DemoHint(obj.DemoHint, DATA_CHANGED);
                            }
                        }
                        else if (propName == "Eid")
                        {
                            if (obj != null)
                            {
                                bindings.Update_ViewModel_Eid(obj.Eid, DATA_CHANGED);
                            }
                        }
                        else if (propName == "IsScanningTokens")
                        {
                            if (obj != null)
                            {
                                bindings.Update_ViewModel_IsScanningTokens(obj.IsScanningTokens, DATA_CHANGED);
                            }
                        }
                        else if (propName == "DemoHint")
                        {
                            if (obj != null)
                            {
                                bindings.Update_ViewModel_DemoHint(obj.DemoHint, DATA_CHANGED);
                            }
                        }
                    }
                }
                private global::velsaRa.Presentation.ViewModels.Pages.TokensViewModel cache_ViewModel = null;
                public void UpdateChildListeners_ViewModel(global::velsaRa.Presentation.ViewModels.Pages.TokensViewModel obj)
                {
                    if (obj != cache_ViewModel)
                    {
                        if (cache_ViewModel != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel).PropertyChanged -= PropertyChanged_ViewModel;
                            cache_ViewModel = null;
                        }
                        if (obj != null)
                        {
                            cache_ViewModel = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_ViewModel;
                        }
                    }
                }
                private global::velsaRa.Presentation.ViewModels.Pages.EidTokenViewModel cache_ViewModel_Eid = null;
            }
        }
    }
}

#pragma warning restore 1591
