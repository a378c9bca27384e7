/*
 * Builds in code the row template for the mapping list: a grid with a faint accent background and
 * a thin accent bar that follow the row's IsSelected, then a four-column line of channel, kind,
 * source and a modified mark. Every row part binds by path to the row's data item, so the item
 * must offer IsSelected, Emphasis, ChannelText, KindText, SourceText and ModifiedMark. Brushes
 * come from the application's resources when each row is built.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace CymeMex.Views
{
    public sealed partial class MainPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        /// <summary>
        /// Shared by all MainPage instances; each row the template builds gets its own fresh tree
        /// from BuildMappingRow.
        /// </summary>
        private static readonly DataTemplate MappingRowTemplate = new DataTemplate(BuildMappingRow);

        private static UIElement BuildMappingRow()
        {
            // Children added later draw on top, so the selection layers go in first and stay
            // behind the text.
            var root = new Grid();

            var selectionBackground = new Border
            {
                Margin = new Thickness(0, 1, 0, 1),
                CornerRadius = new CornerRadius(3),
                Opacity = 0.16,
                Background = LookupBrush("AccentFillColorDefaultBrush"),
            };
            // The visibility of both selection layers follows IsSelected.
            selectionBackground.SetBinding(UIElement.VisibilityProperty, OneWay("IsSelected"));
            root.Children.Add(selectionBackground);

            var selectionMarker = new Border
            {
                Width = 3,
                Height = 14,
                CornerRadius = new CornerRadius(1.5),
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(1, 0, 0, 0),
                Background = LookupBrush("AccentFillColorDefaultBrush"),
            };
            selectionMarker.SetBinding(UIElement.VisibilityProperty, OneWay("IsSelected"));
            root.Children.Add(selectionMarker);

            // The 10 px left padding keeps the text clear of the 3 px bar, which sits 1 px in from
            // the left.
            var content = new Grid
            {
                ColumnSpacing = 8,
                Padding = new Thickness(10, 0, 0, 0),
            };
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(56, GridUnitType.Pixel) });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64, GridUnitType.Pixel) });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Pixel) });
            // Emphasis dims only the text columns; the selection layers keep their own opacity.
            content.SetBinding(UIElement.OpacityProperty, OneWay("Emphasis"));

            var channelText = new TextBlock
            {
                FontFamily = new FontFamily("Consolas, Menlo, monospace"),
                VerticalAlignment = VerticalAlignment.Center,
            };
            // OneTime: ChannelText is read once when the row binds, so later changes to it do not
            // show.
            channelText.SetBinding(TextBlock.TextProperty, new Binding { Path = new PropertyPath("ChannelText"), Mode = BindingMode.OneTime });
            content.Children.Add(channelText);

            var kindText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(kindText, 1);
            kindText.SetBinding(TextBlock.TextProperty, OneWay("KindText"));
            content.Children.Add(kindText);

            var sourceText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(sourceText, 2);
            sourceText.SetBinding(TextBlock.TextProperty, OneWay("SourceText"));
            content.Children.Add(sourceText);

            var modifiedMark = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = LookupBrush("SystemFillColorCautionBrush"),
            };
            Grid.SetColumn(modifiedMark, 3);
            modifiedMark.SetBinding(TextBlock.TextProperty, OneWay("ModifiedMark"));
            // The tooltip is attached whatever ModifiedMark holds.
            ToolTipService.SetToolTip(modifiedMark, "Not saved on the device");
            content.Children.Add(modifiedMark);

            root.Children.Add(content);
            return root;
        }

        private static Binding OneWay(string path)
        {
            return new Binding { Path = new PropertyPath(path), Mode = BindingMode.OneWay };
        }

        private static Brush? LookupBrush(string key)
        {
            // Gives null when the key is absent or its value is not a Brush; a null Background
            // draws nothing.
            return Application.Current.Resources.TryGetValue(key, out var value) ? value as Brush : null;
        }
    }
}
