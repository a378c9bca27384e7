/*
 * Holds the page's named controls, the lookups its x:Bind bindings call, and small adapters for
 * Uno's binding and template APIs. Each lookup is a static getter (and sometimes a setter) that
 * walks the path ViewModel, then SelectedDevice, then Monitor or Test, from the page passed in. It
 * reports false when any link on that path is null, so the binding knows the value cannot be read.
 * Setters write back through the same path, and the three numeric ones convert the incoming value
 * before storing it. The nested handler classes reach the page only through a weak reference and
 * forward the level grid's channel press and release events to it.
 */
#pragma warning disable 169
#pragma warning disable 414
#nullable enable

namespace CymeMex.Views
{
	/// <summary>
	/// The members that the page's hand-built parts (MainPage.Header.cs, MainPage.MonitorParts.cs,
	/// MainPage.TestParts.cs, MainPage.MappingPane.cs, MainPage.TestPane.cs) use and that neither they nor
	/// the XAML generator declare. The x:Bind lookups follow on from the generator's own numbers for
	/// MainPage.xaml.
	/// </summary>
	public sealed partial class MainPage : global::Microsoft.UI.Xaml.Controls.Page
	{
		/// <summary>
		/// The ms-appx scheme addresses content inside the app package, here the page's XAML.
		/// EditorBrowsable Never keeps the constant out of code completion.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		private const string __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173 = "ms-appx:///Views/MainPage.xaml";

		/// <summary>
		/// Every control field starts as null! only to satisfy nullable analysis; each stays null
		/// until it is assigned, so touching one earlier throws NullReferenceException.
		/// </summary>
		private global::Microsoft.UI.Xaml.Controls.Button SettingsButton = null!;
		private global::Microsoft.UI.Xaml.Controls.Button FirmwareButton = null!;
		private global::Microsoft.UI.Xaml.Controls.Button LoadFileButton = null!;
		private global::Microsoft.UI.Xaml.Controls.Button SaveFileButton = null!;
		private global::Microsoft.UI.Xaml.Shapes.Ellipse Digital3Indicator = null!;
		private global::Microsoft.UI.Xaml.Shapes.Ellipse Digital4Indicator = null!;
		private global::Microsoft.UI.Xaml.Controls.StackPanel DigitalInputsPanel = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock DigitalOutputsLabel = null!;
		private global::Microsoft.UI.Xaml.Shapes.Ellipse DigitalOut1Indicator = null!;
		private global::Microsoft.UI.Xaml.Shapes.Ellipse DigitalOut2Indicator = null!;
		private global::Microsoft.UI.Xaml.Shapes.Ellipse DigitalOut3Indicator = null!;
		private global::Microsoft.UI.Xaml.Shapes.Ellipse DigitalOut4Indicator = null!;
		private global::Microsoft.UI.Xaml.Controls.StackPanel DigitalOutputsPanel = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock InputTitle = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock InputDetailText = null!;
		private global::CymeMex.Views.DmxLevelGrid InputLevelsGrid = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock OutputTitle = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock OutputDetailText = null!;
		private global::CymeMex.Views.DmxLevelGrid OutputLevelsGrid = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock Input2Text = null!;
		private global::Microsoft.UI.Xaml.Controls.Button OpenTestButton = null!;
		/// <summary>
		/// Unlike its neighbours this holds a Style resource, not a control.
		/// </summary>
		private global::Microsoft.UI.Xaml.Style PatternButtonStyle = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock TestTitle = null!;
		private global::Microsoft.UI.Xaml.Controls.Button CloseTestButton = null!;
		private global::Microsoft.UI.Xaml.Controls.NumberBox FromChannelBox = null!;
		private global::Microsoft.UI.Xaml.Controls.NumberBox ToChannelBox = null!;
		private global::Microsoft.UI.Xaml.Controls.Slider LevelSlider = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock LevelText = null!;
		private global::Microsoft.UI.Xaml.Controls.RadioButtons PatternButtons = null!;
		private global::Microsoft.UI.Xaml.Controls.Slider SineSpeedSlider = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock SineSpeedText = null!;
		private global::Microsoft.UI.Xaml.Controls.NumberBox SineLengthBox = null!;
		private global::Microsoft.UI.Xaml.Controls.StackPanel SineOptionsPanel = null!;
		private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton DigitalOut1Toggle = null!;
		private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton DigitalOut2Toggle = null!;
		private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton DigitalOut3Toggle = null!;
		private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton DigitalOut4Toggle = null!;
		private global::Microsoft.UI.Xaml.Controls.Button StartStopButton = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock TestMessageText = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock SteadyMessageText = null!;
		private global::Microsoft.UI.Xaml.Controls.Border TestPane = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock DeviceDetailText = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock NoDeviceText = null!;
		private global::Microsoft.UI.Xaml.Controls.ComboBox DeviceChooser = null!;
		private global::Microsoft.UI.Xaml.Controls.Button IdentifyButton = null!;
		private global::Microsoft.UI.Xaml.Controls.Button RefreshButton = null!;
		private global::Microsoft.UI.Xaml.Controls.Button AllowAccessButton = null!;
		private global::Microsoft.UI.Xaml.Controls.InfoBar ProblemBar = null!;

