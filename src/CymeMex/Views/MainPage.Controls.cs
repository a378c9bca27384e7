/*
 * Builds the page's info bars, view toggles, notice text and indicator dots in code and wires each
 * one to the page's state. Every binding goes through CreateViewModelBinding, which uses the page
 * itself as the source, so each path starts at the page's ViewModel property. Styles, brushes and
 * converters are looked up by key in the application resources through GetResource. Action buttons
 * get the accent style and one of the page's click handlers. Fallback values stand in wherever
 * SelectedDevice or its members cannot be resolved.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace CymeMex.Views
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// The binding is one way, so the controls show the view model's state but never write back
        /// to it. The fallback is set only when the caller passes one; with null, the binding keeps
        /// its default fallback.
        /// </summary>
        private Binding CreateViewModelBinding(string path, object? fallbackValue = null, IValueConverter? converter = null)
        {
            var binding = new Binding
            {
                Source = this,
                Path = new PropertyPath(path),
                Mode = BindingMode.OneWay,
                Converter = converter
            };
            if (fallbackValue is not null)
            {
                binding.FallbackValue = fallbackValue;
            }
            return binding;
        }

        /// <summary>
        /// A direct cast is used, so a resource of another type fails here with an exception
        /// instead of returning null.
        /// </summary>
        private static T GetResource<T>(string key) where T : class
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// The handler is attached before the button is returned, so each button created here
        /// carries its own click subscription.
        /// </summary>
        private Button CreateAccentActionButton(RoutedEventHandler clickHandler)
        {
            var button = new Button
            {
                Style = GetResource<Style>("AccentButtonStyle")
            };
            button.Click += clickHandler;
            return button;
        }

        private InfoBar CreateBootDriveInfoBar()
        {
            var infoBar = new InfoBar();
            infoBar.SetBinding(InfoBar.IsOpenProperty, CreateViewModelBinding("ViewModel.HasBootDrive"));
            infoBar.SetBinding(InfoBar.MessageProperty, CreateViewModelBinding("ViewModel.BootDriveText"));
            infoBar.ActionButton = CreateAccentActionButton(OnBootDriveFirmware);
            return infoBar;
        }

        private InfoBar CreateFirmwareUpdateInfoBar()
        {
            var infoBar = new InfoBar();
            // The path goes through SelectedDevice, so the fallbacks cover the case where no
            // device is selected.
            infoBar.SetBinding(InfoBar.IsOpenProperty, CreateViewModelBinding("ViewModel.SelectedDevice.RequiresFirmwareUpdate", "False"));
            infoBar.SetBinding(InfoBar.MessageProperty, CreateViewModelBinding("ViewModel.SelectedDevice.FirmwareUpdateText", ""));

            var button = CreateAccentActionButton(OnFirmware);
            // The firmware button is enabled only while IsNotActivating is true, and it falls back
            // to disabled when the path cannot be resolved.
            button.SetBinding(Control.IsEnabledProperty, CreateViewModelBinding("ViewModel.SelectedDevice.IsNotActivating", "False"));
            infoBar.ActionButton = button;
            return infoBar;
        }

        private InfoBar CreateActivationInfoBar()
        {
            var infoBar = new InfoBar();
            infoBar.SetBinding(InfoBar.IsOpenProperty, CreateViewModelBinding("ViewModel.SelectedDevice.ShowActivation", "False"));
            infoBar.SetBinding(InfoBar.MessageProperty, CreateViewModelBinding("ViewModel.SelectedDevice.ActivationText", ""));
            infoBar.ActionButton = CreateAccentActionButton(OnActivate);
            return infoBar;
        }

        private InfoBar CreateTestActiveInfoBar()
        {
            var infoBar = new InfoBar();
            // Only IsOpen is bound here; this bar gets no message binding and no action button.
            infoBar.SetBinding(InfoBar.IsOpenProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Monitor.TestActive", "False"));
            return infoBar;
        }

        private ToggleButton CreateMonitorViewToggle()
        {
            var toggle = new ToggleButton();
            // IsChecked follows IsMonitorView one way, so clicks reach the page only through
            // OnShowMonitor.
            toggle.Click += OnShowMonitor;
            toggle.SetBinding(ToggleButton.IsCheckedProperty, CreateViewModelBinding("ViewModel.IsMonitorView"));
            return toggle;
        }

        private ToggleButton CreateMappingViewToggle()
        {
            var toggle = new ToggleButton();
            toggle.Click += OnShowMapping;
            toggle.SetBinding(ToggleButton.IsCheckedProperty, CreateViewModelBinding("ViewModel.IsMappingView"));
            return toggle;
        }

        private TextBlock CreateMonitorNoticeText()
        {
            var textBlock = new TextBlock();
            textBlock.SetBinding(TextBlock.TextProperty, CreateViewModelBinding("ViewModel.SelectedDevice.Monitor.Notice", ""));
            // The caution brush sets this notice apart from ordinary text.
            textBlock.Foreground = GetResource<Brush>("SystemFillColorCautionBrush");
            return textBlock;
        }

        private TextBlock CreateFieldLabel()
        {
            return new TextBlock
            {
                Style = GetResource<Style>("FieldLabel")
            };
        }

        /// <summary>
        /// Opacity comes from the bound value through the BoolToOpacity converter, and it falls
        /// back to "0.15" when the path cannot be resolved. Both digital indicators below share
        /// this helper and differ only in their path.
        /// </summary>
        private Ellipse CreateDigitalIndicator(string path)
        {
            var ellipse = new Ellipse
            {
                Fill = GetResource<Brush>("AccentFillColorDefaultBrush")
            };
            ellipse.SetBinding(UIElement.OpacityProperty, CreateViewModelBinding(path, "0.15", GetResource<IValueConverter>("BoolToOpacity")));
            return ellipse;
        }

        private Ellipse CreateDigital1Indicator()
        {
            return CreateDigitalIndicator("ViewModel.SelectedDevice.Monitor.Digital1");
        }

        private Ellipse CreateDigital2Indicator()
        {
            return CreateDigitalIndicator("ViewModel.SelectedDevice.Monitor.Digital2");
        }
    }
}
