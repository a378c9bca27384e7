/*
 * Builds the page's test pane in code. Each Configure method takes a control, keeps it in a page
 * field, sometimes places it in a grid column and applies an application style, then binds its
 * properties to ViewModel.SelectedDevice.Test. All bindings come from CreateViewModelBinding.
 * Two-way bindings write the user's sine speed, sine length and digital output choices back to the
 * test object. One-way bindings show its text, command and visibility flags. The Configure methods
 * share no state except the fields they set, so their call order does not matter.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;

namespace CymeMex.Views
{
	public sealed partial class MainPage : Page
	{
		/// <summary>
		/// Setting Source to the page makes each path start at this page's ViewModel property,
		/// whatever DataContext the control inherits. The fallback value takes effect when the path
		/// cannot be resolved, for instance while SelectedDevice is null.
		/// </summary>
		private Binding CreateViewModelBinding(string path, BindingMode mode, object fallbackValue)
		{
			return new Binding
			{
				Source = this,
				Path = new PropertyPath(path),
				Mode = mode,
				FallbackValue = fallbackValue
			};
		}

		/// <summary>
		/// Looks the key up only in the application resources. If the key is missing or holds
		/// something other than a Style, the element keeps its current style and no error is
		/// raised.
		/// </summary>
		private static void ApplyStyle(FrameworkElement element, string styleKey)
		{
			if (Application.Current.Resources.TryGetValue(styleKey, out var style) && style is Style typedStyle)
			{
				element.Style = typedStyle;
			}
		}

		private void ConfigureSineSpeedSlider(Slider sineSpeedSlider)
		{
			this.SineSpeedSlider = sineSpeedSlider;
			// The column attached property only affects layout when the slider's parent is a Grid.
			Grid.SetColumn(sineSpeedSlider, 1);
			// Two-way, so dragging the slider updates SineSpeed, and changes made in the test
			// object move the slider.
			sineSpeedSlider.SetBinding(RangeBase.ValueProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.SineSpeed", BindingMode.TwoWay, "0.5"));
		}

		private void ConfigureSineSpeedTextBlock(TextBlock sineSpeedTextBlock)
		{
			this.SineSpeedText = sineSpeedTextBlock;
			Grid.SetColumn(sineSpeedTextBlock, 2);
			// Only displays SineSpeedText and never writes back, so any formatting of the speed
			// comes from the test object.
			sineSpeedTextBlock.SetBinding(TextBlock.TextProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.SineSpeedText", BindingMode.OneWay, ""));
		}

		private void ConfigureSineLengthNumberBox(NumberBox sineLengthNumberBox)
		{
			this.SineLengthBox = sineLengthNumberBox;
			Grid.SetColumn(sineLengthNumberBox, 1);
			ApplyStyle(sineLengthNumberBox, "CompactNumber");
			sineLengthNumberBox.SetBinding(NumberBox.ValueProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.SineLength", BindingMode.TwoWay, "32"));
		}

		private void ConfigureSineOptionsPanel(StackPanel sineOptionsPanel)
		{
			this.SineOptionsPanel = sineOptionsPanel;
			// The sine options appear only according to IsSine, and the fallback keeps them
			// collapsed when no device is selected.
			sineOptionsPanel.SetBinding(UIElement.VisibilityProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.IsSine", BindingMode.OneWay, "Collapsed"));
		}

		private void ConfigureDigitalOut1ToggleButton(ToggleButton digitalOut1ToggleButton)
		{
			this.DigitalOut1Toggle = digitalOut1ToggleButton;
			// The output toggles are enabled from IsTesting, so they can only be switched while a
			// test runs. With no device selected, the fallback disables them.
			digitalOut1ToggleButton.SetBinding(Control.IsEnabledProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.IsTesting", BindingMode.OneWay, "False"));
			digitalOut1ToggleButton.SetBinding(ToggleButton.IsCheckedProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.DigitalOut1", BindingMode.TwoWay, "False"));
		}

		private void ConfigureDigitalOut2ToggleButton(ToggleButton digitalOut2ToggleButton)
		{
			this.DigitalOut2Toggle = digitalOut2ToggleButton;
			digitalOut2ToggleButton.SetBinding(Control.IsEnabledProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.IsTesting", BindingMode.OneWay, "False"));
			digitalOut2ToggleButton.SetBinding(ToggleButton.IsCheckedProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.DigitalOut2", BindingMode.TwoWay, "False"));
		}

		private void ConfigureDigitalOut3ToggleButton(ToggleButton digitalOut3ToggleButton)
		{
			this.DigitalOut3Toggle = digitalOut3ToggleButton;
			digitalOut3ToggleButton.SetBinding(Control.IsEnabledProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.IsTesting", BindingMode.OneWay, "False"));
			digitalOut3ToggleButton.SetBinding(ToggleButton.IsCheckedProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.DigitalOut3", BindingMode.TwoWay, "False"));
		}

		private void ConfigureDigitalOut4ToggleButton(ToggleButton digitalOut4ToggleButton)
		{
			this.DigitalOut4Toggle = digitalOut4ToggleButton;
			digitalOut4ToggleButton.SetBinding(Control.IsEnabledProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.IsTesting", BindingMode.OneWay, "False"));
			digitalOut4ToggleButton.SetBinding(ToggleButton.IsCheckedProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.DigitalOut4", BindingMode.TwoWay, "False"));
		}

		private void ConfigureTestButton(Button testButton)
		{
			this.StartStopButton = testButton;
			// The label and the command both come from the test object, so one button serves as
			// both start and stop. The null fallback leaves the button without a command.
			testButton.SetBinding(ContentControl.ContentProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.StartStopText", BindingMode.OneWay, "Start test"));
			testButton.SetBinding(ButtonBase.CommandProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.StartStopCommand", BindingMode.OneWay, (object?)null));
			ApplyStyle(testButton, "CompactButton");
		}

		private void ConfigureMessageTextBlock(TextBlock messageTextBlock)
		{
			this.TestMessageText = messageTextBlock;
			messageTextBlock.SetBinding(TextBlock.TextProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.Message", BindingMode.OneWay, ""));
		}

		private void ConfigureSteadyMessageTextBlock(TextBlock steadyMessageTextBlock)
		{
			this.SteadyMessageText = steadyMessageTextBlock;
			// The steady message's visibility follows IsTesting rather than a separate flag.
			steadyMessageTextBlock.SetBinding(UIElement.VisibilityProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.IsTesting", BindingMode.OneWay, "Collapsed"));
		}

		private void ConfigureTestingPaneRegion(Border testingPaneRegion)
		{
			this.TestPane = testingPaneRegion;
			Grid.SetColumn(testingPaneRegion, 1);
			ApplyStyle(testingPaneRegion, "CardStyle");
			// The whole card shows or hides from IsPaneOpen, and it stays collapsed when no device
			// is selected.
			testingPaneRegion.SetBinding(UIElement.VisibilityProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Test.IsPaneOpen", BindingMode.OneWay, "Collapsed"));
		}
	}
}
