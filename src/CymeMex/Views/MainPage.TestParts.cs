/*
 * Wires up MainPage's test-panel controls. Each control's Apply method receives an existing
 * control, stores it in the matching named field on the page (__that), then attaches layout,
 * style, bindings and event handlers, and finishes with the base URI and CreationComplete. Most
 * bindings read through MainPage's static TryGetInstance_xBind_N helpers. The two-way ones write
 * back through TrySetInstance_xBind_N, using a property path under ViewModel.SelectedDevice. Most
 * of them also declare a fallback for when no value comes back. BuildRadioButtonStyle creates the
 * pattern style resource and hands it to ApplyRadioButtonStyle, which records it on the page and
 * sets its base style.
 */
namespace CymeMex.Views
{
	public sealed partial class MainPage : global::Microsoft.UI.Xaml.Controls.Page
	{
		private sealed partial class PageParts
		{
			/// <summary>
			/// Sets up the DmxLevelGrid. Its Levels, Opacity and IsFlashEnabled follow the selected
			/// device's monitor and test state one way, and its ChannelPressed and ChannelReleased
			/// events are subscribed to handler objects tied to the page.
			/// </summary>
			internal void ApplyOutputLevelsGrid(global::CymeMex.Views.DmxLevelGrid __p1)
			{
				// The control is stored in the page's OutputLevelsGrid field first, before any
				// binding or handler is attached to it.
				__that.OutputLevelsGrid = __p1;
				// The getter casts the binding context to MainPage and asks
				// TryGetInstance_xBind_41 for the value at the named path. A context that is not a
				// page, or a failed lookup, yields (false, null). The setter slot is null, so this
				// one-way binding has no write-back path. Unlike the two bindings below, Levels
				// declares no FallbackValue.
				global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::CymeMex.Views.DmxLevelGrid.LevelsProperty, 
					global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding() { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay}, __that, 
						(___b, ___t) => Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, ___ctx => (___ctx as global::CymeMex.Views.MainPage) is { } page && global::CymeMex.Views.MainPage.TryGetInstance_xBind_41(page, out var instance) ? (true, instance) : (false, null), null, new[] { "ViewModel.SelectedDevice.Monitor.OutputLevels" })
				));
				// The fallback is given as the string "1", which is full opacity, used when
				// OutputOpacity cannot be read through TryGetInstance_xBind_42.
				global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.UIElement.OpacityProperty, 
					global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding() { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, FallbackValue = "1"}, __that, 
						(___b, ___t) => Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, ___ctx => (___ctx as global::CymeMex.Views.MainPage) is { } page && global::CymeMex.Views.MainPage.TryGetInstance_xBind_42(page, out var instance) ? (true, instance) : (false, null), null, new[] { "ViewModel.SelectedDevice.Monitor.OutputOpacity" })
				));
				// IsFlashEnabled is bound by property name through Uno's BindingHelper rather than
				// through a dependency property field. It takes its value from Test.IsTesting,
				// with fallback "False".
				global::Uno.UI.Xaml.BindingHelper.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, "IsFlashEnabled", global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding() { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, FallbackValue = "False" }, __that, 
					(___b, ___t) => Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, ___ctx => (___ctx as global::CymeMex.Views.MainPage) is { } page && global::CymeMex.Views.MainPage.TryGetInstance_xBind_43(page, out var instance) ? (true, instance) : (false, null), null, new[] { "ViewModel.SelectedDevice.Test.IsTesting" })
				));
// Both handler objects are built from the page's WeakReference rather than from the page itself.
// Their Invoke methods are what the grid's events call.
__MainPage_7051960b54a7a3b3b8f4d7deff4b0173.ChannelPressedHandler pressedHandler = new global::CymeMex.Views.MainPage.__MainPage_7051960b54a7a3b3b8f4d7deff4b0173.ChannelPressedHandler(((global::Uno.UI.DataBinding.IWeakReferenceProvider)__that).WeakReference);
				__p1.ChannelPressed += pressedHandler.Invoke;
