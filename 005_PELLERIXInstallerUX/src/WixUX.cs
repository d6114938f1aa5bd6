using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using PELLERIX.InstallerUX;

[assembly: BootstrapperApplication(typeof(WixUX))]

namespace PELLERIX.InstallerUX
{
    /// <summary>
    /// The bootstrapper application that Burn creates. Run works on Burn's UI thread: it asks
    /// for the language, shows the root view and detects the installation, and when the view
    /// closes it ends the engine with the result of the installation.
    /// </summary>
    public class WixUX : BootstrapperApplication
    {
        public static Model Model { get; private set; }
        public static RootView View { get; private set; }

        protected override void Run()
        {
            Model = new Model(this);
            Model.Language = LangSelection.selectLanguage();
            RootViewModel viewModel = new RootViewModel();
            View = new RootView(viewModel);
            viewModel.Refresh();
            View.Run();
            Engine.Quit(viewModel.InstallationViewModel.Result);
        }
    }
}
