#pragma warning disable 169
#pragma warning disable 414
#nullable enable

namespace CymeMex.Views
{
	/// <summary>
	/// The members that the page's hand-built parts (MainPage.3.cs, MainPage.g.cs, MainPage.5.xaml.cs,
	/// MainPage.7.xaml.cs, MainPage.4.cs) use and that neither they nor the XAML generator declare, in
	/// the generator's style. Numbers follow on from the generator's own for MainPage.xaml.
	/// </summary>
	public sealed partial class MainPage : global::Microsoft.UI.Xaml.Controls.Page
	{
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		private const string __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173 = "ms-appx:///Views/MainPage.xaml";

		private global::Microsoft.UI.Xaml.Controls.Button SettingsButton = null!;
		private global::Microsoft.UI.Xaml.Controls.Button FirmwareButton = null!;
		private global::Microsoft.UI.Xaml.Controls.Button LoadFileButton = null!;
		private global::Microsoft.UI.Xaml.Controls.Button SaveFileButton = null!;
		private global::Microsoft.UI.Xaml.Shapes.Ellipse _component_22 = null!;
		private global::Microsoft.UI.Xaml.Shapes.Ellipse _component_23 = null!;
		private global::Microsoft.UI.Xaml.Controls.StackPanel _component_24 = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock _component_25 = null!;
		private global::Microsoft.UI.Xaml.Shapes.Ellipse _component_26 = null!;
		private global::Microsoft.UI.Xaml.Shapes.Ellipse _component_27 = null!;
		private global::Microsoft.UI.Xaml.Shapes.Ellipse _component_28 = null!;
		private global::Microsoft.UI.Xaml.Shapes.Ellipse _component_29 = null!;
		private global::Microsoft.UI.Xaml.Controls.StackPanel _component_30 = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock _component_31 = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock _component_32 = null!;
		private global::CymeMex.Views.DmxLevelGrid _component_33 = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock _component_34 = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock _component_35 = null!;
		private global::CymeMex.Views.DmxLevelGrid _component_36 = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock _component_37 = null!;
		private global::Microsoft.UI.Xaml.Controls.Button _component_38 = null!;
		private global::Microsoft.UI.Xaml.Style _component_39 = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock _component_40 = null!;
		private global::Microsoft.UI.Xaml.Controls.Button _component_41 = null!;
		private global::Microsoft.UI.Xaml.Controls.NumberBox _component_42 = null!;
		private global::Microsoft.UI.Xaml.Controls.NumberBox _component_43 = null!;
		private global::Microsoft.UI.Xaml.Controls.Slider _component_44 = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock _component_45 = null!;
		private global::Microsoft.UI.Xaml.Controls.RadioButtons _component_46 = null!;
		private global::Microsoft.UI.Xaml.Controls.Slider _component_47 = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock _component_48 = null!;
		private global::Microsoft.UI.Xaml.Controls.NumberBox _component_49 = null!;
		private global::Microsoft.UI.Xaml.Controls.StackPanel _component_50 = null!;
		private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton _component_51 = null!;
		private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton _component_52 = null!;
		private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton _component_53 = null!;
		private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton _component_54 = null!;
		private global::Microsoft.UI.Xaml.Controls.Button _component_55 = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock _component_56 = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock _component_57 = null!;
		private global::Microsoft.UI.Xaml.Controls.Border _component_58 = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock _component_59 = null!;
		private global::Microsoft.UI.Xaml.Controls.TextBlock _component_60 = null!;
		private global::Microsoft.UI.Xaml.Controls.ComboBox _component_61 = null!;
		private global::Microsoft.UI.Xaml.Controls.Button _component_62 = null!;
		private global::Microsoft.UI.Xaml.Controls.Button _component_63 = null!;
		private global::Microsoft.UI.Xaml.Controls.Button _component_64 = null!;
		private global::Microsoft.UI.Xaml.Controls.Button _component_65 = null!;
		private global::Microsoft.UI.Xaml.Controls.Button _component_66 = null!;
		private global::Microsoft.UI.Xaml.Controls.InfoBar _component_67 = null!;

