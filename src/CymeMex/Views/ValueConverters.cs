/*
 * Holds XAML value converters that map between bool, Visibility and opacity, plus one that returns
 * its input unchanged.
 */
namespace CymeMex.Views
{
	public sealed class BoolToVisibilityConverter : Microsoft.UI.Xaml.Data.IValueConverter
	{
		/// <summary>
		/// Only a boxed true maps to Visible; false, null and any other value collapse the element.
		/// </summary>
		public object Convert(object value, System.Type targetType, object parameter, string language) => value is true ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;

		public object ConvertBack(object value, System.Type targetType, object parameter, string language) => value is Microsoft.UI.Xaml.Visibility v && v == Microsoft.UI.Xaml.Visibility.Visible;
	}

	public sealed class PassThroughConverter : Microsoft.UI.Xaml.Data.IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, string language) => value;

		public object ConvertBack(object value, System.Type targetType, object parameter, string language) => value;
	}

	public sealed class BoolToOpacityConverter : Microsoft.UI.Xaml.Data.IValueConverter
	{
		/// <summary>
		/// Anything but true dims the element to 0.15 instead of hiding it. ConvertBack throws, so
		/// this converter supports only one-way binding.
		/// </summary>
		public object Convert(object value, System.Type targetType, object parameter, string language) => value is true ? 1.0 : 0.15;
		public object ConvertBack(object value, System.Type targetType, object parameter, string language) => throw new System.NotSupportedException();
	}
}
