using Windows.UI.Popups;
using CymeMex.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace CymeMex.Views
{
    public sealed partial class MainPage : Page
    {
        public MainPage()
        {
            this.InitializeComponent();
            // Runs on every Loaded event, so the welcome dialog appears each time the page loads.
            Loaded += async (s, e) =>
            {
                // Without a MainViewModel there is no language to choose, so no dialog is shown.
                if (this.DataContext is not MainViewModel vm) return;
                // Message, title and button captions follow the language the view model holds when
                // the page loads.
                var dialog = new MessageDialog(
                    vm.Language == ViewModels.Language.English
                        ? "This program has been developed by info@remapdev.example and is based on the work of Talrator.be.\n\nTo connect your device there might be some extra steps needed depending on the hardware you use. Check out the thread on Rusty Lighting for more information."
                        : "Este programa ha sido desarrollado por info@remapdev.example a partir del trabajo original de Talrator.be.\n\nPara conectar tu dispositivo, podría ser necesario realizar algunos pasos adicionales según el hardware que utilices. Consulta el hilo en Rusty Lighting para más información.",
                    vm.Language == ViewModels.Language.English ? "Welcome!" : "¡Bienvenido!")
                {
                    Commands =
                    {
                        new UICommand("OK"),
                        new UICommand(vm.Language == ViewModels.Language.English ? "More info..." : "Más información...",
                            async c =>
                                await Windows.System.Launcher.LaunchUriAsync(new Uri(
                                    "https://www.rustylighting.com/thread/dmx-core-native-device-support-by-talrator"))
                        )
                    },
                    DefaultCommandIndex = 0,
                    CancelCommandIndex = 1
                };


                // DefaultCommandIndex 0 makes Enter pick OK.
                await dialog.ShowAsync();
            };
        }
    }
}