		/// <summary>The builders' context: the page they fill in, and the cached style-apply handler.</summary>
		private sealed partial class sq
		{
			private readonly global::CymeMex.Views.MainPage __that;
			private readonly global::CymeMex.Views.MainPage csp;
			private global::CymeMex.Views.MainPage_7051960b54a7a3b3b8f4d7deff4b0173XamlApplyExtensions.XamlApplyHandler14? csq;

			internal sq(global::CymeMex.Views.MainPage page)
			{
				__that = page;
				csp = page;
			}
		}

		private partial class __MainPage_7051960b54a7a3b3b8f4d7deff4b0173
		{
			// Weak handlers: the output level grid does not keep the page alive.
			public class __PagΞ0_GriΞ2_GriΞ1_GriΞ1_GriΞ0_ScrVieΞ0_StaPanΞ1_StaPanΞ2_DmxLevGri_ChaPre_ChannelPressed_Handler(global::Uno.UI.DataBinding.ManagedWeakReference target)
			{
				public void Invoke(object? sender, int e)
				{
					(target.Target as global::CymeMex.Views.MainPage)?.OnChannelPressed(sender!, e);
				}
			}

			public class __PagΞ0_GriΞ2_GriΞ1_GriΞ1_GriΞ0_ScrVieΞ0_StaPanΞ1_StaPanΞ2_DmxLevGri_ChaRel_ChannelReleased_Handler(global::Uno.UI.DataBinding.ManagedWeakReference target)
			{
				public void Invoke(object? sender, int e)
				{
					(target.Target as global::CymeMex.Views.MainPage)?.OnChannelReleased(sender!, e);
				}
			}
		}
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
			var sub1 = ___tctx.ViewModel?.SelectedDevice;
			if (sub1 == null) return false;
			o = sub1.DetailText;
			return true;
		}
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
		private static bool TrySetInstance_xBind_53(global::CymeMex.Views.MainPage ___tctx, object? __value)
		{
			var sub1 = ___tctx.ViewModel?.SelectedDevice?.Test;
			if (sub1 == null) return false;
			sub1.PatternIndex = (int)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(int), __value);
			return true;
		}

		private sealed class DataTemplate(global::System.Func<global::Microsoft.UI.Xaml.UIElement> build)
		{
			private readonly global::System.Func<global::Microsoft.UI.Xaml.UIElement> build = build;

			// Uno 7 makes a code-built template only through MarkupHelper; the page's kept
			// "new DataTemplate(build)" converts to one where a template is wanted.
			public static implicit operator global::Microsoft.UI.Xaml.DataTemplate(DataTemplate template)
				=> global::Uno.UI.Helpers.MarkupHelper.CreateDataTemplate(null!, (_, _) => template.build());
		}
	}

	internal static class MainPage_7051960b54a7a3b3b8f4d7deff4b0173XamlApplyExtensions
	{
		public delegate void XamlApplyHandler14(global::Microsoft.UI.Xaml.Style instance);

		/// <summary>Runs the handler on the instance and returns it, so building and applying chain.</summary>
		public static global::Microsoft.UI.Xaml.Style MainPage_7051960b54a7a3b3b8f4d7deff4b0173_XamlApply(this global::Microsoft.UI.Xaml.Style instance, XamlApplyHandler14 handler)
		{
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
		public static global::Microsoft.UI.Xaml.Data.Binding SetBindingXBindProvider(this global::Microsoft.UI.Xaml.Data.Binding binding, object target, global::System.Func<object, (bool, object?)> getter, global::System.Action<object, object?>? setter, string[]? propertyPaths)
			=> global::Uno.UI.Xaml.BindingHelper.SetBindingXBindProvider(binding, target, getter!, setter!, propertyPaths!);
	}
}
