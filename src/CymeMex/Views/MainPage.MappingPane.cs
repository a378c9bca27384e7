/*
 * Sets up the mapping pane's controls in code. Each SetUp method applies a style from the
 * application's resources and, where needed, binds a property to a member of the selected device's
 * editor. Binding paths start at the page and run through ViewModel.SelectedDevice.Editor, so the
 * fallback values apply whenever that chain cannot be resolved. The load-file and save-file
 * buttons are named and stored in page fields instead of bound.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace CymeMex.Views
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// The trailing dot lets member names be appended directly, so "PatchStart" becomes
        /// "ViewModel.SelectedDevice.Editor.PatchStart".
        /// </summary>
        private const string EditorPath = "ViewModel.SelectedDevice.Editor.";

        /// <summary>
        /// Callers cast the result to Style or Brush, so each key must hold an object of that type.
        /// </summary>
        private static object Resource(string key) => Application.Current.Resources[key];

        /// <summary>
        /// Using the page as Source makes the path resolve from the page's own ViewModel property.
        /// The fallback is shown when any step of the path is missing, for example when no device
        /// is selected.
        /// </summary>
        private void BindToEditor(FrameworkElement target, DependencyProperty property, string member, BindingMode mode, object fallbackValue = null)
        {
            target.SetBinding(property, new Binding
            {
                Source = this,
                Path = new PropertyPath(EditorPath + member),
                Mode = mode,
                FallbackValue = fallbackValue
            });
        }

        private void SetUpApplyButton(Button button)
        {
            BindToEditor(button, ButtonBase.CommandProperty, "ApplyCommand", BindingMode.OneWay);
            button.Style = (Style)Resource("AccentButtonStyle");
        }

        private void SetUpCard(Border border)
        {
            border.Style = (Style)Resource("CardStyle");
        }

        private void SetUpSectionTitle(TextBlock textBlock)
        {
            textBlock.Style = (Style)Resource("SectionTitle");
        }

        private void SetUpPatchStartBox(NumberBox numberBox)
        {
            numberBox.Style = (Style)Resource("CompactNumber");
            // The fallback is a double because NumberBox.Value is a double, so the box shows 1
            // when no editor can be reached.
            BindToEditor(numberBox, NumberBox.ValueProperty, "PatchStart", BindingMode.TwoWay, 1d);
        }

        private void SetUpPatchButton(Button button)
        {
            BindToEditor(button, ButtonBase.CommandProperty, "PatchCommand", BindingMode.OneWay);
            button.Style = (Style)Resource("CompactButton");
            ToolTipService.SetToolTip(button, "The selected outputs, lowest first, take consecutive input channels from this one");
        }

        private void SetUpOffsetAmountBox(NumberBox numberBox)
        {
            numberBox.Style = (Style)Resource("CompactNumber");
            // Shows 0 when no editor can be reached.
            BindToEditor(numberBox, NumberBox.ValueProperty, "OffsetAmount", BindingMode.TwoWay, 0d);
        }

        private void SetUpOffsetButton(Button button)
        {
            BindToEditor(button, ButtonBase.CommandProperty, "OffsetCommand", BindingMode.OneWay);
            button.Style = (Style)Resource("CompactButton");
            ToolTipService.SetToolTip(button, "Each selected output takes the input this many channels away (output 101 with -100 takes input 1)");
        }

        private void SetUpResetSelectionButton(Button button)
        {
            BindToEditor(button, ButtonBase.CommandProperty, "ResetSelectionCommand", BindingMode.OneWay);
            button.Style = (Style)Resource("CompactButton");
        }

        private void SetUpSelectPortsButton(Button button)
        {
            // This button is only styled; it gets no command binding here.
            button.Style = (Style)Resource("CompactButton");
        }

        private void SetUpUnsavedText(TextBlock textBlock)
        {
            BindToEditor(textBlock, TextBlock.TextProperty, "UnsavedText", BindingMode.OneWay, "");
            // A Collapsed fallback keeps the text hidden while no editor can be reached.
            BindToEditor(textBlock, UIElement.VisibilityProperty, "IsUnsaved", BindingMode.OneWay, Visibility.Collapsed);
            textBlock.Foreground = (Brush)Resource("SystemFillColorCautionBrush");
        }

        private void SetUpMessageText(TextBlock textBlock)
        {
            BindToEditor(textBlock, TextBlock.TextProperty, "Message", BindingMode.OneWay, "");
        }

        private void SetUpLoadFileButton(Button button)
        {
            // The name and the page field are both set so other page code can reach this button;
            // it gets no command binding here.
            button.Name = "LoadFileButton";
            LoadFileButton = button;
            button.Style = (Style)Resource("CompactButton");
        }

        private void SetUpSaveFileButton(Button button)
        {
            // As with the load button, this one is named and stored in a field instead of bound to
            // an editor command.
            button.Name = "SaveFileButton";
            SaveFileButton = button;
            button.Style = (Style)Resource("CompactButton");
        }

        private void SetUpRevertButton(Button button)
        {
            BindToEditor(button, ButtonBase.CommandProperty, "RevertCommand", BindingMode.OneWay);
            button.Style = (Style)Resource("CompactButton");
            ToolTipService.SetToolTip(button, "Put back the mapping saved on the device");
        }

        private void SetUpSaveButton(Button button)
        {
            BindToEditor(button, ButtonBase.CommandProperty, "SaveCommand", BindingMode.OneWay);
            button.Style = (Style)Resource("AccentButtonStyle");
            ToolTipService.SetToolTip(button, "Store the mapping so the Re-Mapper starts with it");
        }
    }
}
