/*
 * Pushes view model values into the page's named elements: each Update_ method takes the current
 * value of one view model property path and a phase bitmask, and if the mask passes its test, it
 * writes the value into one or more elements through XamlBindingSetters. Booleans and strings that
 * drive Visibility, IsEnabled or InfoBar.IsOpen first go through a converter fetched by key with
 * LookupConverter, and the result is unboxed to the target type. The only state these methods
 * share is the element fields they write to, and several paths fan one value out to many elements.
 * Command and collection paths use a narrower phase test than scalar paths, so they are not
 * rewritten when only DATA_CHANGED is signalled.
 */
namespace velsaRa.Client.Views.Pages
{
    public sealed partial class TokensPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2604")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.Markup.IComponentConnector")]
        [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.velsaRa_ClientVtableClasses.velsaRa_Client_Views_Pages_TokensPage_TokensPage_obj1_BindingsWinRTTypeDetails))]
        private partial class TokensPage_obj1_Bindings:
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            ITokensPage_Bindings
        {
            // Update methods for each path node used in binding steps.
            private void Update_ViewModel_ScanTokensCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
            {
                // Command paths test only NOT_PHASED and bit 0. A phase of DATA_CHANGED alone ANDs
                // to zero, so the existing command stays on both elements. A phase with NOT_PHASED
                // or bit 0 set reassigns it.
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // The same command instance goes to obj26 and obj245, so both start the same
                    // scan operation and report the same CanExecute state. The cast to ICommand is
                    // a plain reference conversion, because IAsyncRelayCommand derives from
                    // ICommand.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj26, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj245, (global::System.Windows.Input.ICommand)obj, null);
                }
            }
            private void Update_ViewModel_IsScanningTokens(bool obj, int phase)
            {
                // Scalar paths also accept DATA_CHANGED, so a property change raised by the view
                // model reaches these elements without a bit-0 or NOT_PHASED pass. For example,
                // phase == DATA_CHANGED passes here but fails the test in
                // Update_ViewModel_ScanTokensCommand.
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The flag passes through the converter registered under
                    // "InverseBoolConverter" before the result is unboxed to bool. If that
                    // converter returned null or a non-bool value, the cast would throw. The
                    // lookup is repeated for each element, and nothing in this method caches the
                    // converter.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj26, (bool)LookupConverter("InverseBoolConverter").Convert(obj, typeof(bool), null, null));
                    // The progress ring gets the raw flag, while the button-based element above
                    // gets the converted value. A change to one side's sense must therefore be
                    // matched on the other.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(this.obj27, obj);
                    // The second element pair (obj245 and obj246) repeats the first pair's writes,
                    // so both scan controls and both rings stay in step from a single value.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj245, (bool)LookupConverter("InverseBoolConverter").Convert(obj, typeof(bool), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(this.obj246, obj);
                }
            }
            private void Update_ViewModel_Eid_RefreshLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // One string becomes the Text of two TextBlocks (obj28 and obj247) and the
                    // Content of obj136. A single change to the refresh label updates all three
                    // elements in this one call.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj28, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj136, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj247, obj, null);
                }
            }
            private void Update_ViewModel_Eid_NotBundledText(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // IsOpen and Message both come from the same string. IsOpen is the
                    // StringToBoolConverter result unboxed to bool, and Message is the raw string,
                    // so this InfoBar's open state and text move together on each update.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(this.obj29, (bool)LookupConverter("StringToBoolConverter").Convert(obj, typeof(bool), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj29, obj, null);
                }
            }
            private void Update_ViewModel_DemoHint(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // Same pattern as the not-bundled InfoBar, applied to obj30: the demo hint
                    // string both opens the bar through the converter and supplies its message.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(this.obj30, (bool)LookupConverter("StringToBoolConverter").Convert(obj, typeof(bool), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj30, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ShowNoToken(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The BoolToVisibilityConverter result is unboxed to Visibility. A converter
                    // that returned anything else would make this line throw instead of hiding or
                    // showing obj31.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj31, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_Cards(global::System.Collections.ObjectModel.ObservableCollection<global::velsaRa.Presentation.ViewModels.Pages.TokenCardRow> obj, int phase)
            {
                // Like command paths, collection paths skip a DATA_CHANGED-only phase. The
                // ItemsSource is reassigned only on NOT_PHASED or bit-0 passes.
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // The ObservableCollection instance itself becomes the ItemsRepeater's source.
                    // Item adds and removes therefore reach obj32 through the collection's
                    // INotifyCollectionChanged events, not through this method.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsRepeater_ItemsSource(this.obj32, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ShowActions(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // Each Show and Is flag in this run of methods drives the Visibility of
                    // exactly one element through the same converter.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj33, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_IsSheetOpen(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // IsSheetOpen, IsCertificateSheet, IsTestSheet, IsPinSheet and IsFormatSheet
                    // each set a different element's Visibility independently (obj34, obj36 to
                    // obj39). Nothing here keeps them mutually exclusive, so any consistency
                    // between them must come from the values the view model supplies.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj34, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowTokenGone(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj35, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_IsCertificateSheet(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj36, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_IsTestSheet(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj37, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_IsPinSheet(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj38, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_IsFormatSheet(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj39, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowFormatDone(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The format-done panel obj40 is shown or hidden only by this flag. The text
                    // it displays arrives separately through Update_ViewModel_Eid_FormatDoneText.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj40, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowChooseType(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj41, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowRevokeFirst(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj42, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowInitConfirm(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj43, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_ShowInitFormPanel(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // ShowChooseType, ShowRevokeFirst, ShowInitConfirm, ShowInitFormPanel and
                    // ShowFormatTypeFixed each map one flag to one element's Visibility (obj41 to
                    // obj44, then obj46). Together they select which step of the format flow is
                    // visible.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj44, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_InitWarning(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // One warning string sets Message on two InfoBars, obj45 and obj65. Unlike the
                    // other InfoBar paths, this method leaves IsOpen untouched, so an empty
                    // warning does not close either bar here.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj45, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj65, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ShowFormatTypeFixed(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj46, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_TokenTypeLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The token type label serves as the ComboBox header on obj47 and as the Text
                    // of obj62, so both show the same wording.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj47, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj62, obj, null);
                }
            }
            private void Update_ViewModel_Eid_OrgOptions(global::System.Collections.ObjectModel.ObservableCollection<global::velsaRa.Presentation.ViewModels.Pages.TokenOrgOption> obj, int phase)
            {
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // OrgOptions feeds both obj47 and obj133. obj47 also receives SelectedItem and
                    // Visibility from the next two methods, so four separate paths write to that
                    // one ComboBox.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj47, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj133, obj, null);
                }
            }
            private void Update_ViewModel_Eid_SelectedFormatOrg(global::velsaRa.Presentation.ViewModels.Pages.TokenOrgOption obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The selected TokenOrgOption flows from the view model into the Selector
                    // only. Nothing in this method reads a user's selection back.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(this.obj47, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ShowFormatOrgPicker(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The org picker's visibility is independent of its items and selection.
                    // Hiding obj47 leaves its ItemsSource and SelectedItem as they were last set.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj47, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_PinLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The PIN label fans out to four PasswordBox headers (obj48, obj115, obj138,
                    // obj157), so one label change relabels every PIN field at once.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Header(this.obj48, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Header(this.obj115, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Header(this.obj138, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Header(this.obj157, obj, null);
                }
            }
            private void Update_ViewModel_Eid_InitPin(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The view model's InitPin value is written into obj48's Password. This method
                    // only pushes the value and does not read typed input back.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(this.obj48, obj, null);
                }
            }
            private void Update_ViewModel_Eid_PinConfirmLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The confirmation field obj49 has its own header path, separate from the
                    // four-way PinLabel fan-out.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Header(this.obj49, obj, null);
                }
            }
            private void Update_ViewModel_Eid_InitPinConfirm(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The confirm PIN is pushed into obj49. The comparison against InitPin is not
                    // made here; only its result arrives, as MismatchText.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(this.obj49, obj, null);
                }
            }
            private void Update_ViewModel_Eid_PukLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Header(this.obj50, obj, null);
                    // The PUK label goes to two PasswordBoxes, obj50 and obj101, unlike the
                    // confirm label, which reaches only obj51.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Header(this.obj101, obj, null);
                }
            }
            private void Update_ViewModel_Eid_InitPuk(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // InitPuk and InitPukConfirm fill obj50 and obj51 in the same one-way manner
                    // as the PIN pair above.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(this.obj50, obj, null);
                }
            }
            private void Update_ViewModel_Eid_PukConfirmLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Header(this.obj51, obj, null);
                }
            }
            private void Update_ViewModel_Eid_InitPukConfirm(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PasswordBox_Password(this.obj51, obj, null);
                }
            }
            private void Update_ViewModel_Eid_PinRuleText(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The PIN rule text is displayed verbatim in obj52, with no converter applied.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj52, obj, null);
                }
            }
            private void Update_ViewModel_Eid_MismatchText(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // Text and Visibility of the same TextBlock obj53 both come from one string.
                    // Its Visibility is the StringNonEmptyToVisibilityConverter result for that
                    // same string, unboxed to Visibility.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj53, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj53, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("StringNonEmptyToVisibilityConverter").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_ViewModel_Eid_InitRunningText(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The running text shown in obj54 is set independently of IsInitRunning, which
                    // drives the cancel button and the ring.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj54, obj, null);
                }
            }
            private void Update_ViewModel_Eid_InitError(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The init error InfoBar opens according to the StringToBoolConverter result
                    // for the error string, and it shows that string as its message.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(this.obj55, (bool)LookupConverter("StringToBoolConverter").Convert(obj, typeof(bool), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj55, obj, null);
                }
            }
            private void Update_ViewModel_Eid_RunInitCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // RunInitCommand is an IRelayCommand, cast to ICommand for obj56. It follows
                    // the command-path rule and is not rewritten on DATA_CHANGED alone.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj56, (global::System.Windows.Input.ICommand)obj, null);
                }
            }
            private void Update_ViewModel_Eid_CanRunInit(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // CanRunInit is written straight to obj56's IsEnabled with no converter. obj56
                    // therefore receives both a command and a separate enabled value from the view
                    // model.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj56, obj);
                }
            }
            private void Update_ViewModel_Eid_CloseCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // One close command goes to 15 elements: obj57, 67, 73, 80, 86, 98, 110, 112,
                    // 119, 141, 160, 166, 188, 194 and 196. Every cancel or close control in the
                    // sheets therefore runs the same command.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj57, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj67, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj73, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj80, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj86, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj98, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj110, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj112, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj119, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj141, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj160, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj166, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj188, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj194, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj196, (global::System.Windows.Input.ICommand)obj, null);
                }
            }
            private void Update_ViewModel_Eid_CancelLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The cancel label reaches 9 elements. obj57, 67, 73, 80, 141, 160 and 166
                    // also hold the close command. obj173 and obj176 get this label but no command
                    // from Update_ViewModel_Eid_CloseCommand.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj57, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj67, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj73, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj80, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj141, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj160, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj166, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj173, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj176, obj, null);
                }
            }
            private void Update_ViewModel_Eid_IsInitRunning(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // obj57 both holds the close command and is disabled through the converted
                    // IsInitRunning flag. The ring obj58 receives the raw flag.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj57, (bool)LookupConverter("InverseBoolConverter").Convert(obj, typeof(bool), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(this.obj58, obj);
                }
            }
            private void Update_ViewModel_Eid_InitConfirmLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The confirm, label, rule value, fixed format type and description strings
                    // (obj59 to obj61, obj63, obj64) are each copied unchanged into a single
                    // TextBlock.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj59, obj, null);
                }
            }
            private void Update_ViewModel_Eid_LabelLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj60, obj, null);
                }
            }
            private void Update_ViewModel_Eid_RuleLabelValue(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj61, obj, null);
                }
            }
            private void Update_ViewModel_Eid_FormatTypeFixedValue(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj63, obj, null);
                }
            }
            private void Update_ViewModel_Eid_InitDesc(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj64, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ShowFormatFormCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // ShowFormatFormCommand reaches only obj66. Its label is set separately by
                    // Update_ViewModel_Eid_InitStartLabel into obj68.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj66, (global::System.Windows.Input.ICommand)obj, null);
                }
            }
            private void Update_ViewModel_Eid_InitStartLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj68, obj, null);
                }
            }
            private void Update_ViewModel_Eid_RevokeFirstText(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // Like InitWarning, the revoke-first text sets only Message on obj69. This
                    // method does not change IsOpen.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj69, obj, null);
                }
            }
            private void Update_ViewModel_Eid_RevokeCheckError(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The revoke-check error InfoBar obj70 opens and closes with its message,
                    // through StringToBoolConverter.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(this.obj70, (bool)LookupConverter("StringToBoolConverter").Convert(obj, typeof(bool), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj70, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ClearFormatModeCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // ClearFormatModeCommand is bound to obj71 alone, and only on NOT_PHASED or
                    // bit-0 passes.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj71, (global::System.Windows.Input.ICommand)obj, null);
                }
            }
            private void Update_ViewModel_Eid_RevokeCheckCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
            {
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // RevokeCheckCommand is bound to obj72. That same element's IsEnabled is set
                    // by Update_ViewModel_Eid_IsRevokeChecking below.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj72, (global::System.Windows.Input.ICommand)obj, null);
                }
            }
            private void Update_ViewModel_Eid_IsRevokeChecking(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // While a revoke check runs, obj72 is enabled according to the
                    // InverseBoolConverter result, and the ring obj74 receives the raw flag. This
                    // mirrors the scan and init pairs above.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj72, (bool)LookupConverter("InverseBoolConverter").Convert(obj, typeof(bool), null, null));
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(this.obj74, obj);
                }
            }
            private void Update_ViewModel_Eid_RevokeCheckLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj75, obj, null);
                }
            }
            private void Update_ViewModel_Eid_BackLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The back label and format type title go straight into obj76 and obj77 as
                    // Text.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj76, obj, null);
                }
            }
            private void Update_ViewModel_Eid_FormatTypeTitle(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj77, obj, null);
                }
            }
            private void Update_ViewModel_Eid_ChooseFormatModeCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand<string> obj, int phase)
            {
                if((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    // One IRelayCommand<string> is shared by obj78 and obj79. This method sets no
                    // CommandParameter, so which string each element passes is not decided here.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj78, (global::System.Windows.Input.ICommand)obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj79, (global::System.Windows.Input.ICommand)obj, null);
                }
            }
            private void Update_ViewModel_Eid_FormatChangeType(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj81, obj, null);
                }
            }
            private void Update_ViewModel_Eid_FormatChangeTypeDetail(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The change-type and same-type captions and their details fill four
                    // TextBlocks (obj81 to obj84), one string each.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj82, obj, null);
                }
            }
            private void Update_ViewModel_Eid_FormatSameType(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj83, obj, null);
                }
            }
            private void Update_ViewModel_Eid_FormatSameTypeDetail(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj84, obj, null);
                }
            }
            private void Update_ViewModel_Eid_FormatDoneText(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // FormatDoneText sets only the Message of obj85. Whether that bar is visible
                    // depends on ShowFormatDone acting on its panel, not on this text.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj85, obj, null);
                }
            }
            private void Update_ViewModel_Eid_CloseLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The close label reaches obj86, 98, 110, 112, 119, 188 and 194 as Content.
                    // These are the close-command holders that do not get the cancel label.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj86, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj98, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj110, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj112, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj119, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj188, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj194, obj, null);
                    // obj196 gets the close label as its tooltip and as its automation Name rather
                    // than as Content. The text is therefore shown on hover and exposed to
                    // assistive technology, not drawn inside the control.
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj196, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj196, obj, null);
                }
            }
        }
    }
}
