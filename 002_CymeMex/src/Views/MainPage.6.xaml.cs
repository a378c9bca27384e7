using Microsoft.UI.Xaml.Controls;

namespace CymeMex.Views;

public sealed partial class MainPage : Page
{
}
