/*
 * Builds the page's header controls in code: device detail and "no device" text, a device
 * ComboBox, Identify, Settings, Firmware, Refresh and Allow Access buttons, and a problem InfoBar.
 * Most properties are wired to ViewModel paths with x:Bind-style bindings. Each binding uses a
 * getter lambda that yields (true, value) only when the context is a MainPage and the matching
 * TryGetInstance_xBind_N call succeeds, otherwise (false, null). It also passes an array of
 * ViewModel paths that the binding tracks. Styles and a converter are looked up by resource key.
 * Two buttons get click handlers on this page, and two are registered by name.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

using Uno.UI.Xaml;

namespace CymeMex.Views
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Creates the header controls and assigns each one to its page field, so it must run
        /// before any code reads those fields. It also expects __nameScope to exist already,
        /// because two buttons are registered into it.
        /// </summary>
        private void InitializeHeader()
        {
            // FontSize is set on the page itself, so controls below it that do not set their own
            // size inherit 13.
            this.FontSize = 13d;

            // The text comes only from the binding below; nothing is set in the initializer.
            this.DeviceDetailText = new global::Microsoft.UI.Xaml.Controls.TextBlock
            {
            };
            // This is a OneWay binding to ViewModel.SelectedDevice.DetailText. The path array
            // lists the properties whose change notifications re-run the getter.
            Microsoft.UI.Xaml.Data.BindingOperations.SetBinding(this.DeviceDetailText, global::Microsoft.UI.Xaml.Controls.TextBlock.TextProperty, Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(
            new global::Microsoft.UI.Xaml.Data.Binding
            {
                // FallbackValue "" applies when the path cannot be resolved, for example when
                // SelectedDevice is null, so the text shows as empty instead of stale.
                Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay,
                FallbackValue = "",
            }, this, static (___b, ____this) =>
            {
                return ___b.SetBindingXBindProvider(____this, static (___ctx) => (___ctx is global::CymeMex.Views.MainPage ___typedCtx && global::CymeMex.Views.MainPage.TryGetInstance_xBind_15(___typedCtx, out var ___instance)) ? (true, ___instance) : (false, null), null, new[] { "ViewModel.SelectedDevice.DetailText" });
            }));
            // Visibility follows ViewModel.HasSelection. This pairs with NoDeviceText below, which
            // uses HasNoSelection, so the two texts are meant to swap places.
            Microsoft.UI.Xaml.Data.BindingOperations.SetBinding(this.DeviceDetailText, global::Microsoft.UI.Xaml.UIElement.VisibilityProperty, Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(
            new global::Microsoft.UI.Xaml.Data.Binding
            {
                Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay,
            }, this, static (___b, ____this) =>
            {
                return ___b.SetBindingXBindProvider(____this, static (___ctx) => (___ctx is global::CymeMex.Views.MainPage ___typedCtx && global::CymeMex.Views.MainPage.TryGetInstance_xBind_16(___typedCtx, out var ___instance)) ? (true, ___instance) : (false, null), null, new[] { "ViewModel.HasSelection" });
            }));

            // This text is shown in place of the device details when nothing is selected.
            this.NoDeviceText = new global::Microsoft.UI.Xaml.Controls.TextBlock
            {
            };
            // The binding is OneTime and passes no tracked paths, so the text is read once when
            // the binding applies and never refreshed afterwards.
            Microsoft.UI.Xaml.Data.BindingOperations.SetBinding(this.NoDeviceText, global::Microsoft.UI.Xaml.Controls.TextBlock.TextProperty, Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(
            new global::Microsoft.UI.Xaml.Data.Binding
            {
                Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneTime,
            }, this, static (___b, ____this) =>
            {
                return ___b.SetBindingXBindProvider(____this, static (___ctx) => (___ctx is global::CymeMex.Views.MainPage ___typedCtx && global::CymeMex.Views.MainPage.TryGetInstance_xBind_17(___typedCtx, out var ___instance)) ? (true, ___instance) : (false, null), null, null);
            }));
            // Visibility follows ViewModel.HasNoSelection, the counterpart of the HasSelection
            // binding on DeviceDetailText.
            Microsoft.UI.Xaml.Data.BindingOperations.SetBinding(this.NoDeviceText, global::Microsoft.UI.Xaml.UIElement.VisibilityProperty, Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(
            new global::Microsoft.UI.Xaml.Data.Binding
            {
                Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay,
            }, this, static (___b, ____this) =>
            {
                return ___b.SetBindingXBindProvider(____this, static (___ctx) => (___ctx is global::CymeMex.Views.MainPage ___typedCtx && global::CymeMex.Views.MainPage.TryGetInstance_xBind_18(___typedCtx, out var ___instance)) ? (true, ___instance) : (false, null), null, new[] { "ViewModel.HasNoSelection" });
            }));

            // This ComboBox lists the available devices. Its selection is kept in sync with
            // ViewModel.SelectedDevice in both directions.
            this.DeviceChooser = new global::Microsoft.UI.Xaml.Controls.ComboBox
            {
            };
            // ItemsSource is OneTime with no tracked paths. If ViewModel later assigns a different
            // collection object, that object never reaches the ComboBox; only changes the existing
            // collection reports can show up.
            Microsoft.UI.Xaml.Data.BindingOperations.SetBinding(this.DeviceChooser, global::Microsoft.UI.Xaml.Controls.ItemsControl.ItemsSourceProperty, Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(
            new global::Microsoft.UI.Xaml.Data.Binding
            {
                Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneTime,
            }, this, static (___b, ____this) =>
            {
                return ___b.SetBindingXBindProvider(____this, static (___ctx) => (___ctx is global::CymeMex.Views.MainPage ___typedCtx && global::CymeMex.Views.MainPage.TryGetInstance_xBind_19(___typedCtx, out var ___instance)) ? (true, ___instance) : (false, null), null, null);
            }));
            // SelectedItem uses a TwoWay binding. The getter reads the value from the view-model,
            // and the setter lambda below writes the user's choice back.
            Microsoft.UI.Xaml.Data.BindingOperations.SetBinding(this.DeviceChooser, global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedItemProperty, Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(
            new global::Microsoft.UI.Xaml.Data.Binding
            {
                // The converter is resolved by the key "PassThrough" from the global resources at
                // setup time, so that key must exist there.
                Mode = global::Microsoft.UI.Xaml.Data.BindingMode.TwoWay,
                Converter = (global::Microsoft.UI.Xaml.Data.IValueConverter)(Uno.UI.ResourceResolverSingleton.Instance.ResolveResourceStatic("PassThrough", typeof(global::Microsoft.UI.Xaml.Data.IValueConverter), GlobalStaticResources.__ParseContext_)),
            }, this, static (___b, ____this) =>
            {
                // The setter lambda writes the new selection through TrySetInstance_xBind_20. The
                // tracked path ViewModel.SelectedDevice lets changes made in code flow back to the
                // ComboBox.
                return ___b.SetBindingXBindProvider(____this, static (___ctx) => (___ctx is global::CymeMex.Views.MainPage ___typedCtx && global::CymeMex.Views.MainPage.TryGetInstance_xBind_20(___typedCtx, out var ___instance)) ? (true, ___instance) : (false, null), static (___ctx, __value) =>
                {
                    // When the context is not a MainPage, the chosen value is dropped silently and
                    // not written back.
                    if(___ctx is global::CymeMex.Views.MainPage ___typedCtx)
                    {
                        global::CymeMex.Views.MainPage.TrySetInstance_xBind_20(___typedCtx, __value);
                    }
                }, new[] { "ViewModel.SelectedDevice" });
            }));
            // The style is looked up by the key "CompactComboBox" and applied statically, so later
            // changes to that resource are not picked up.
            Uno.UI.ResourceResolverSingleton.Instance.ApplyResource(DeviceChooser, global::Microsoft.UI.Xaml.FrameworkElement.StyleProperty, "CompactComboBox", isThemeResourceExtension: false, isHotReloadSupported: false, GlobalStaticResources.__ParseContext_);
            // The ComboBox is visible only while ViewModel.HasSeveralDevices is true, so with a
            // single device the user never sees it.
            Microsoft.UI.Xaml.Data.BindingOperations.SetBinding(this.DeviceChooser, global::Microsoft.UI.Xaml.UIElement.VisibilityProperty, Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(
            new global::Microsoft.UI.Xaml.Data.Binding
            {
                Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay,
            }, this, static (___b, ____this) =>
            {
                return ___b.SetBindingXBindProvider(____this, static (___ctx) => (___ctx is global::CymeMex.Views.MainPage ___typedCtx && global::CymeMex.Views.MainPage.TryGetInstance_xBind_21(___typedCtx, out var ___instance)) ? (true, ___instance) : (false, null), null, new[] { "ViewModel.HasSeveralDevices" });
            }));

            // This button has no Click handler or command assigned in this method.
            this.IdentifyButton = new global::Microsoft.UI.Xaml.Controls.Button
            {
            };
            Uno.UI.ResourceResolverSingleton.Instance.ApplyResource(IdentifyButton, global::Microsoft.UI.Xaml.FrameworkElement.StyleProperty, "CompactButton", isThemeResourceExtension: false, isHotReloadSupported: false, GlobalStaticResources.__ParseContext_);
            global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(IdentifyButton, "Blink the Re-Mapper's LEDs for 5 seconds");
            // Visibility tracks ViewModel.SelectedDevice.CanIdentify, so the button follows the
            // capability of whichever device is selected.
            Microsoft.UI.Xaml.Data.BindingOperations.SetBinding(this.IdentifyButton, global::Microsoft.UI.Xaml.UIElement.VisibilityProperty, Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(
            new global::Microsoft.UI.Xaml.Data.Binding
            {
                // When SelectedDevice is null the path fails, and this "Collapsed" fallback hides
                // the button rather than leaving it at its default visibility.
                Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay,
                FallbackValue = "Collapsed",
            }, this, static (___b, ____this) =>
            {
                return ___b.SetBindingXBindProvider(____this, static (___ctx) => (___ctx is global::CymeMex.Views.MainPage ___typedCtx && global::CymeMex.Views.MainPage.TryGetInstance_xBind_22(___typedCtx, out var ___instance)) ? (true, ___instance) : (false, null), null, new[] { "ViewModel.SelectedDevice.CanIdentify" });
            }));

            // Settings and Firmware get no click wiring here.
            this.SettingsButton = new global::Microsoft.UI.Xaml.Controls.Button
            {
            };
            // The button is registered in the page's name scope under "SettingsButton", so it can
            // be looked up by that name. Only this button and FirmwareButton are registered in
            // this method.
            this.__nameScope.RegisterName("SettingsButton", SettingsButton);
            Uno.UI.ResourceResolverSingleton.Instance.ApplyResource(SettingsButton, global::Microsoft.UI.Xaml.FrameworkElement.StyleProperty, "CompactButton", isThemeResourceExtension: false, isHotReloadSupported: false, GlobalStaticResources.__ParseContext_);
            // Visibility follows SelectedDevice.HasSettings. The "Collapsed" fallback hides the
            // button when there is no selected device.
            Microsoft.UI.Xaml.Data.BindingOperations.SetBinding(this.SettingsButton, global::Microsoft.UI.Xaml.UIElement.VisibilityProperty, Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(
            new global::Microsoft.UI.Xaml.Data.Binding
            {
                Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay,
                FallbackValue = "Collapsed",
            }, this, static (___b, ____this) =>
            {
                return ___b.SetBindingXBindProvider(____this, static (___ctx) => (___ctx is global::CymeMex.Views.MainPage ___typedCtx && global::CymeMex.Views.MainPage.TryGetInstance_xBind_23(___typedCtx, out var ___instance)) ? (true, ___instance) : (false, null), null, new[] { "ViewModel.SelectedDevice.HasSettings" });
            }));

            this.FirmwareButton = new global::Microsoft.UI.Xaml.Controls.Button
            {
            };
            // The button is registered under "FirmwareButton" so it can be found by name, just as
            // SettingsButton is.
            this.__nameScope.RegisterName("FirmwareButton", FirmwareButton);
            Uno.UI.ResourceResolverSingleton.Instance.ApplyResource(FirmwareButton, global::Microsoft.UI.Xaml.FrameworkElement.StyleProperty, "CompactButton", isThemeResourceExtension: false, isHotReloadSupported: false, GlobalStaticResources.__ParseContext_);
            // Unlike SettingsButton, this button depends only on ViewModel.HasSelection and has no
            // fallback value.
            Microsoft.UI.Xaml.Data.BindingOperations.SetBinding(this.FirmwareButton, global::Microsoft.UI.Xaml.UIElement.VisibilityProperty, Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(
            new global::Microsoft.UI.Xaml.Data.Binding
            {
                Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay,
            }, this, static (___b, ____this) =>
            {
                return ___b.SetBindingXBindProvider(____this, static (___ctx) => (___ctx is global::CymeMex.Views.MainPage ___typedCtx && global::CymeMex.Views.MainPage.TryGetInstance_xBind_24(___typedCtx, out var ___instance)) ? (true, ___instance) : (false, null), null, new[] { "ViewModel.HasSelection" });
            }));

            // RefreshButton has no bindings. Its behaviour comes only from the click handler and
            // its style.
            this.RefreshButton = new global::Microsoft.UI.Xaml.Controls.Button
            {
            };
            // Clicks go to RefreshDevices_Click on this page.
            this.RefreshButton.Click += RefreshDevices_Click;
            Uno.UI.ResourceResolverSingleton.Instance.ApplyResource(RefreshButton, global::Microsoft.UI.Xaml.FrameworkElement.StyleProperty, "CompactButton", isThemeResourceExtension: false, isHotReloadSupported: false, GlobalStaticResources.__ParseContext_);

            // This button runs the view-model's port-access command and is shown only while port
            // permission is needed.
            this.AllowAccessButton = new global::Microsoft.UI.Xaml.Controls.Button
            {
            };
            // The Command is bound OneTime with no tracked paths, so the command object is read
            // once. Replacing AllowPortAccessCommand later would not reach the button.
            Microsoft.UI.Xaml.Data.BindingOperations.SetBinding(this.AllowAccessButton, global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase.CommandProperty, Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(
            new global::Microsoft.UI.Xaml.Data.Binding
            {
                Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneTime,
            }, this, static (___b, ____this) =>
            {
                return ___b.SetBindingXBindProvider(____this, static (___ctx) =>
                {
                    // This getter reads ViewModel.AllowPortAccessCommand directly rather than
                    // through a TryGetInstance helper. It boxes the value to object so the tuple
                    // matches the provider's (bool, object?) shape.
                    var t = ___ctx is global::CymeMex.Views.MainPage ___typedCtx
                    ? (true, ___typedCtx.ViewModel.AllowPortAccessCommand)
                    : (false, null);
                    return (t.Item1, (object?)t.Item2);
                }, null, null);
            }));
            Microsoft.UI.Xaml.Data.BindingOperations.SetBinding(this.AllowAccessButton, global::Microsoft.UI.Xaml.UIElement.VisibilityProperty, Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(
            new global::Microsoft.UI.Xaml.Data.Binding
            {
                Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay,
            }, this, static (___b, ____this) =>
            {
                // Visibility is bound to ViewModel.NeedsPortPermission. It reuses the
                // TryGetInstance_xBind_12 helper, which is numbered outside the 13–24 range used
                // by the rest of this method.
                return ___b.SetBindingXBindProvider(____this, static (___ctx) => (___ctx is global::CymeMex.Views.MainPage ___typedCtx && global::CymeMex.Views.MainPage.TryGetInstance_xBind_12(___typedCtx, out var ___instance)) ? (true, ___instance) : (false, null), null, new[] { "ViewModel.NeedsPortPermission" });
            }));

            // The InfoBar reports the view-model's current problem. Both its open state and its
            // text come from bindings.
            this.ProblemBar = new global::Microsoft.UI.Xaml.Controls.InfoBar
            {
            };
            // IsOpen follows ViewModel.HasProblem, so the bar opens and closes as that value
            // changes.
            Microsoft.UI.Xaml.Data.BindingOperations.SetBinding(this.ProblemBar, global::Microsoft.UI.Xaml.Controls.InfoBar.IsOpenProperty, Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(
            new global::Microsoft.UI.Xaml.Data.Binding
            {
                Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay,
            }, this, static (___b, ____this) =>
            {
                return ___b.SetBindingXBindProvider(____this, static (___ctx) => (___ctx is global::CymeMex.Views.MainPage ___typedCtx && global::CymeMex.Views.MainPage.TryGetInstance_xBind_13(___typedCtx, out var ___instance)) ? (true, ___instance) : (false, null), null, new[] { "ViewModel.HasProblem" });
            }));
            // The message text follows ViewModel.Problem and refreshes whenever that property
            // raises a change.
            Microsoft.UI.Xaml.Data.BindingOperations.SetBinding(this.ProblemBar, global::Microsoft.UI.Xaml.Controls.InfoBar.MessageProperty, Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(
            new global::Microsoft.UI.Xaml.Data.Binding
            {
                Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay,
            }, this, static (___b, ____this) =>
            {
                return ___b.SetBindingXBindProvider(____this, static (___ctx) => (___ctx is global::CymeMex.Views.MainPage ___typedCtx && global::CymeMex.Views.MainPage.TryGetInstance_xBind_14(___typedCtx, out var ___instance)) ? (true, ___instance) : (false, null), null, new[] { "ViewModel.Problem" });
            }));
            // The clear button is kept only in a local variable. After setup it can be reached
            // only through ProblemBar.ActionButton.
            var clearButton = new global::Microsoft.UI.Xaml.Controls.Button
            {
            };
            // Clicking the action button calls RemapperClearErrors_Click on this page.
            clearButton.Click += RemapperClearErrors_Click;
            // Assigning ActionButton places the clear button inside the InfoBar, so it is shown
            // only while the bar is open.
            this.ProblemBar.ActionButton = clearButton;
        }
    }
}