		/// <summary>The builders' context: the page they fill in, and the cached style-apply handler.</summary>
		private sealed partial class PageParts
		{
			/// <summary>
			/// A strong reference, so the page stays alive at least as long as this PageParts does.
			/// </summary>
			private readonly global::CymeMex.Views.MainPage __that;
			/// <summary>
			/// Null until something assigns it; it holds one handler to be reused rather than
			/// created again for each style.
			/// </summary>
			private global::CymeMex.Views.MainPage_7051960b54a7a3b3b8f4d7deff4b0173XamlApplyExtensions.XamlApplyHandler14? radioButtonStyleHandler;

			/// <summary>
			/// The page is stored without a null check.
			/// </summary>
			internal PageParts(global::CymeMex.Views.MainPage page)
			{
				__that = page;
			}
		}

		private partial class __MainPage_7051960b54a7a3b3b8f4d7deff4b0173
		{
			// Weak handlers: the output level grid does not keep the page alive.
			public class ChannelPressedHandler(global::Uno.UI.DataBinding.ManagedWeakReference target)
			{
				/// <summary>
				/// When the page has been collected, Target is null, the as-cast gives null, and
				/// the event is silently dropped; the same happens if the target is not a MainPage.
				/// The ! on sender only quiets the nullable warning, so a null sender is passed on
				/// unchanged, and the int argument goes through untouched.
				/// </summary>
				public void Invoke(object? sender, int e)
				{
					(target.Target as global::CymeMex.Views.MainPage)?.OnChannelPressed(sender!, e);
				}
			}

