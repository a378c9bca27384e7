/*
 * Shows a 512-channel DMX level grid and reports presses on its cells. Build lays out the header
 * row, the row labels and one cell per channel, each cell holding a bar and a value text. It is
 * rebuilt whenever Columns changes. Setting Levels runs Update, which redraws only the channels
 * whose value changed. Each cell's pointer handlers share the pressed field, so at most one
 * channel is reported as held at a time.
 */
using System;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace CymeMex.Views
{
	/// <summary>The live level of every DMX channel, shown per cell as value and bar.
	/// Pressing a cell reports its channel until the cell is released.</summary>
	public sealed class DmxLevelGrid : Grid
	{
		/// <summary>
		/// Every assignment of Levels triggers Update, including a change to null, which blanks
		/// every cell.
		/// </summary>
		public static readonly DependencyProperty LevelsProperty = DependencyProperty.Register(nameof(Levels), typeof(byte[]), typeof(DmxLevelGrid), new PropertyMetadata(null, (d, _) => ((DmxLevelGrid)d).Update()));

		private const int Channels = 512;
		private const double CellWidth = 27, CellHeight = 18;

		private readonly TextBlock[] values = new TextBlock[Channels];
		private readonly Rectangle[] bars = new Rectangle[Channels];
		/// <summary>
		/// Holds the level last drawn for each channel, so Update can skip it. -1 forces a redraw
		/// after Build, and -2 marks a channel beyond the end of the Levels array.
		/// </summary>
		private readonly int[] shown = new int[Channels];
		/// <summary>
		/// One-based channel currently held, or 0 for none; channel numbers start at 1, so 0 can
		/// serve as the sentinel.
		/// </summary>
		private int pressed;
		private int columns = 32;
		private bool flashEnabled;

		/// <summary>Number of channel columns; only counts that divide the 512 channels evenly are accepted.</summary>
		public int Columns
		{
			get => columns;
			set
			{
				// For example, 16 is accepted and gives 32 rows, while 24 is ignored because 512 %
				// 24 is not 0.
				if (value != columns && value > 0 && Channels % value == 0)
				{
					columns = value;
					Build();
				}
			}
		}

		public DmxLevelGrid()
		{
			ColumnSpacing = RowSpacing = 1;
			Build();
		}

		public byte[] Levels { get => (byte[])GetValue(LevelsProperty); set => SetValue(LevelsProperty, value); }

		public event EventHandler<int> ChannelPressed;
		public event EventHandler<int> ChannelReleased;

		/// <summary>Cells show the hand cursor while this is on.</summary>
		public bool IsFlashEnabled
		{
			get => flashEnabled;
			set { flashEnabled = value; ProtectedCursor = value ? InputSystemCursor.Create(InputSystemCursorShape.Hand) : null; }
		}

		private void Build()
		{
			Children.Clear();
			ColumnDefinitions.Clear();
			RowDefinitions.Clear();
			// Column 0 holds the row labels and row 0 holds the column headers, so cells sit at
			// offset (row + 1, column + 1).
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
			for (var column = 0; column < columns; column++)
				ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(CellWidth) });
			var rows = Channels / columns;
			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			for (var row = 0; row < rows; row++)
				RowDefinitions.Add(new RowDefinition { Height = new GridLength(CellHeight) });

			for (var column = 0; column < columns; column++)
				Add(Label($"{column + 1}", HorizontalAlignment.Center), 0, column + 1);

			// Falls back to a fixed colour when the theme key is missing or is not a Brush.
			var accent = Resource("AccentFillColorDefaultBrush") ?? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 120, 212));
			var cellFill = Resource("ControlFillColorSecondaryBrush") ?? new SolidColorBrush(Windows.UI.Color.FromArgb(24, 128, 128, 128));

			for (var row = 0; row < rows; row++)
			{
				// Each row label gives the first channel in that row; with 32 columns, row 2 is
				// labelled 65.
				Add(Label($"{row * columns + 1}", HorizontalAlignment.Right), row + 1, 0);
				for (var column = 0; column < columns; column++)
				{
					// The channel is declared inside the loop, so each handler captures its own
					// zero-based index and reports it plus one.
					var channel = row * columns + column;
					var bar = new Rectangle { Fill = accent, Opacity = 0.45, VerticalAlignment = VerticalAlignment.Bottom, Height = 0 };
					var text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, FontSize = 10.5, FontFamily = new FontFamily("Consolas, Menlo, monospace") };
					var cell = new Grid { Background = cellFill, CornerRadius = new CornerRadius(3) };
					cell.Children.Add(bar);
					cell.Children.Add(text);
					ToolTipService.SetToolTip(cell, $"Channel {channel + 1}");
					cell.PointerPressed += (_, e) => OnCellPressed(cell, channel + 1, e);
					cell.PointerReleased += (_, _) => Release();
					cell.PointerCanceled += (_, _) => Release();
					// Losing capture also ends the press, so a ChannelPressed is followed by a
					// ChannelReleased.
					cell.PointerCaptureLost += (_, _) => Release();
					Add(cell, row + 1, column + 1);
					values[channel] = text;
					bars[channel] = bar;
					shown[channel] = -1;
				}
			}
			Update();
		}

		private void OnCellPressed(UIElement cell, int channel, PointerRoutedEventArgs e)
		{
			var point = e.GetCurrentPoint(cell);
			// Mouse presses other than the left button are ignored, but touch and pen presses are
			// always accepted.
			if (point.PointerDeviceType == PointerDeviceType.Mouse && !point.Properties.IsLeftButtonPressed) return;
			// Any previous press is released first, so its ChannelReleased is raised before this
			// ChannelPressed.
			Release();
			// Capturing the pointer lets the release reach this cell even after the pointer has
			// moved off it.
			cell.CapturePointer(e.Pointer);
			pressed = channel;
			e.Handled = true;
			ChannelPressed?.Invoke(this, channel);
		}

		private void Release()
		{
			if (pressed == 0) return;
			var channel = pressed;
			// The press is cleared before the event is raised, so a re-entrant Release reports
			// nothing.
			pressed = 0;
			ChannelReleased?.Invoke(this, channel);
		}

		private void Update()
		{
			var levels = Levels ?? Array.Empty<byte>();
			for (var index = 0; index < Channels; index++)
			{
				var level = index < levels.Length ? levels[index] : -2;
				if (level == shown[index]) continue;
				shown[index] = level;
				if (level < 0)
				{
					values[index].Text = "";
					bars[index].Height = 0;
				}
				else
				{
					values[index].Text = $"{level}";
					// The bar scales with the cell height; for example, level 128 gives 18 * 128 /
					// 255, about 9.04.
					bars[index].Height = CellHeight * level / 255.0;
				}
			}
		}

		private void Add(FrameworkElement element, int row, int column)
		{
			SetRow(element, row);
			SetColumn(element, column);
			Children.Add(element);
		}

		private static TextBlock Label(string text, HorizontalAlignment alignment) => new()
		{
			Text = text,
			FontSize = 10.5,
			Opacity = 0.6,
			HorizontalAlignment = alignment,
			VerticalAlignment = VerticalAlignment.Center,
			Margin = new Thickness(0, 0, 4, 0)
		};

		/// <summary>
		/// Returns null when the key is absent or its value is not a Brush, leaving the caller to
		/// pick a default.
		/// </summary>
		private static Brush Resource(string key) => Application.Current.Resources.TryGetValue(key, out var value) ? value as Brush : null;
	}
}
