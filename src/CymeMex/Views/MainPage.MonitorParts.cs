#pragma warning disable 108 
#pragma warning disable 114 
#pragma warning disable 649 
#pragma warning disable 1591 
#pragma warning disable 8019 
#pragma warning disable 168 
#pragma warning disable 419
#nullable enable

namespace CymeMex.Views
{
    public sealed partial class MainPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        private sealed partial class PageParts
        {
            /// <summary>
            /// Stores the dot in the page's Digital3Indicator field first, so BuildTree can read
            /// that field as soon as this returns.
            /// </summary>
            internal void ApplyDigital3Indicator(global::Microsoft.UI.Xaml.Shapes.Ellipse __p1)
            {
                __that.Digital3Indicator = __p1;
                // Set as a theme resource, so the fill follows light and dark theme changes. The
                // input's state shows through Opacity, not colour.
                global::Uno.UI.ResourceResolverSingleton.Instance.ApplyResource((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Shapes.Shape.FillProperty, (object)"AccentFillColorDefaultBrush", isThemeResourceExtension: true, isHotReloadSupported: false, context: GlobalStaticResources.__ParseContext_);
                // Opacity follows ViewModel.SelectedDevice.Monitor.Digital3 through BoolToOpacity.
                // When that path cannot be read, with no device or no monitor, the "0.15" fallback
                // leaves the dot dim rather than lit. The string is turned into the double that
                // Opacity takes.
                global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.UIElement.OpacityProperty, (global::Microsoft.UI.Xaml.Data.BindingBase)global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, Converter = (global::Microsoft.UI.Xaml.Data.IValueConverter)global::Uno.UI.ResourceResolverSingleton.Instance.ResolveResourceStatic((object)"BoolToOpacity", typeof(global::Microsoft.UI.Xaml.Data.IValueConverter), (object)GlobalStaticResources.__ParseContext_), FallbackValue = (object)"0.15" }, (object)__that, new global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApplyWithParamHandler((___b, ___t) => global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, (___ctx) => (___ctx as global::CymeMex.Views.MainPage) is { } d ? (global::CymeMex.Views.MainPage.TryGetInstance_xBind_28(d, out var result) ? (true, result) : (false, null)) : (false, null), null, (string[]?)new string[1] { "ViewModel.SelectedDevice.Monitor.Digital3" }))));
                // Relative URIs in this element resolve against the page's markup.
                global::Uno.UI.FrameworkElementHelper.SetBaseUri((global::Microsoft.UI.Xaml.FrameworkElement)__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
                ((global::Microsoft.UI.Xaml.FrameworkElement)__p1).CreationComplete();
            }

            /// <summary>
            /// Mirrors Digital3 with Digital4 and TryGetInstance_xBind_29. A change to one dot's
            /// fill or fallback belongs on both.
            /// </summary>
            internal void ApplyDigital4Indicator(global::Microsoft.UI.Xaml.Shapes.Ellipse __p1)
            {
                __that.Digital4Indicator = __p1;
                global::Uno.UI.ResourceResolverSingleton.Instance.ApplyResource((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Shapes.Shape.FillProperty, (object)"AccentFillColorDefaultBrush", isThemeResourceExtension: true, isHotReloadSupported: false, context: GlobalStaticResources.__ParseContext_);
                global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.UIElement.OpacityProperty, (global::Microsoft.UI.Xaml.Data.BindingBase)global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, Converter = (global::Microsoft.UI.Xaml.Data.IValueConverter)global::Uno.UI.ResourceResolverSingleton.Instance.ResolveResourceStatic((object)"BoolToOpacity", typeof(global::Microsoft.UI.Xaml.Data.IValueConverter), (object)GlobalStaticResources.__ParseContext_), FallbackValue = (object)"0.15" }, (object)__that, new global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApplyWithParamHandler((___b, ___t) => global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, (___ctx) => (___ctx as global::CymeMex.Views.MainPage) is { } d ? (global::CymeMex.Views.MainPage.TryGetInstance_xBind_29(d, out var result) ? (true, result) : (false, null)) : (false, null), null, (string[]?)new string[1] { "ViewModel.SelectedDevice.Monitor.Digital4" }))));
                global::Uno.UI.FrameworkElementHelper.SetBaseUri((global::Microsoft.UI.Xaml.FrameworkElement)__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
                ((global::Microsoft.UI.Xaml.FrameworkElement)__p1).CreationComplete();
            }

            internal void ApplyDigitalInputsPanel(global::Microsoft.UI.Xaml.Controls.StackPanel __p1)
            {
                __that.DigitalInputsPanel = __p1;
                // The panel, with its label and dots, is collapsed unless HasDigitalInputs is
                // true. The "Collapsed" fallback hides it while the path cannot be read.
                global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.UIElement.VisibilityProperty, (global::Microsoft.UI.Xaml.Data.BindingBase)global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, FallbackValue = (object)"Collapsed" }, (object)__that, new global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApplyWithParamHandler((___b, ___t) => global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, (___ctx) => (___ctx as global::CymeMex.Views.MainPage) is { } d ? (global::CymeMex.Views.MainPage.TryGetInstance_xBind_30(d, out var result) ? (true, result) : (false, null)) : (false, null), null, (string[]?)new string[1] { "ViewModel.SelectedDevice.Monitor.HasDigitalInputs" }))));
                global::Uno.UI.FrameworkElementHelper.SetBaseUri((global::Microsoft.UI.Xaml.FrameworkElement)__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
                ((global::Microsoft.UI.Xaml.FrameworkElement)__p1).CreationComplete();
            }

            /// <summary>
            /// Unlike the indicators, the label's text comes from the monitor, through
            /// DigitalOutputsLabel.
            /// </summary>
            internal void ApplyDigitalOutputsLabel(global::Microsoft.UI.Xaml.Controls.TextBlock __p1)
            {
                __that.DigitalOutputsLabel = __p1;
                // The "Digital outputs" fallback keeps a caption while no monitor can be read.
                global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Controls.TextBlock.TextProperty, (global::Microsoft.UI.Xaml.Data.BindingBase)global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, FallbackValue = (object)"Digital outputs" }, (object)__that, new global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApplyWithParamHandler((___b, ___t) => global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, (___ctx) => (___ctx as global::CymeMex.Views.MainPage) is { } d ? (global::CymeMex.Views.MainPage.TryGetInstance_xBind_31(d, out var result) ? (true, result) : (false, null)) : (false, null), null, (string[]?)new string[1] { "ViewModel.SelectedDevice.Monitor.DigitalOutputsLabel" }))));
                // The style is applied after the Text binding. A Text setter in that style could
                // not replace the local binding.
                global::Uno.UI.ResourceResolverSingleton.Instance.ApplyResource((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.FrameworkElement.StyleProperty, (object)"FieldLabel", isThemeResourceExtension: false, isHotReloadSupported: false, context: GlobalStaticResources.__ParseContext_);
                global::Uno.UI.FrameworkElementHelper.SetBaseUri((global::Microsoft.UI.Xaml.FrameworkElement)__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
                ((global::Microsoft.UI.Xaml.FrameworkElement)__p1).CreationComplete();
            }

            /// <summary>
            /// The four output dots differ only in their field, their TryGetInstance_xBind number,
            /// 32 to 35, and their path, DigitalOut1 to DigitalOut4. All four share the accent fill
            /// and the dim "0.15" fallback, so an edit to one belongs on all four.
            /// </summary>
            internal void ApplyDigitalOut1Indicator(global::Microsoft.UI.Xaml.Shapes.Ellipse __p1)
            {
                __that.DigitalOut1Indicator = __p1;
                global::Uno.UI.ResourceResolverSingleton.Instance.ApplyResource((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Shapes.Shape.FillProperty, (object)"AccentFillColorDefaultBrush", isThemeResourceExtension: true, isHotReloadSupported: false, context: GlobalStaticResources.__ParseContext_);
                // Lit or dim by DigitalOut1 through BoolToOpacity.
                global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.UIElement.OpacityProperty, (global::Microsoft.UI.Xaml.Data.BindingBase)global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, Converter = (global::Microsoft.UI.Xaml.Data.IValueConverter)global::Uno.UI.ResourceResolverSingleton.Instance.ResolveResourceStatic((object)"BoolToOpacity", typeof(global::Microsoft.UI.Xaml.Data.IValueConverter), (object)GlobalStaticResources.__ParseContext_), FallbackValue = (object)"0.15" }, (object)__that, new global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApplyWithParamHandler((___b, ___t) => global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, (___ctx) => (___ctx as global::CymeMex.Views.MainPage) is { } d ? (global::CymeMex.Views.MainPage.TryGetInstance_xBind_32(d, out var result) ? (true, result) : (false, null)) : (false, null), null, (string[]?)new string[1] { "ViewModel.SelectedDevice.Monitor.DigitalOut1" }))));
                global::Uno.UI.FrameworkElementHelper.SetBaseUri((global::Microsoft.UI.Xaml.FrameworkElement)__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
                ((global::Microsoft.UI.Xaml.FrameworkElement)__p1).CreationComplete();
            }

            internal void ApplyDigitalOut2Indicator(global::Microsoft.UI.Xaml.Shapes.Ellipse __p1)
            {
                __that.DigitalOut2Indicator = __p1;
                global::Uno.UI.ResourceResolverSingleton.Instance.ApplyResource((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Shapes.Shape.FillProperty, (object)"AccentFillColorDefaultBrush", isThemeResourceExtension: true, isHotReloadSupported: false, context: GlobalStaticResources.__ParseContext_);
                global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.UIElement.OpacityProperty, (global::Microsoft.UI.Xaml.Data.BindingBase)global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, Converter = (global::Microsoft.UI.Xaml.Data.IValueConverter)global::Uno.UI.ResourceResolverSingleton.Instance.ResolveResourceStatic((object)"BoolToOpacity", typeof(global::Microsoft.UI.Xaml.Data.IValueConverter), (object)GlobalStaticResources.__ParseContext_), FallbackValue = (object)"0.15" }, (object)__that, new global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApplyWithParamHandler((___b, ___t) => global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, (___ctx) => (___ctx as global::CymeMex.Views.MainPage) is { } d ? (global::CymeMex.Views.MainPage.TryGetInstance_xBind_33(d, out var result) ? (true, result) : (false, null)) : (false, null), null, (string[]?)new string[1] { "ViewModel.SelectedDevice.Monitor.DigitalOut2" }))));
                global::Uno.UI.FrameworkElementHelper.SetBaseUri((global::Microsoft.UI.Xaml.FrameworkElement)__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
                ((global::Microsoft.UI.Xaml.FrameworkElement)__p1).CreationComplete();
            }

            internal void ApplyDigitalOut3Indicator(global::Microsoft.UI.Xaml.Shapes.Ellipse __p1)
            {
                __that.DigitalOut3Indicator = __p1;
                global::Uno.UI.ResourceResolverSingleton.Instance.ApplyResource((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Shapes.Shape.FillProperty, (object)"AccentFillColorDefaultBrush", isThemeResourceExtension: true, isHotReloadSupported: false, context: GlobalStaticResources.__ParseContext_);
                global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.UIElement.OpacityProperty, (global::Microsoft.UI.Xaml.Data.BindingBase)global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, Converter = (global::Microsoft.UI.Xaml.Data.IValueConverter)global::Uno.UI.ResourceResolverSingleton.Instance.ResolveResourceStatic((object)"BoolToOpacity", typeof(global::Microsoft.UI.Xaml.Data.IValueConverter), (object)GlobalStaticResources.__ParseContext_), FallbackValue = (object)"0.15" }, (object)__that, new global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApplyWithParamHandler((___b, ___t) => global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, (___ctx) => (___ctx as global::CymeMex.Views.MainPage) is { } d ? (global::CymeMex.Views.MainPage.TryGetInstance_xBind_34(d, out var result) ? (true, result) : (false, null)) : (false, null), null, (string[]?)new string[1] { "ViewModel.SelectedDevice.Monitor.DigitalOut3" }))));
                global::Uno.UI.FrameworkElementHelper.SetBaseUri((global::Microsoft.UI.Xaml.FrameworkElement)__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
                ((global::Microsoft.UI.Xaml.FrameworkElement)__p1).CreationComplete();
            }

            internal void ApplyDigitalOut4Indicator(global::Microsoft.UI.Xaml.Shapes.Ellipse __p1)
            {
                __that.DigitalOut4Indicator = __p1;
                global::Uno.UI.ResourceResolverSingleton.Instance.ApplyResource((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Shapes.Shape.FillProperty, (object)"AccentFillColorDefaultBrush", isThemeResourceExtension: true, isHotReloadSupported: false, context: GlobalStaticResources.__ParseContext_);
                global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.UIElement.OpacityProperty, (global::Microsoft.UI.Xaml.Data.BindingBase)global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, Converter = (global::Microsoft.UI.Xaml.Data.IValueConverter)global::Uno.UI.ResourceResolverSingleton.Instance.ResolveResourceStatic((object)"BoolToOpacity", typeof(global::Microsoft.UI.Xaml.Data.IValueConverter), (object)GlobalStaticResources.__ParseContext_), FallbackValue = (object)"0.15" }, (object)__that, new global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApplyWithParamHandler((___b, ___t) => global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, (___ctx) => (___ctx as global::CymeMex.Views.MainPage) is { } d ? (global::CymeMex.Views.MainPage.TryGetInstance_xBind_35(d, out var result) ? (true, result) : (false, null)) : (false, null), null, (string[]?)new string[1] { "ViewModel.SelectedDevice.Monitor.DigitalOut4" }))));
                global::Uno.UI.FrameworkElementHelper.SetBaseUri((global::Microsoft.UI.Xaml.FrameworkElement)__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
                ((global::Microsoft.UI.Xaml.FrameworkElement)__p1).CreationComplete();
            }

            internal void ApplyDigitalOutputsPanel(global::Microsoft.UI.Xaml.Controls.StackPanel __p1)
            {
                __that.DigitalOutputsPanel = __p1;
                // Collapsed unless HasDigitalOutputs is true. The fallback hides the label and all
                // four dots together when there is no monitor.
                global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.UIElement.VisibilityProperty, (global::Microsoft.UI.Xaml.Data.BindingBase)global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, FallbackValue = (object)"Collapsed" }, (object)__that, new global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApplyWithParamHandler((___b, ___t) => global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, (___ctx) => (___ctx as global::CymeMex.Views.MainPage) is { } d ? (global::CymeMex.Views.MainPage.TryGetInstance_xBind_36(d, out var result) ? (true, result) : (false, null)) : (false, null), null, (string[]?)new string[1] { "ViewModel.SelectedDevice.Monitor.HasDigitalOutputs" }))));
                global::Uno.UI.FrameworkElementHelper.SetBaseUri((global::Microsoft.UI.Xaml.FrameworkElement)__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
                ((global::Microsoft.UI.Xaml.FrameworkElement)__p1).CreationComplete();
            }

            /// <summary>
            /// Style only and no binding, so InputTitle is left out of xBound and needs no
            /// ApplyXBind.
            /// </summary>
            internal void ApplyInputTitle(global::Microsoft.UI.Xaml.Controls.TextBlock __p1)
            {
                __that.InputTitle = __p1;
                global::Uno.UI.ResourceResolverSingleton.Instance.ApplyResource((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.FrameworkElement.StyleProperty, (object)"SectionTitle", isThemeResourceExtension: false, isHotReloadSupported: false, context: GlobalStaticResources.__ParseContext_);
                global::Uno.UI.FrameworkElementHelper.SetBaseUri((global::Microsoft.UI.Xaml.FrameworkElement)__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
                ((global::Microsoft.UI.Xaml.FrameworkElement)__p1).CreationComplete();
            }

            internal void ApplyInputDetailText(global::Microsoft.UI.Xaml.Controls.TextBlock __p1)
            {
                __that.InputDetailText = __p1;
                // The empty fallback clears the input detail when no monitor can be read, rather
                // than keeping the previous device's text.
                global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Controls.TextBlock.TextProperty, (global::Microsoft.UI.Xaml.Data.BindingBase)global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, FallbackValue = (object)"" }, (object)__that, new global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApplyWithParamHandler((___b, ___t) => global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, (___ctx) => (___ctx as global::CymeMex.Views.MainPage) is { } d ? (global::CymeMex.Views.MainPage.TryGetInstance_xBind_37(d, out var result) ? (true, result) : (false, null)) : (false, null), null, (string[]?)new string[1] { "ViewModel.SelectedDevice.Monitor.InputDetail" }))));
                global::Uno.UI.FrameworkElementHelper.SetBaseUri((global::Microsoft.UI.Xaml.FrameworkElement)__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
                ((global::Microsoft.UI.Xaml.FrameworkElement)__p1).CreationComplete();
            }

            internal void ApplyInputLevelsGrid(global::CymeMex.Views.DmxLevelGrid __p1)
            {
                __that.InputLevelsGrid = __p1;
                // Levels is one-way with no fallback, unlike the text and opacity bindings around
                // it.
                global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::CymeMex.Views.DmxLevelGrid.LevelsProperty, (global::Microsoft.UI.Xaml.Data.BindingBase)global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay }, (object)__that, new global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApplyWithParamHandler((___b, ___t) => global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, (___ctx) => (___ctx as global::CymeMex.Views.MainPage) is { } d ? (global::CymeMex.Views.MainPage.TryGetInstance_xBind_38(d, out var result) ? (true, result) : (false, null)) : (false, null), null, (string[]?)new string[1] { "ViewModel.SelectedDevice.Monitor.InputLevels" }))));
                // Dims the input grid by InputOpacity. Its fallback is "1", so the grid shows at
                // full strength when the path cannot be read, unlike the indicators, which fall
                // back to 0.15.
                global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.UIElement.OpacityProperty, (global::Microsoft.UI.Xaml.Data.BindingBase)global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, FallbackValue = (object)"1" }, (object)__that, new global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApplyWithParamHandler((___b, ___t) => global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, (___ctx) => (___ctx as global::CymeMex.Views.MainPage) is { } d ? (global::CymeMex.Views.MainPage.TryGetInstance_xBind_39(d, out var result) ? (true, result) : (false, null)) : (false, null), null, (string[]?)new string[1] { "ViewModel.SelectedDevice.Monitor.InputOpacity" }))));
                global::Uno.UI.FrameworkElementHelper.SetBaseUri((global::Microsoft.UI.Xaml.FrameworkElement)__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
                ((global::Microsoft.UI.Xaml.FrameworkElement)__p1).CreationComplete();
            }

            /// <summary>
            /// Mirrors ApplyInputTitle for the output column, with the same style and no binding.
            /// </summary>
            internal void ApplyOutputTitle(global::Microsoft.UI.Xaml.Controls.TextBlock __p1)
            {
                __that.OutputTitle = __p1;
                global::Uno.UI.ResourceResolverSingleton.Instance.ApplyResource((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.FrameworkElement.StyleProperty, (object)"SectionTitle", isThemeResourceExtension: false, isHotReloadSupported: false, context: GlobalStaticResources.__ParseContext_);
                global::Uno.UI.FrameworkElementHelper.SetBaseUri((global::Microsoft.UI.Xaml.FrameworkElement)__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
                ((global::Microsoft.UI.Xaml.FrameworkElement)__p1).CreationComplete();
            }

            internal void ApplyOutputDetailText(global::Microsoft.UI.Xaml.Controls.TextBlock __p1)
            {
                __that.OutputDetailText = __p1;
                // Mirrors the input detail, with TryGetInstance_xBind_40 and OutputDetail. The
                // empty fallback again clears stale text.
                global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Controls.TextBlock.TextProperty, (global::Microsoft.UI.Xaml.Data.BindingBase)global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, FallbackValue = (object)"" }, (object)__that, new global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApplyWithParamHandler((___b, ___t) => global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, (___ctx) => (___ctx as global::CymeMex.Views.MainPage) is { } d ? (global::CymeMex.Views.MainPage.TryGetInstance_xBind_40(d, out var result) ? (true, result) : (false, null)) : (false, null), null, (string[]?)new string[1] { "ViewModel.SelectedDevice.Monitor.OutputDetail" }))));
                global::Uno.UI.FrameworkElementHelper.SetBaseUri((global::Microsoft.UI.Xaml.FrameworkElement)__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
                ((global::Microsoft.UI.Xaml.FrameworkElement)__p1).CreationComplete();
            }
        }
    }
}