			/// <summary>
			/// Same forwarding as ChannelPressedHandler, to OnChannelReleased.
			/// </summary>
			public class ChannelReleasedHandler(global::Uno.UI.DataBinding.ManagedWeakReference target)
			{
				public void Invoke(object? sender, int e)
				{
					(target.Target as global::CymeMex.Views.MainPage)?.OnChannelReleased(sender!, e);
				}
			}
		}
		/// <summary>
		/// Every TryGetInstance follows this shape. o is set to null first, so a false return
		/// always comes with a null value. The result is false only when a link on the path is
		/// null; when the path resolves, it is true even if the property itself is null. For
		/// example, ViewModel null gives (false, null), while a ViewModel whose NeedsPortPermission
		/// is false gives (true, false boxed).
		/// </summary>
		private static bool TryGetInstance_xBind_12(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel;
			if (sub1 == null) return false;
			o = sub1.NeedsPortPermission;
			return true;
		}
		private static bool TryGetInstance_xBind_13(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel;
			if (sub1 == null) return false;
			o = sub1.HasProblem;
			return true;
		}
		private static bool TryGetInstance_xBind_14(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel;
			if (sub1 == null) return false;
			o = sub1.Problem;
			return true;
		}
		private static bool TryGetInstance_xBind_15(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			// Both ?. steps feed the single check, so a null ViewModel and a ViewModel with no
			// SelectedDevice both give false, and DetailText is unreadable while nothing is
			// selected.
			var sub1 = ___tctx.ViewModel?.SelectedDevice;
			if (sub1 == null) return false;
			o = sub1.DetailText;
			return true;
		}
		/// <summary>
		/// Lookup 24 reads the same HasSelection property; each binding has its own numbered lookup
		/// even when the paths match.
		/// </summary>
		private static bool TryGetInstance_xBind_16(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel;
			if (sub1 == null) return false;
			o = sub1.HasSelection;
			return true;
		}
		private static bool TryGetInstance_xBind_17(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel;
			if (sub1 == null) return false;
			o = sub1.NoDeviceText;
			return true;
		}
		private static bool TryGetInstance_xBind_18(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel;
			if (sub1 == null) return false;
			o = sub1.HasNoSelection;
			return true;
		}
		private static bool TryGetInstance_xBind_19(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel;
			if (sub1 == null) return false;
			o = sub1.Devices;
			return true;
		}
		private static bool TryGetInstance_xBind_20(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel;
			if (sub1 == null) return false;
			o = sub1.SelectedDevice;
			return true;
		}
		/// <summary>
		/// With no ViewModel the value is dropped and false is returned. The as-cast means a value
		/// that is not a DeviceViewModel, including null, clears SelectedDevice instead of
		/// throwing. For example, a string "x" sets it to null.
		/// </summary>
		private static bool TrySetInstance_xBind_20(global::CymeMex.Views.MainPage ___tctx, object? __value)
		{
			var sub1 = ___tctx.ViewModel;
			if (sub1 == null) return false;
			sub1.SelectedDevice = __value as global::CymeMex.ViewModels.DeviceViewModel;
			return true;
		}
		private static bool TryGetInstance_xBind_21(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel;
			if (sub1 == null) return false;
			o = sub1.HasSeveralDevices;
			return true;
		}
		private static bool TryGetInstance_xBind_22(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice;
			if (sub1 == null) return false;
			o = sub1.CanIdentify;
			return true;
		}
		private static bool TryGetInstance_xBind_23(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice;
			if (sub1 == null) return false;
			o = sub1.HasSettings;
			return true;
		}
		private static bool TryGetInstance_xBind_24(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel;
			if (sub1 == null) return false;
			o = sub1.HasSelection;
			return true;
		}
		private static bool TryGetInstance_xBind_28(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			// The path has three links, so a device selected before its Monitor is set still gives
			// false.
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.Digital3;
			return true;
		}
		private static bool TryGetInstance_xBind_29(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.Digital4;
			return true;
		}
		private static bool TryGetInstance_xBind_30(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.HasDigitalInputs;
			return true;
		}
		private static bool TryGetInstance_xBind_31(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.DigitalOutputsLabel;
			return true;
		}
		private static bool TryGetInstance_xBind_32(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.DigitalOut1;
			return true;
		}
		private static bool TryGetInstance_xBind_33(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.DigitalOut2;
			return true;
		}
		private static bool TryGetInstance_xBind_34(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.DigitalOut3;
			return true;
		}
		private static bool TryGetInstance_xBind_35(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.DigitalOut4;
			return true;
		}
		private static bool TryGetInstance_xBind_36(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.HasDigitalOutputs;
			return true;
		}
		private static bool TryGetInstance_xBind_37(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.InputDetail;
			return true;
		}
		private static bool TryGetInstance_xBind_38(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.InputLevels;
			return true;
		}
		private static bool TryGetInstance_xBind_39(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.InputOpacity;
			return true;
		}
		private static bool TryGetInstance_xBind_40(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.OutputDetail;
			return true;
		}
		private static bool TryGetInstance_xBind_41(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.OutputLevels;
			return true;
		}
		private static bool TryGetInstance_xBind_42(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.OutputOpacity;
			return true;
		}
		private static bool TryGetInstance_xBind_43(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			// Test-pane lookups stop at SelectedDevice.Test instead of Monitor, so they fail
			// independently of Monitor being null.
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Test;
			if (sub1 == null) return false;
			o = sub1.IsTesting;
			return true;
		}
		private static bool TryGetInstance_xBind_44(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Monitor;
			if (sub1 == null) return false;
			o = sub1.Input2Text;
			return true;
		}
		private static bool TryGetInstance_xBind_46(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Test;
			if (sub1 == null) return false;
			o = sub1.ShowsPaneStrip;
			return true;
		}
		private static bool TryGetInstance_xBind_48(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Test;
			if (sub1 == null) return false;
			o = sub1.FromChannel;
			return true;
		}
		/// <summary>
		/// The value is converted before the cast because unboxing needs the exact type. A boxed
		/// int 5 cast straight to double would throw InvalidCastException; after ConvertValue it
		/// becomes 5.0 and unboxes. The setter returns false and stores nothing when the path to
		/// Test is incomplete.
		/// </summary>
		private static bool TrySetInstance_xBind_48(global::CymeMex.Views.MainPage ___tctx, object? __value)
		{
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Test;
			if (sub1 == null) return false;
			sub1.FromChannel = (double)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(double), __value);
			return true;
		}
		private static bool TryGetInstance_xBind_49(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Test;
			if (sub1 == null) return false;
			o = sub1.ToChannel;
			return true;
		}
		/// <summary>
		/// Same conversion to double as for FromChannel, written to ToChannel.
		/// </summary>
		private static bool TrySetInstance_xBind_49(global::CymeMex.Views.MainPage ___tctx, object? __value)
		{
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Test;
			if (sub1 == null) return false;
			sub1.ToChannel = (double)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(double), __value);
			return true;
		}
		private static bool TryGetInstance_xBind_50(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Test;
			if (sub1 == null) return false;
			o = sub1.Level;
			return true;
		}
		/// <summary>
		/// Same conversion to double, written to Level.
		/// </summary>
		private static bool TrySetInstance_xBind_50(global::CymeMex.Views.MainPage ___tctx, object? __value)
		{
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Test;
			if (sub1 == null) return false;
			sub1.Level = (double)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(double), __value);
			return true;
		}
		private static bool TryGetInstance_xBind_51(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Test;
			if (sub1 == null) return false;
			o = sub1.LevelText;
			return true;
		}
		private static bool TryGetInstance_xBind_52(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Test;
			if (sub1 == null) return false;
			o = sub1.Patterns;
			return true;
		}
		private static bool TryGetInstance_xBind_53(global::CymeMex.Views.MainPage ___tctx, out object? o)
		{
			o = null;
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Test;
			if (sub1 == null) return false;
			o = sub1.PatternIndex;
			return true;
		}
		/// <summary>
		/// Same pattern with int as the target type, so the converted value must unbox as int.
		/// </summary>
		private static bool TrySetInstance_xBind_53(global::CymeMex.Views.MainPage ___tctx, object? __value)
		{
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Test;
			if (sub1 == null) return false;
			sub1.PatternIndex = (int)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(int), __value);
			return true;
		}

		/// <summary>
		/// Inside MainPage this nested class hides Microsoft.UI.Xaml.DataTemplate, so an
		/// unqualified DataTemplate written in the page means this wrapper. The builder is kept
		/// only to be handed on when converting.
		/// </summary>
		private sealed class DataTemplate(global::System.Func<global::Microsoft.UI.Xaml.UIElement> build)
		{
			private readonly global::System.Func<global::Microsoft.UI.Xaml.UIElement> build = build;

			// Uno 7 makes a code-built template only through MarkupHelper; the page's kept
			// "new DataTemplate(build)" converts to one where a template is wanted.
			public static implicit operator global::Microsoft.UI.Xaml.DataTemplate(DataTemplate template)
				=> global::Uno.UI.Helpers.MarkupHelper.CreateDataTemplate(null!, (_, _) => template.build());
		}
	}

	/// <summary>
	/// The hash-suffixed names match the page's own private identifiers, tying these helpers to
	/// this page.
	/// </summary>
	internal static class MainPage_7051960b54a7a3b3b8f4d7deff4b0173XamlApplyExtensions
	{
		/// <summary>
		/// The handler receives the Style itself and returns nothing; any change it makes is
		/// applied to that instance in place.
		/// </summary>
		public delegate void XamlApplyHandler14(global::Microsoft.UI.Xaml.Style instance);

		/// <summary>Runs the handler on the instance and returns it, so building and applying chain.</summary>
		public static global::Microsoft.UI.Xaml.Style MainPage_7051960b54a7a3b3b8f4d7deff4b0173_XamlApply(this global::Microsoft.UI.Xaml.Style instance, XamlApplyHandler14 handler)
		{
			// The handler runs before the Style is returned, so callers get it already modified. A
			// null handler throws NullReferenceException here, as invoking a null delegate does.
			handler(instance);
			return instance;
		}
	}

	/// <summary>
	/// Uno 7 has SetBindingXBindProvider in another form; this gives the page's kept calls the
	/// form they are written in.
	/// </summary>
	internal static class XBindBindingExtensions
	{
		/// <summary>
		/// This only forwards to BindingHelper.SetBindingXBindProvider and returns its result. The
		/// ! operators on getter, setter and propertyPaths only silence nullable warnings; a null
		/// setter or null path list is passed through as null. The getter's tuple is the same
		/// (found, value) pair the TryGetInstance methods produce.
		/// </summary>
		public static global::Microsoft.UI.Xaml.Data.Binding SetBindingXBindProvider(this global::Microsoft.UI.Xaml.Data.Binding binding, object target, global::System.Func<object, (bool, object?)> getter, global::System.Action<object, object?>? setter, string[]? propertyPaths)
			=> global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(binding, target, getter!, setter!, propertyPaths!);
	}
}
