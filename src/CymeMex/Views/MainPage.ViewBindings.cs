/*
 * Sets up parts of this page in code: places elements in grid rows or columns, applies theme
 * resources, and attaches one-way or one-time bindings. Each binding is built by CreateBinding,
 * which reads its value through a getter delegate called on this page and passes along any listed
 * property paths.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Uno.UI.Helpers.Xaml;
using Uno.UI.Xaml;

namespace CymeMex.Views
{
	public sealed partial class MainPage : Page
	{
		/// <summary>
		/// A getter returns false when it cannot produce a value; otherwise it writes the value to
		/// the out parameter.
		/// </summary>
		private delegate bool BindingValueGetter(MainPage page, out object value);

		private void ApplyMappingView(Grid mappingView)
		{
			Grid.SetRow(mappingView, 1);
			mappingView.SetBinding(UIElement.VisibilityProperty,
				CreateBinding(BindingMode.OneWay, TryGetInstance_xBind_93, "ViewModel.IsMappingView"));
		}

		private void ApplyDeviceViews(Grid deviceViews)
		{
			Grid.SetRow(deviceViews, 2);
			deviceViews.SetBinding(UIElement.VisibilityProperty,
				CreateBinding(BindingMode.OneWay, TryGetInstance_xBind_94, "ViewModel.ShowsDeviceViews"));
		}

		private void ApplyInfoText(TextBlock infoText)
		{
			// One-time with no property path, so the text is read once and not tracked.
			infoText.SetBinding(TextBlock.TextProperty,
				CreateBinding(BindingMode.OneTime, TryGetInstance_xBind_95));
		}

		private void ApplyUpdateButton(Button updateButton)
		{
			Grid.SetColumn(updateButton, 1);
			updateButton.SetBinding(ContentControl.ContentProperty,
				CreateBinding(BindingMode.OneWay, TryGetInstance_xBind_96, "ViewModel.UpdateText"));
			updateButton.SetBinding(ButtonBase.CommandProperty,
				CreateBinding(BindingMode.OneTime, TryGetInstance_xBind_97));
			// The as cast leaves Style null if the resource under that key is not a Style.
			updateButton.Style = Application.Current.Resources["AccentButtonStyle"] as Style;
			updateButton.SetBinding(UIElement.VisibilityProperty,
				CreateBinding(BindingMode.OneWay, TryGetInstance_xBind_98, "ViewModel.HasUpdate"));
		}

		private void ApplyPageBackground(Page page)
		{
			page.Background = Application.Current.Resources["ApplicationPageBackgroundThemeBrush"] as Brush;
		}

		private Binding CreateBinding(BindingMode mode, BindingValueGetter getValue, params string[] propertyPaths)
		{
			// The provider yields a value only when the binding context is a MainPage and the
			// getter succeeds; any other case gives (false, null). An empty path list is passed as
			// null, as for the info text and update command bindings, which list no paths.
			return ApplyExtensions.BindingApply(new Binding { Mode = mode }, this, (binding, target) =>
				BindingHelper.SetBindingXBindProvider(binding, target,
					context => context is MainPage page && getValue(page, out var value) ? (true, value) : (false, null),
					null,
					propertyPaths.Length > 0 ? propertyPaths : null));
		}
	}
}
