/*
 * Gives the main page two things: static helpers that read values from its view model, and two
 * lazily built static clients. Each TryGetInstance_xBind method follows a null-conditional path
 * from the page's ViewModel. If any link on that path is null, it returns false and leaves o null.
 * Otherwise it boxes one property into o and returns true. The nested class holds the base URIs of
 * the page's markup resource and two instance fields for a resource owner and a root element.
 */
using Uno.UI.Xaml;

#nullable enable
namespace CymeMex.Views
{
    public sealed partial class MainPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        /// <summary>
        /// The path runs ViewModel, then SelectedDevice, then Editor. A null at any of the three
        /// returns false, so the caller can tell an unreachable path from a value. The bool
        /// IsUnsaved is boxed, so o is never null on success.
        /// </summary>
        private static bool TryGetInstance_xBind_89(global::CymeMex.Views.MainPage ___tctx, out global::System.Object o)
        {
            o = default;
            global::CymeMex.ViewModels.MappingEditorViewModel editor = ___tctx.ViewModel?.SelectedDevice?.Editor;
            if (editor == null)
            {
                return false;
            }
            o = editor.IsUnsaved;
            return true;
        }
        /// <summary>
        /// Only the editor is null-checked here, so a null Message still returns true with o null.
        /// </summary>
        private static bool TryGetInstance_xBind_90(global::CymeMex.Views.MainPage ___tctx, out global::System.Object o)
        {
            o = default;
            global::CymeMex.ViewModels.MappingEditorViewModel editor = ___tctx.ViewModel?.SelectedDevice?.Editor;
            if (editor == null)
            {
                return false;
            }
            o = editor.Message;
            return true;
        }
        /// <summary>
        /// These view-model helpers check only ViewModel itself, since each reads a property
        /// directly on it.
        /// </summary>
        private static bool TryGetInstance_xBind_93(global::CymeMex.Views.MainPage ___tctx, out global::System.Object o)
        {
            o = default;
            global::CymeMex.ViewModels.MainViewModel viewModel = ___tctx.ViewModel;
            if (viewModel == null)
            {
                return false;
            }
            o = viewModel.IsMappingView;
            return true;
        }
        private static bool TryGetInstance_xBind_94(global::CymeMex.Views.MainPage ___tctx, out global::System.Object o)
        {
            o = default;
            global::CymeMex.ViewModels.MainViewModel viewModel = ___tctx.ViewModel;
            if (viewModel == null)
            {
                return false;
            }
            o = viewModel.ShowsDeviceViews;
            return true;
        }
        private static bool TryGetInstance_xBind_95(global::CymeMex.Views.MainPage ___tctx, out global::System.Object o)
        {
            o = default;
            global::CymeMex.ViewModels.MainViewModel viewModel = ___tctx.ViewModel;
            if (viewModel == null)
            {
                return false;
            }
            o = viewModel.VersionText;
            return true;
        }
        private static bool TryGetInstance_xBind_96(global::CymeMex.Views.MainPage ___tctx, out global::System.Object o)
        {
            o = default;
            global::CymeMex.ViewModels.MainViewModel viewModel = ___tctx.ViewModel;
            if (viewModel == null)
            {
                return false;
            }
            o = viewModel.UpdateText;
            return true;
        }
        private static bool TryGetInstance_xBind_97(global::CymeMex.Views.MainPage ___tctx, out global::System.Object o)
        {
            o = default;
            global::CymeMex.ViewModels.MainViewModel viewModel = ___tctx.ViewModel;
            if (viewModel == null)
            {
                return false;
            }
            // The command object is returned as is; whether it can execute is not checked here.
            o = viewModel.RestartToUpdateCommand;
            return true;
        }
        private static bool TryGetInstance_xBind_98(global::CymeMex.Views.MainPage ___tctx, out global::System.Object o)
        {
            o = default;
            global::CymeMex.ViewModels.MainViewModel viewModel = ___tctx.ViewModel;
            if (viewModel == null)
            {
                return false;
            }
            // HasUpdate is a bool and is boxed, like IsMappingView and ShowsDeviceViews.
            o = viewModel.HasUpdate;
            return true;
        }
        
        /// <summary>
        /// The catalog and its client are built only on the first read of Catalog.Value and are
        /// then shared by every MainPage. Lazy's default mode runs the factory at most once, even
        /// when first access comes from several threads at the same time.
        /// </summary>
        static readonly global::System.Lazy<global::CymeMex.Device.Firmware.FirmwareCatalog> Catalog =
            new(() => new global::CymeMex.Device.Firmware.FirmwareCatalog(
                global::CymeMex.Device.Firmware.FirmwareCatalog.CreateClient("CymeMex")));
            
        /// <summary>
        /// The HttpClient is created inside the factory, so it is also built once and shared. A
        /// request that runs longer than 30 seconds is cancelled by HttpClient and fails with a
        /// TaskCanceledException.
        /// </summary>
        static readonly global::System.Lazy<global::CymeMex.Device.Activation.ActivationClient> Activation =
            new(() => new global::CymeMex.Device.Activation.ActivationClient(
                new global::System.Net.Http.HttpClient { Timeout = global::System.TimeSpan.FromSeconds(30) }, null));
        
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
        private partial class __MainPage_7051960b54a7a3b3b8f4d7deff4b0173
        {
            public __MainPage_7051960b54a7a3b3b8f4d7deff4b0173()
            {
            }
            [global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2026", Justification = "Generated code")]
            [global::System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessageAttribute("Trimming", "IL2111", Justification = "Generated code")]
            [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
            [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
            public partial class __PagΞ0_GriΞ2_GriΞ2_GriΞ0_GriΞ1_LisVie_IteTemΞ0_DatTem
            {
                [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
                private const string __baseUri_prefix_MainPage_7051960b54a7a3b3b8f4d7deff4b0173 = "ms-appx:///";
                /// <summary>
                /// This full URI is the prefix constant above plus the page's relative path,
                /// Views/MainPage.xaml.
                /// </summary>
                [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
                private const string __baseUri_MainPage_7051960b54a7a3b3b8f4d7deff4b0173 = "ms-appx:///Views/MainPage.xaml";
                private object __ResourceOwner_1;
                /// <summary>
                /// This field starts out null.
                /// </summary>
                private global::Microsoft.UI.Xaml.UIElement __rootInstance = null;

            }

        }
    }
}
