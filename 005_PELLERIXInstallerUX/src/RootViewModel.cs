using System;
using System.Windows.Input;
using PELLERIX.Common;
namespace PELLERIX.InstallerUX
{
    public class RootViewModel : PropertyNotifyBase
    {
        private ICommand closeCommand;
        private ICommand refreshCommand;

        public RootViewModel()
        {
            this.Title = WixUX.Model.Engine.StringVariables["AppTitle"] + " " + WixUX.Model.Version.ToString();
            // Passes itself so the child view model can reach the root.
            this.InstallationViewModel = new InstallationViewModel(this);
        }
        public InstallationViewModel InstallationViewModel{ get; private set; }

        public ICommand CloseCommand
        {
            get
            {
                // Created on first access and reused after that, so bindings always see the same
                // instance.
                if (closeCommand == null)
                {
                    closeCommand = new RelayCommand(
                        param => WixUX.View.Close()
                        );
                }
                return closeCommand;
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                if (refreshCommand == null)
                {
                    refreshCommand = new RelayCommand(
                        param => Refresh(),
                        param => false
                        );

                }
                return refreshCommand;
            }
        }
        public string Title { get; private set; }

        public void Refresh()
        {
            this.InstallationViewModel.Refresh();
        }
    }
}