__MainPage_7051960b54a7a3b3b8f4d7deff4b0173.ChannelReleasedHandler releasedHandler = new global::CymeMex.Views.MainPage.__MainPage_7051960b54a7a3b3b8f4d7deff4b0173.ChannelReleasedHandler(((global::Uno.UI.DataBinding.IWeakReferenceProvider)__that).WeakReference);
				__p1.ChannelReleased += releasedHandler.Invoke;
				// In each control's Apply method, the base URI and CreationComplete come last,
				// after every binding and handler has been attached.
				Uno.UI.FrameworkElementHelper.SetBaseUri(__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
				__p1.CreationComplete();
			}

			/// <summary>
			/// C# equivalent of XAML:
			/// <code>
			/// &lt;TextBlock
			/// 	x:Name="Input2Text"
			/// 	Text="{Binding ViewModel.SelectedDevice.Monitor.Input2Text, FallbackValue=''}" /&gt;
			/// </code>
			/// </summary>
			internal void ApplyInput2Text(global::Microsoft.UI.Xaml.Controls.TextBlock __p1)
			{
				__that.Input2Text = __p1;
				// One-way only: the null setter slot means text shown in the block is never
				// written back to Monitor.Input2Text.
				global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Controls.TextBlock.TextProperty, 
					global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding() { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, FallbackValue = ""}, __that, 
						(___b, ___t) => Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, ___ctx => (___ctx as global::CymeMex.Views.MainPage) is { } page && global::CymeMex.Views.MainPage.TryGetInstance_xBind_44(page, out var instance) ? (true, instance) : (false, null), null, new[] { "ViewModel.SelectedDevice.Monitor.Input2Text" })
				));
				Uno.UI.FrameworkElementHelper.SetBaseUri(__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
				__p1.CreationComplete();
			}

			/// <summary>
			/// Places the open button in grid column 1 and binds its Command to TogglePaneCommand.
			/// Its Visibility follows Test.ShowsPaneStrip.
			/// </summary>
			internal void ApplyOpenTestButton(global::Microsoft.UI.Xaml.Controls.Button __p1)
			{
				__that.OpenTestButton = __p1;
				global::Microsoft.UI.Xaml.Controls.Grid.SetColumn(__p1, 1);
				// Unlike the other bindings, this provider reads
				// page.ViewModel.SelectedDevice?.Test directly rather than through a TryGetInstance
				// helper; with no device selected it gives no command.
				global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase.CommandProperty, 
					global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding() { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, FallbackValue = null}, __that, 
						(___b, ___t) => Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, ___ctx => (___ctx as global::CymeMex.Views.MainPage) is {  } page ? (true, page.ViewModel.SelectedDevice?.Test.TogglePaneCommand) : (false, default), null, new[] { "ViewModel.SelectedDevice.Test.TogglePaneCommand" })
				));
				// The automation name and tooltip are fixed strings, not bindings, so they stay
				// the same whichever device is selected.
				global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(__p1, "Open test");
				// The fallback "Collapsed" hides the button whenever TryGetInstance_xBind_46
				// reports no value for ShowsPaneStrip.
				global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.UIElement.VisibilityProperty, 
					global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding() { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, FallbackValue = "Collapsed"}, __that, 
						(___b, ___t) => Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, ___ctx => (___ctx as global::CymeMex.Views.MainPage) is { } page && global::CymeMex.Views.MainPage.TryGetInstance_xBind_46(page, out var instance) ? (true, instance) : (false, null), null, new[] { "ViewModel.SelectedDevice.Test.ShowsPaneStrip" })
				));
				global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(__p1, "Test: freeze the output and send test levels on port B");
				Uno.UI.FrameworkElementHelper.SetBaseUri(__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
				__p1.CreationComplete();
			}

			/// <summary>
			/// C# equivalent of XAML:
			/// <code>
			/// &lt;Style
			/// 	x:Name="PatternButtonStyle"
			/// 	BasedOn="{StaticResource DefaultRadioButtonStyle}"
			/// 	TargetType="RadioButton"&gt;
			/// 	&lt;Setter
			/// 		Property="FontSize"
			/// 		Value="13" /&gt;
			/// 	&lt;Setter
			/// 		Property="MinWidth"
			/// 		Value="0" /&gt;
			/// 	&lt;Setter
			/// 		Property="MinHeight"
			/// 		Value="26" /&gt;
			/// 	&lt;Setter
			/// 		Property="Padding"
			/// 		Value="6,0,12,0" /&gt;
			/// 	&lt;Setter
			/// 		Property="VerticalContentAlignment"
			/// 		Value="Center" /&gt;
			/// &lt;/Style&gt;
			/// </code>
			/// </summary>
			internal object BuildRadioButtonStyle(
				object __ResourceOwner_1)
			{
				// The style targets RadioButton. Its five setters are added here. Its BasedOn is
				// only filled in later, when XamlApply runs ApplyRadioButtonStyle on the finished
				// style.
				global::Microsoft.UI.Xaml.Style style = new global::Microsoft.UI.Xaml.Style() { TargetType = typeof (global::Microsoft.UI.Xaml.Controls.RadioButton) };
// Values are written as double literals (13.0, 0.0, 26.0) because FontSize, MinWidth and MinHeight
// are double-typed properties. Each setter passes through __PreserveProperties before it is added.
style.Setters.Add(global::CymeMex.Views.GlobalStaticResources.__PreserveProperties(new global::Microsoft.UI.Xaml.Setter() { Property = global::Microsoft.UI.Xaml.Controls.Control.FontSizeProperty, Value = 13.0}));
style.Setters.Add(global::CymeMex.Views.GlobalStaticResources.__PreserveProperties(new global::Microsoft.UI.Xaml.Setter() { Property = global::Microsoft.UI.Xaml.FrameworkElement.MinWidthProperty, Value = 0.0}));
style.Setters.Add(global::CymeMex.Views.GlobalStaticResources.__PreserveProperties(new global::Microsoft.UI.Xaml.Setter() { Property = global::Microsoft.UI.Xaml.FrameworkElement.MinHeightProperty, Value = 26.0}));
// Thickness takes left, top, right, bottom, so this gives 6 on the left, 12 on the right and no
// vertical padding. That matches the XAML value 6,0,12,0.
style.Setters.Add(global::CymeMex.Views.GlobalStaticResources.__PreserveProperties(new global::Microsoft.UI.Xaml.Setter() { Property = global::Microsoft.UI.Xaml.Controls.Control.PaddingProperty, Value = new global::Microsoft.UI.Xaml.Thickness(6.0, 0.0, 12.0, 0.0)}));
// VerticalContentAlignment is set with the enum value Center itself, not a string.
style.Setters.Add(global::CymeMex.Views.GlobalStaticResources.__PreserveProperties(new global::Microsoft.UI.Xaml.Setter() { Property = global::Microsoft.UI.Xaml.Controls.Control.VerticalContentAlignmentProperty, Value = global::Microsoft.UI.Xaml.VerticalAlignment.Center}));
// radioButtonStyleHandler caches the apply handler with ??=, so repeated builds of this resource reuse one delegate
// instead of allocating a new one each time.
return global::CymeMex.Views.GlobalStaticResources.__PreserveProperties(global::CymeMex.Views.MainPage_7051960b54a7a3b3b8f4d7deff4b0173XamlApplyExtensions.MainPage_7051960b54a7a3b3b8f4d7deff4b0173_XamlApply(
				style, radioButtonStyleHandler ??= new global::CymeMex.Views.MainPage_7051960b54a7a3b3b8f4d7deff4b0173XamlApplyExtensions.XamlApplyHandler14(ApplyRadioButtonStyle)));
			}

			/// <summary>
			/// The apply step for the pattern style: it records the style in the page's
			/// PatternButtonStyle field and resolves DefaultRadioButtonStyle as its base.
			/// </summary>
			internal void ApplyRadioButtonStyle(global::Microsoft.UI.Xaml.Style __p1)
			{
				__that.PatternButtonStyle = __p1;
// The base style is looked up once by key through ResolveResourceStatic. A resolved value that is
// not a Style makes the cast throw, while null passes the cast and sets BasedOn to null.
__p1.BasedOn = (global::Microsoft.UI.Xaml.Style)(object)Uno.UI.ResourceResolverSingleton.Instance.ResolveResourceStatic(@"DefaultRadioButtonStyle", typeof(global::Microsoft.UI.Xaml.Style), _ = global::CymeMex.Views.GlobalStaticResources.__ParseContext_);
			}

			/// <summary>
			/// Stores the title block in the page's TestTitle field, not a field named after the
			/// method.
			/// </summary>
			internal void ApplySectionTitle(global::Microsoft.UI.Xaml.Controls.TextBlock __p1)
			{
				__that.TestTitle = __p1;
// Applies the SectionTitle style by key as a non-theme resource, with hot reload support turned
// off for this lookup.
Uno.UI.ResourceResolverSingleton.Instance.ApplyResource(__p1, global::Microsoft.UI.Xaml.FrameworkElement.StyleProperty, resourceKey: @"SectionTitle", isThemeResourceExtension: false, isHotReloadSupported: false, context: _ = global::CymeMex.Views.GlobalStaticResources.__ParseContext_);
				Uno.UI.FrameworkElementHelper.SetBaseUri(__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
				__p1.CreationComplete();
			}

			/// <summary>
			/// Runs the same TogglePaneCommand as OpenTestButton, so both buttons toggle the same
			/// pane. Unlike the open button, it gets no grid column and no Visibility binding here.
			/// </summary>
			internal void ApplyCloseTestButton(global::Microsoft.UI.Xaml.Controls.Button __p1)
			{
				__that.CloseTestButton = __p1;
				// As with the open button, this provider reads SelectedDevice?.Test directly, so
				// with no device selected the Command is null.
				global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase.CommandProperty, 
					global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding() { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, FallbackValue = null}, __that, 
						(___b, ___t) => Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, ___ctx => (___ctx as global::CymeMex.Views.MainPage) is {  } page ? (true, page.ViewModel.SelectedDevice?.Test.TogglePaneCommand) : (false, default), null, new[] { "ViewModel.SelectedDevice.Test.TogglePaneCommand" })
				));
				global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(__p1, "Close test");
				global::Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(__p1, "Close (ends the test)");
				Uno.UI.FrameworkElementHelper.SetBaseUri(__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
				__p1.CreationComplete();
			}

			/// <summary>
			/// Sits in column 1 with the CompactNumber style. Value is bound two-way to
			/// Test.FromChannel.
			/// </summary>
			internal void ApplyFromChannelBox(global::Microsoft.UI.Xaml.Controls.NumberBox __p1)
			{
				__that.FromChannelBox = __p1;
				global::Microsoft.UI.Xaml.Controls.Grid.SetColumn(__p1, 1);
Uno.UI.ResourceResolverSingleton.Instance.ApplyResource(__p1, global::Microsoft.UI.Xaml.FrameworkElement.StyleProperty, resourceKey: @"CompactNumber", isThemeResourceExtension: false, isHotReloadSupported: false, context: _ = global::CymeMex.Views.GlobalStaticResources.__ParseContext_);
				// Edits go back through TrySetInstance_xBind_48, and only when the context is a
				// MainPage; any other context drops the value. The fallback "1" is shown when
				// FromChannel cannot be read.
				global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Controls.NumberBox.ValueProperty, 
					global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding() { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.TwoWay, FallbackValue = "1"}, __that, 
						(___b, ___t) => Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, ___ctx => (___ctx as global::CymeMex.Views.MainPage) is { } page && global::CymeMex.Views.MainPage.TryGetInstance_xBind_48(page, out var instance) ? (true, instance) : (false, null), (___ctx, __value) => { if (___ctx as global::CymeMex.Views.MainPage is { } page) global::CymeMex.Views.MainPage.TrySetInstance_xBind_48(page, __value); }, new[] { "ViewModel.SelectedDevice.Test.FromChannel" })
				));
				Uno.UI.FrameworkElementHelper.SetBaseUri(__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
				__p1.CreationComplete();
			}

			/// <summary>
			/// Mirrors the From box but sits in column 3 and is bound to Test.ToChannel through the
			/// _49 helpers.
			/// </summary>
			internal void ApplyToChannelBox(global::Microsoft.UI.Xaml.Controls.NumberBox __p1)
			{
				__that.ToChannelBox = __p1;
				global::Microsoft.UI.Xaml.Controls.Grid.SetColumn(__p1, 3);
Uno.UI.ResourceResolverSingleton.Instance.ApplyResource(__p1, global::Microsoft.UI.Xaml.FrameworkElement.StyleProperty, resourceKey: @"CompactNumber", isThemeResourceExtension: false, isHotReloadSupported: false, context: _ = global::CymeMex.Views.GlobalStaticResources.__ParseContext_);
				// Two-way like the From box, with fallback "512" when ToChannel cannot be read.
				global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Controls.NumberBox.ValueProperty, 
					global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding() { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.TwoWay, FallbackValue = "512"}, __that, 
						(___b, ___t) => Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, ___ctx => (___ctx as global::CymeMex.Views.MainPage) is { } page && global::CymeMex.Views.MainPage.TryGetInstance_xBind_49(page, out var instance) ? (true, instance) : (false, null), (___ctx, __value) => { if (___ctx as global::CymeMex.Views.MainPage is { } page) global::CymeMex.Views.MainPage.TrySetInstance_xBind_49(page, __value); }, new[] { "ViewModel.SelectedDevice.Test.ToChannel" })
				));
				Uno.UI.FrameworkElementHelper.SetBaseUri(__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
				__p1.CreationComplete();
			}

			/// <summary>
			/// Sits in column 1. Its Value is bound two-way to Test.Level, so slider moves are
			/// written back through TrySetInstance_xBind_50.
			/// </summary>
			internal void ApplyLevelSlider(global::Microsoft.UI.Xaml.Controls.Slider __p1)
			{
				__that.LevelSlider = __p1;
				global::Microsoft.UI.Xaml.Controls.Grid.SetColumn(__p1, 1);
				// The fallback "255" places the slider there when Level cannot be read.
				global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, 
					global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding() { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.TwoWay, FallbackValue = "255"}, __that, 
						(___b, ___t) => Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, ___ctx => (___ctx as global::CymeMex.Views.MainPage) is { } page && global::CymeMex.Views.MainPage.TryGetInstance_xBind_50(page, out var instance) ? (true, instance) : (false, null), (___ctx, __value) => { if (___ctx as global::CymeMex.Views.MainPage is { } page) global::CymeMex.Views.MainPage.TrySetInstance_xBind_50(page, __value); }, new[] { "ViewModel.SelectedDevice.Test.Level" })
				));
				Uno.UI.FrameworkElementHelper.SetBaseUri(__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
				__p1.CreationComplete();
			}

			/// <summary>
			/// Sits in column 2, beside the slider in column 1.
			/// </summary>
			internal void ApplyLevelText(global::Microsoft.UI.Xaml.Controls.TextBlock __p1)
			{
				__that.LevelText = __p1;
				global::Microsoft.UI.Xaml.Controls.Grid.SetColumn(__p1, 2);
				// Shows Test.LevelText one way. The displayed text is read from that property, not
				// taken from the slider's value here.
				global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Controls.TextBlock.TextProperty, 
					global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding() { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay, FallbackValue = ""}, __that, 
						(___b, ___t) => Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, ___ctx => (___ctx as global::CymeMex.Views.MainPage) is { } page && global::CymeMex.Views.MainPage.TryGetInstance_xBind_51(page, out var instance) ? (true, instance) : (false, null), null, new[] { "ViewModel.SelectedDevice.Test.LevelText" })
				));
				Uno.UI.FrameworkElementHelper.SetBaseUri(__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
				__p1.CreationComplete();
			}

			/// <summary>
			/// C# equivalent of XAML:
			/// <code>
			/// &lt;RadioButtons
			/// 	x:Name="PatternButtons"
			/// 	ItemsSource="{Binding ViewModel.SelectedDevice.Test.Patterns}"
			/// 	SelectedIndex="{Binding ViewModel.SelectedDevice.Test.PatternIndex, Mode=TwoWay, FallbackValue=-1}" /&gt;
			/// </code>
			/// </summary>
			internal void ApplyPatternButtons(global::Microsoft.UI.Xaml.Controls.RadioButtons __p1)
			{
				// Binds the pattern list and the selected index separately. The list is one-way;
				// only the index is written back.
				__that.PatternButtons = __p1;
				global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Controls.RadioButtons.ItemsSourceProperty, 
					global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding() { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.OneWay}, __that, 
						(___b, ___t) => Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, ___ctx => (___ctx as global::CymeMex.Views.MainPage) is { } page && global::CymeMex.Views.MainPage.TryGetInstance_xBind_52(page, out var instance) ? (true, instance) : (false, null), null, new[] { "ViewModel.SelectedDevice.Test.Patterns" })
				));
				// A two-way SelectedIndex writes the chosen pattern's position back to
				// PatternIndex. The fallback "-1" leaves no radio button selected when
				// PatternIndex cannot be read.
				global::Microsoft.UI.Xaml.Data.BindingOperations.SetBinding((global::Microsoft.UI.Xaml.DependencyObject)__p1, global::Microsoft.UI.Xaml.Controls.RadioButtons.SelectedIndexProperty, 
					global::Uno.UI.Helpers.Xaml.ApplyExtensions.BindingApply(new global::Microsoft.UI.Xaml.Data.Binding() { Mode = global::Microsoft.UI.Xaml.Data.BindingMode.TwoWay, FallbackValue = "-1"}, __that, 
						(___b, ___t) => Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(___b, ___t, ___ctx => (___ctx as global::CymeMex.Views.MainPage) is { } page && global::CymeMex.Views.MainPage.TryGetInstance_xBind_53(page, out var instance) ? (true, instance) : (false, null), (___ctx, __value) => { if (___ctx as global::CymeMex.Views.MainPage is { } page) global::CymeMex.Views.MainPage.TrySetInstance_xBind_53(page, __value); }, new[] { "ViewModel.SelectedDevice.Test.PatternIndex" })
				));
				Uno.UI.FrameworkElementHelper.SetBaseUri(__p1, __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173);
				__p1.CreationComplete();
			}
		}
	}
}
