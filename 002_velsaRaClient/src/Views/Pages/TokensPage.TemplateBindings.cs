/*
 * Fills the controls of three item layouts on the tokens page from row objects: TokenCardRow,
 * IssueStepRow and TokenCertRow, each handled by its own binding class. Connect stores the
 * controls by connection id, keeping the element whose DataContextChanged is handled in a
 * WeakReference and the rest as plain fields. Values arrive either through ProcessBindings during
 * a list container's content-changing pass, or through DataContextChangedHandler, SetDataRoot and
 * Update. Both paths end in Update_, which reads each row property and hands it to a per-property
 * method that writes one or two control properties through the page's XamlBindingSetters.
 * Converters are resolved by key through LookupConverter, which needs SetConverterLookupRoot to
 * have been called first.
 */
namespace velsaRa.Client.Views.Pages
{
    public sealed partial class TokensPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class TokensPage_obj3_Bindings: global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::velsaRa.Client.Views.Pages.TokensPage.ITokensPage_Bindings
        {
            /// <summary>
            /// Handles one list item. Phase 0 stores the item as data root and writes every value.
            /// Update_ is then given 1 &lt;&lt; phase: phase 1 gives 2 and phase 2 gives 4, which
            /// fall outside the 0x80000001 mask tested everywhere, so later phases write nothing.
            /// nextPhase is always left at -1.
            /// </summary>
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;
                    // SetDataRoot ignores a null item, so dataRoot keeps the previous row. Update_
                    // below is handed the item itself and skips it when it is null.
                    SetDataRoot(item);
                    // Once a list drives this item, the button's DataContextChanged handler is
                    // detached so the two paths do not both write values. The flag makes the
                    // detach run only on the first phase-0 call.
                    if (!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        // obj3 is read through Target, so the button may already be gone. A null
                        // result skips the unsubscribe, but the flag above is still set, so it is
                        // never retried.
                        global::Microsoft.UI.Xaml.Controls.Button element0 = obj3.Target as global::Microsoft.UI.Xaml.Controls.Button;
                        if(element0!= null)
                        {
                            element0.DataContextChanged -= DataContextChangedHandler;
                        }
                    }
                    // Setting initialized here makes a later Initialize skip its Update, so the
                    // values just written are not written again.
                    initialized = true;
                }
                // At phase 0 the mask is 1 << 0 = 1, which passes the checks in Update_ and in
                // every property method.
                Update_(global::WinRT.CastExtensions.As<global::velsaRa.Presentation.ViewModels.Pages.TokenCardRow>(item), 1 << phase);
            }

            public void Recycle()
            {
            }

            /// <summary>
            /// Writes values only if neither a phase-0 ProcessBindings nor Update has run yet, so
            /// repeated calls leave the controls alone.
            /// </summary>
            public void Initialize()
            {
                if (!initialized)
                {
                    Update();
                }
            }
            
            /// <summary>
            /// Pushes the stored dataRoot with NOT_PHASED (1 &lt;&lt; 31, the sign bit), which
            /// passes every phase check whatever phase a list is in. While dataRoot is still null,
            /// Update_ writes nothing, but initialized becomes true anyway.
            /// </summary>
            public void Update()
            {
                Update_(dataRoot, NOT_PHASED);
                initialized = true;
            }

            public void StopTracking()
            {
            }

            /// <summary>
            /// No element of this layout is registered as unloadable, so every connection id is
            /// rejected with ArgumentException.
            /// </summary>
            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            /// <summary>
            /// A null root returns false and keeps the old one; otherwise the object is cast
            /// through the WinRT As extension. DataContextChangedHandler uses the return value to
            /// decide whether to refresh.
            /// </summary>
            public bool SetDataRoot(global::System.Object newDataRoot)
            {
                if (newDataRoot != null)
                {
                    dataRoot = global::WinRT.CastExtensions.As<global::velsaRa.Presentation.ViewModels.Pages.TokenCardRow>(newDataRoot);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// The element is held weakly so this binding object does not keep it alive. This must
            /// run before the first LookupConverter call, which reads it.
            /// </summary>
            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            /// <summary>
            /// The first call takes Resources from the lookup root, caches them in localResources
            /// and drops the weak reference, so later calls never touch the root again. A key not
            /// found in that dictionary is read from Application.Current.Resources instead.
            /// </summary>
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key) {
                if (localResources == null) {
                    global::Microsoft.UI.Xaml.FrameworkElement lookupRoot;
                    converterLookupRoot.TryGetTarget(out lookupRoot);
                    localResources = lookupRoot.Resources;
                    converterLookupRoot = null;
                }
                // Whichever dictionary supplies the key, the stored object is cast to
                // IValueConverter, so the resource under each key used below must implement it.
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(localResources.ContainsKey(key) ? localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }
            // Update methods for each path node used in binding steps.
            private void Update_(global::velsaRa.Presentation.ViewModels.Pages.TokenCardRow obj, int phase)
            {
                // A null row writes nothing, and leaves every control with its earlier value. Both
                // this check and each property method's own check must pass for a write to happen.
                if (obj != null && (phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // Two controls take values from more than one property. obj4 gets
                        // BorderBrush from PillVariant and Visibility from HasPill; obj6 gets
                        // Foreground from PillVariant and Text from PillText. Each call writes its
                        // own property, so the order does not change the result.
                        Update_Id(obj.Id, phase);
                        Update_PillVariant(obj.PillVariant, phase);
                        Update_HasPill(obj.HasPill, phase);
                        Update_IsSelected(obj.IsSelected, phase);
                        Update_PillText(obj.PillText, phase);
                        Update_Title(obj.Title, phase);
                        Update_Detail(obj.Detail, phase);
                        Update_Serial(obj.Serial, phase);
                        Update_Glyph(obj.Glyph, phase);
                        Update_Tint(obj.Tint, phase);
                }
            }
            private void Update_Id(global::System.String obj, int phase)
            {
                // Unlike the other targets, the button is reached through obj3.Target and checked
                // first, so a collected button is skipped rather than passed to the setter.
                if ((phase & (NOT_PHASED | (1 << 0))) != 0 && obj3.Target as  global::Microsoft.UI.Xaml.Controls.Button != null)
                {
                        // Puts the row's Id into the button's Tag, so code holding the button can
                        // read which row it shows.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(obj3.Target as  global::Microsoft.UI.Xaml.Controls.Button, obj, null);
                }
            }
            private void Update_PillVariant(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // The converter under "StatusVariantBrushConverter" is looked up and run
                        // once per target, so the border and the pill text get brushes from the
                        // same PillVariant string.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_BorderBrush(obj4, (global::Microsoft.UI.Xaml.Media.Brush)(this.LookupConverter("StatusVariantBrushConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(obj6, (global::Microsoft.UI.Xaml.Media.Brush)(this.LookupConverter("StatusVariantBrushConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                }
            }
            private void Update_HasPill(global::System.Boolean obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // HasPill shows or hides the whole obj4 border through the converter under
                        // "BoolToVisibilityConverter". Unlike the brush and text setters, the
                        // Visibility setter takes no third argument.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj4, (global::Microsoft.UI.Xaml.Visibility)(this.LookupConverter("BoolToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_IsSelected(global::System.Boolean obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // IsSelected drives only obj5's visibility, through the same boolean
                        // converter used for the pill.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj5, (global::Microsoft.UI.Xaml.Visibility)(this.LookupConverter("BoolToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_PillText(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // obj6 shows the pill text, while its colour comes from
                        // Update_PillVariant.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj6, obj, null);
                }
            }
            private void Update_Title(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // Title is written to obj7 as given, with no converter, so a null Title
                        // reaches the setter unchanged.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj7, obj, null);
                }
            }
            private void Update_Detail(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // obj8 takes both its text and its visibility from Detail. The visibility
                        // comes from the converter under "StringNonEmptyToVisibilityConverter".
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj8, obj, null);
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj8, (global::Microsoft.UI.Xaml.Visibility)(this.LookupConverter("StringNonEmptyToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Serial(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // Serial is written to obj9 without conversion.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj9, obj, null);
                }
            }
            private void Update_Glyph(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // Glyph sets the icon character of obj10; its colour is set separately
                        // from Tint.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj10, obj, null);
                }
            }
            private void Update_Tint(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // obj10's brush comes from Tint, not from PillVariant, through the same
                        // status brush converter.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj10, (global::Microsoft.UI.Xaml.Media.Brush)(this.LookupConverter("StatusVariantBrushConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                }
            }
        }

        /// <summary>
        /// Binds IssueStepRow items. It keeps the StackPanel obj180 weakly and a TextBlock, a
        /// FontIcon and a ProgressRing as plain fields, and follows the same Connect,
        /// ProcessBindings and Update flow as the TokenCardRow class.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.velsaRa_ClientVtableClasses.velsaRa_Client_Views_Pages_TokensPage_TokensPage_obj180_BindingsWinRTTypeDetails))]
        private class TokensPage_obj180_Bindings: global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::velsaRa.Client.Views.Pages.TokensPage.ITokensPage_Bindings
        {
            /// <summary>
            /// Row from the most recent non-null SetDataRoot. Update and Initialize read it; it
            /// stays null until the first row arrives.
            /// </summary>
            private global::velsaRa.Presentation.ViewModels.Pages.IssueStepRow dataRoot;
            /// <summary>
            /// Becomes true after a phase-0 ProcessBindings or an Update, and from then on
            /// Initialize does nothing.
            /// </summary>
            private bool initialized = false;
            /// <summary>
            /// NOT_PHASED is the sign bit, int.MinValue. It is ORed into every phase mask so
            /// unphased updates pass all checks.
            /// </summary>
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);

            /// <summary>
            /// Stays null until the first LookupConverter call, which fills it from the lookup
            /// root's Resources.
            /// </summary>
            private global::Microsoft.UI.Xaml.ResourceDictionary localResources = 
                null;

            /// <summary>
            /// Set by SetConverterLookupRoot and cleared by the first LookupConverter call once the
            /// resources are cached.
            /// </summary>
            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot = 
                null;
            /// <summary>
            /// Makes sure the DataContextChanged handler on obj180 is removed at most once.
            /// </summary>
            private bool removedDataContextHandler;
            /// <summary>
            /// Only this StackPanel is held weakly; it is the element whose DataContextChanged
            /// handler ProcessBindings removes.
            /// </summary>
            private global::System.WeakReference obj180;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj181;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj182;
            private global::Microsoft.UI.Xaml.Controls.ProgressRing obj183;

            /// <summary>
            /// TokensPage_obj180_Bindings
            /// </summary>
            public TokensPage_obj180_Bindings()
            {
            }
    
            // IComponentConnector
            public void Connect(int connectionId, global::System.Object target)
            {
                // Ids 180 to 183 fill the four fields, and any other id is ignored. Each target is
                // cast with the WinRT As extension to the control type its field holds.
                switch(connectionId)
                {
                    case 180:
                        obj180 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target));
                        break;
                    case 181:
                        obj181 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 182:
                        obj182 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                        break;
                    case 183:
                        obj183 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                        break;
                    default:
                        break;
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                // Always returns null, so no connection id gets a separate connector from this
                // class.
                return null; 
            }

            /// <summary>
            /// Handler for data context changed events.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                // A null NewValue leaves both the stored row and the controls unchanged; only a
                // non-null value triggers a full unphased Update.
                if (SetDataRoot(args.NewValue))
                {
                    Update();
                }
            }

            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }

            /// <summary>
            /// Adapts the container-content-changing event arguments to the four-argument overload.
            /// The phase is cast from the event's unsigned value, and the returned next phase is
            /// always -1.
            /// </summary>
            public int ProcessBindings(
                global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            public void ResetTemplate()
            {
                Recycle();
            }

            /// <summary>
            /// Same phase handling as the TokenCardRow class: only phase 0 writes values, and
            /// itemIndex is not read.
            /// </summary>
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;
                    SetDataRoot(item);
                    if (!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        // If obj180 has been collected, Target yields null and the unsubscribe is
                        // skipped.
                        global::Microsoft.UI.Xaml.Controls.StackPanel element0 = obj180.Target as global::Microsoft.UI.Xaml.Controls.StackPanel;
                        if(element0!= null)
                        {
                            element0.DataContextChanged -= DataContextChangedHandler;
                        }
                    }
                    initialized = true;
                }
                // The item is cast to IssueStepRow before Update_, so the row reaches the property
                // methods without going through dataRoot.
                Update_(global::WinRT.CastExtensions.As<global::velsaRa.Presentation.ViewModels.Pages.IssueStepRow>(item), 1 << phase);
            }

            public void Recycle()
            {
            }

            public void Initialize()
            {
                // Skipped once ProcessBindings phase 0 or Update has run.
                if (!initialized)
                {
                    Update();
                }
            }
            
            public void Update()
            {
                // The NOT_PHASED mask makes all four property writes run for the stored row.
                Update_(dataRoot, NOT_PHASED);
                initialized = true;
            }

            public void StopTracking()
            {
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(global::System.Object newDataRoot)
            {
                if (newDataRoot != null)
                {
                    // The row is stored for later Update calls; the controls are not changed here.
                    dataRoot = global::WinRT.CastExtensions.As<global::velsaRa.Presentation.ViewModels.Pages.IssueStepRow>(newDataRoot);
                    return true;
                }
                return false;
            }

            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            /// <summary>
            /// Same lazy caching as the first class. If the weak lookup root has been collected
            /// before the first call, lookupRoot is null when its Resources are read.
            /// </summary>
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key) {
                if (localResources == null) {
                    global::Microsoft.UI.Xaml.FrameworkElement lookupRoot;
                    converterLookupRoot.TryGetTarget(out lookupRoot);
                    localResources = lookupRoot.Resources;
                    converterLookupRoot = null;
                }
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(localResources.ContainsKey(key) ? localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }
            // Update methods for each path node used in binding steps.
            private void Update_(global::velsaRa.Presentation.ViewModels.Pages.IssueStepRow obj, int phase)
            {
                // A null row or a phase bit other than 1 or NOT_PHASED writes nothing.
                if (obj != null && (phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // Variant colours both obj181 and obj182, while Text and Glyph fill those
                        // same two controls, so one row styles the text and the icon together.
                        Update_Text(obj.Text, phase);
                        Update_Variant(obj.Variant, phase);
                        Update_Glyph(obj.Glyph, phase);
                        Update_Running(obj.Running, phase);
                }
            }
            private void Update_Text(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj181, obj, null);
                }
            }
            private void Update_Variant(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // Both brushes come from separate runs of the status brush converter on
                        // the same Variant string.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(obj181, (global::Microsoft.UI.Xaml.Media.Brush)(this.LookupConverter("StatusVariantBrushConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj182, (global::Microsoft.UI.Xaml.Media.Brush)(this.LookupConverter("StatusVariantBrushConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                }
            }
            private void Update_Glyph(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // The icon character comes straight from Glyph.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj182, obj, null);
                }
            }
            private void Update_Running(global::System.Boolean obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // Running switches the ProgressRing on or off directly, with no converter,
                        // because the property is already boolean.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj183, obj);
                }
            }
        }

        /// <summary>
        /// Binds TokenCertRow items. It keeps the StackPanel obj219 weakly, plus a Button, a
        /// StackPanel, eight TextBlocks, a Border and a FontIcon as plain fields, and follows the
        /// same flow as the other two classes.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.velsaRa_ClientVtableClasses.velsaRa_Client_Views_Pages_TokensPage_TokensPage_obj219_BindingsWinRTTypeDetails))]
        private class TokensPage_obj219_Bindings: global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::velsaRa.Client.Views.Pages.TokensPage.ITokensPage_Bindings
        {
            /// <summary>
            /// Holds the last non-null row for Update and Initialize.
            /// </summary>
            private global::velsaRa.Presentation.ViewModels.Pages.TokenCertRow dataRoot;
            private bool initialized = false;
            /// <summary>
            /// Sign-bit flag, as in the other classes, that lets Update bypass the phase checks.
            /// </summary>
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);

            private global::Microsoft.UI.Xaml.ResourceDictionary localResources = 
                null;

            private global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement> converterLookupRoot = 
                null;
            private bool removedDataContextHandler;
            /// <summary>
            /// Held weakly and used only to detach DataContextChangedHandler during the first
            /// phase-0 ProcessBindings.
            /// </summary>
            private global::System.WeakReference obj219;
            private global::Microsoft.UI.Xaml.Controls.Button obj220;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj221;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj222;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj223;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj224;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj225;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj226;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj227;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj228;
            private global::Microsoft.UI.Xaml.Controls.Border obj229;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj230;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj231;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj232;

            /// <summary>
            /// TokensPage_obj219_Bindings
            /// </summary>
            public TokensPage_obj219_Bindings()
            {
            }
    
            // IComponentConnector
            public void Connect(int connectionId, global::System.Object target)
            {
                // Ids 219 to 232 each fill one field; any other id is ignored.
                switch(connectionId)
                {
                    case 219:
                        obj219 = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target));
                        break;
                    case 220:
                        obj220 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                        break;
                    case 221:
                        obj221 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        break;
                    case 222:
                        obj222 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 223:
                        obj223 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 224:
                        obj224 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 225:
                        obj225 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 226:
                        obj226 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 227:
                        obj227 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 228:
                        obj228 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 229:
                        obj229 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                        break;
                    case 230:
                        obj230 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    case 231:
                        obj231 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                        break;
                    case 232:
                        obj232 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        break;
                    default:
                        break;
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
            [global::System.Diagnostics.DebuggerNonUserCode]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null; 
            }

            /// <summary>
            /// Handler for data context changed events.
            /// </summary>
            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                // Refreshes all fourteen targets only when the new data context is not null.
                if (SetDataRoot(args.NewValue))
                {
                    Update();
                }
            }

            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }

            public int ProcessBindings(
                global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            public void ResetTemplate()
            {
                Recycle();
            }

            /// <summary>
            /// Only phase 0 stores the row and writes values; itemIndex is not used.
            /// </summary>
            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;
                    SetDataRoot(item);
                    if (!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        // A collected obj219 gives null here, and the detach is skipped while the
                        // flag stays set.
                        global::Microsoft.UI.Xaml.Controls.StackPanel element0 = obj219.Target as global::Microsoft.UI.Xaml.Controls.StackPanel;
                        if(element0!= null)
                        {
                            element0.DataContextChanged -= DataContextChangedHandler;
                        }
                    }
                    initialized = true;
                }
                // Casts the item to TokenCertRow, so every property method sees the list's own row
                // object.
                Update_(global::WinRT.CastExtensions.As<global::velsaRa.Presentation.ViewModels.Pages.TokenCertRow>(item), 1 << phase);
            }

            public void Recycle()
            {
            }

            public void Initialize()
            {
                if (!initialized)
                {
                    Update();
                }
            }
            
            public void Update()
            {
                // Writes every property of the stored row regardless of list phase.
                Update_(dataRoot, NOT_PHASED);
                initialized = true;
            }

            public void StopTracking()
            {
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(global::System.Object newDataRoot)
            {
                if (newDataRoot != null)
                {
                    // Replaces the stored row; SetDataRoot alone does not refresh the controls.
                    dataRoot = global::WinRT.CastExtensions.As<global::velsaRa.Presentation.ViewModels.Pages.TokenCertRow>(newDataRoot);
                    return true;
                }
                return false;
            }

            public void SetConverterLookupRoot(global::Microsoft.UI.Xaml.FrameworkElement rootElement)
            {
                converterLookupRoot = new global::System.WeakReference<global::Microsoft.UI.Xaml.FrameworkElement>(rootElement);
            }

            /// <summary>
            /// Resources are cached after the first call and the weak root is dropped. Keys not
            /// found locally fall back to the application's resources.
            /// </summary>
            public global::Microsoft.UI.Xaml.Data.IValueConverter LookupConverter(string key) {
                if (localResources == null) {
                    global::Microsoft.UI.Xaml.FrameworkElement lookupRoot;
                    converterLookupRoot.TryGetTarget(out lookupRoot);
                    localResources = lookupRoot.Resources;
                    converterLookupRoot = null;
                }
                return (global::Microsoft.UI.Xaml.Data.IValueConverter)(localResources.ContainsKey(key) ? localResources[key] : global::Microsoft.UI.Xaml.Application.Current.Resources[key]);
            }
            // Update methods for each path node used in binding steps.
            private void Update_(global::velsaRa.Presentation.ViewModels.Pages.TokenCertRow obj, int phase)
            {
                // Fourteen properties feed thirteen controls. obj222 takes Text from Holder and
                // Visibility from HasCert; obj230 takes Foreground from PillVariant and Text from
                // PillText.
                if (obj != null && (phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        Update_Role(obj.Role, phase);
                        Update_Expanded(obj.Expanded, phase);
                        Update_Holder(obj.Holder, phase);
                        Update_HasCert(obj.HasCert, phase);
                        Update_KeyText(obj.KeyText, phase);
                        Update_ObjectId(obj.ObjectId, phase);
                        Update_SubjectDn(obj.SubjectDn, phase);
                        Update_IssuerDn(obj.IssuerDn, phase);
                        Update_Dates(obj.Dates, phase);
                        Update_Serial(obj.Serial, phase);
                        Update_PillVariant(obj.PillVariant, phase);
                        Update_PillText(obj.PillText, phase);
                        Update_Glyph(obj.Glyph, phase);
                        Update_Title(obj.Title, phase);
                }
            }
            private void Update_Role(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // Role is stored in obj220's Tag rather than displayed.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Tag(obj220, obj, null);
                }
            }
            private void Update_Expanded(global::System.Boolean obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // Expanded shows or hides the obj221 panel through the boolean visibility
                        // converter.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj221, (global::Microsoft.UI.Xaml.Visibility)(this.LookupConverter("BoolToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Holder(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // Holder fills obj222's text, while Update_HasCert sets that same block's
                        // visibility.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj222, obj, null);
                }
            }
            private void Update_HasCert(global::System.Boolean obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // When HasCert is false, the holder text block is hidden whatever text it
                        // holds.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj222, (global::Microsoft.UI.Xaml.Visibility)(this.LookupConverter("BoolToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_KeyText(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // KeyText is written to obj223 without conversion.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj223, obj, null);
                }
            }
            private void Update_ObjectId(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // ObjectId is written to obj224 without conversion.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj224, obj, null);
                }
            }
            private void Update_SubjectDn(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // SubjectDn sets both the text and the visibility of obj225.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj225, obj, null);
                        // The visibility comes from the converter under
                        // "StringNonEmptyToVisibilityConverter" applied to the same SubjectDn
                        // string.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj225, (global::Microsoft.UI.Xaml.Visibility)(this.LookupConverter("StringNonEmptyToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_IssuerDn(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // IssuerDn fills obj226 the same way: text first, then visibility from the
                        // string non-empty converter.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj226, obj, null);
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj226, (global::Microsoft.UI.Xaml.Visibility)(this.LookupConverter("StringNonEmptyToVisibilityConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
                }
            }
            private void Update_Dates(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // Dates arrives as a single string and is shown as it is.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj227, obj, null);
                }
            }
            private void Update_Serial(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // Serial is written to obj228 without conversion.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj228, obj, null);
                }
            }
            private void Update_PillVariant(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // The pill border's BorderBrush and obj230's Foreground come from two runs
                        // of the status brush converter on PillVariant.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Border_BorderBrush(obj229, (global::Microsoft.UI.Xaml.Media.Brush)(this.LookupConverter("StatusVariantBrushConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(obj230, (global::Microsoft.UI.Xaml.Media.Brush)(this.LookupConverter("StatusVariantBrushConverter")).Convert(obj, typeof(global::Microsoft.UI.Xaml.Media.Brush), null, null), null);
                }
            }
            private void Update_PillText(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // obj230 shows the pill text, and Update_PillVariant colours it.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj230, obj, null);
                }
            }
            private void Update_Glyph(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // Glyph sets obj231's icon character; this class gives the icon no brush
                        // binding.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj231, obj, null);
                }
            }
            private void Update_Title(global::System.String obj, int phase)
            {
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                        // Title is written to obj232 as given, with no converter.
                        global::velsaRa.Client.Views.Pages.TokensPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj232, obj, null);
                }
            }
        }
    }
}
