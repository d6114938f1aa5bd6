using System;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using PELLERIX.InstallerUX;

[assembly: BootstrapperApplication(typeof(WixUX))]

namespace PELLERIX.InstallerUX
{
    /// <summary>
    /// The bootstrapper application that Burn creates. Run works on Burn's UI thread: it asks
    /// for the language, shows the root view and detects the installation, and when the view
    /// closes it ends the engine with the result of the installation. Without a full UI (quiet,
    /// passive, or a newer bundle removing this one) it shows no window and carries out Burn's own action.
    /// </summary>
    public class WixUX : BootstrapperApplication
    {
        public static Model Model { get; private set; }
        public static RootView View { get; private set; }

        protected override void Run()
        {
            Model = new Model(this);
            if (Model.Command.Display != Display.Full)
            {
                runWithoutUI();
                return;
            }
            Model.Language = LangSelection.selectLanguage();
            RootViewModel viewModel = new RootViewModel();
            View = new RootView(viewModel);
            viewModel.Refresh();
            View.Run();
            Engine.Quit(viewModel.InstallationViewModel.Result);
        }

        /// <summary>
        /// Detects, plans the command's action and applies it, then ends the engine with the result.
        /// </summary>
        private void runWithoutUI()
        {
            int result = 0;
            ManualResetEvent done = new ManualResetEvent(false);
            DetectComplete += (s, e) => { result = e.Status; if (result < 0) done.Set(); else Engine.Plan(Model.Command.Action); };
            PlanComplete += (s, e) => { result = e.Status; if (result < 0) done.Set(); else Engine.Apply(IntPtr.Zero); };
            ApplyComplete += (s, e) => { result = e.Status; done.Set(); };
            Engine.Detect();
            done.WaitOne();
            Engine.Quit(result);
        }
    }
}
