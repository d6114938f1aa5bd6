using System;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using PELLERIX.Common;

namespace PELLERIX.InstallerUX
{
    /// <summary>
    /// Drives Burn: detect, then on Install plan and apply, through the InstallationState values.
    /// The engine's events come on Burn's thread and are handed to the view's thread.
    /// closeInstaller is raised when the installation has succeeded; a failure stays shown.
    /// </summary>
    public class InstallationViewModel : PropertyNotifyBase
    {
        private InstallationState state;
        private int progress;
        private int result;
        private bool present;
        private bool newer;
        private ICommand installCommand;

        public event EventHandler closeInstaller;

        public InstallationViewModel(RootViewModel root)
        {
            BootstrapperApplication ba = WixUX.Model.Bootstrapper;
            // These flags only accumulate across one detection; Refresh clears them first. A
            // related bundle with the Downgrade operation is newer than this one.
            ba.DetectRelatedBundle += (s, e) => newer |= e.Operation == RelatedOperation.Downgrade;
            ba.DetectPackageComplete += (s, e) => present |= e.State == PackageState.Present;
            // Burn raises its events on its own thread; State and CommandManager must be used on
            // the view's thread.
            ba.DetectComplete += (s, e) => onView(() =>
            {
                Result = e.Status;
                // A negative status is a failing HRESULT.
                State = e.Status < 0 ? InstallationState.Failed
                    : newer ? InstallationState.DetectedNewer : present ? InstallationState.DetectedPresent : InstallationState.DetectedAbsent;
            });
            ba.PlanComplete += (s, e) => onView(() =>
            {
                // A failed plan ends the same way as a failed apply.
                if (e.Status < 0)
                {
                    finish(e.Status);
                }
                else
                {
                    // The window handle becomes the parent of any window Burn shows while
                    // applying.
                    WixUX.Model.Engine.Apply(new WindowInteropHelper(WixUX.View).Handle);
                }
            });
            ba.ApplyBegin += (s, e) => onView(() => State = InstallationState.Applying);
            // OverallPercentage runs from 0 to 100.
            ba.ExecuteProgress += (s, e) => onView(() => Progress = e.OverallPercentage);
            ba.ApplyComplete += (s, e) => onView(() => finish(e.Status));
        }

        /// <summary>
        /// The HRESULT of the installation (0 when nothing failed), with which the engine ends.
        /// </summary>
        public int Result
        {
            get { return result; }
            private set
            {
                result = value;
                OnPropertyChanged("Result");
            }
        }

        public InstallationState State
        {
            get { return state; }
            private set
            {
                state = value;
                OnPropertyChanged("State");
                // The Install button's CanExecute depends on the state.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public int Progress
        {
            get { return progress; }
            private set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
        }

        /// <summary>
        /// Installs once detection found no newer version.
        /// </summary>
        public ICommand InstallCommand
        {
            get
            {
                if (installCommand == null)
                {
                    // Created on first use and then reused, so every binding gets the same
                    // command.
                    installCommand = new RelayCommand(
                        param => WixUX.Model.Engine.Plan(LaunchAction.Install),
                        param => State == InstallationState.DetectedAbsent || State == InstallationState.DetectedPresent);
                }
                return installCommand;
            }
        }

        /// <summary>
        /// Detects the installed state again.
        /// </summary>
        public void Refresh()
        {
            present = false;
            newer = false;
            State = InstallationState.Initializing;
            // The results arrive through the handlers set in the constructor.
            WixUX.Model.Engine.Detect();
        }

        private void finish(int status)
        {
            Result = status;
            State = status < 0 ? InstallationState.Failed : InstallationState.Applied;
            if (status < 0)
            {
                return;
            }
            // LaunchTargetX64 is used only on 64-bit Windows and when it is not empty; an empty
            // target starts nothing.
            string target = Environment.Is64BitOperatingSystem && WixUX.Model.LaunchTargetX64 != "" ? WixUX.Model.LaunchTargetX64 : WixUX.Model.LaunchTarget;
            if (target != "")
            {
                Process.Start(target);
            }
            // Raised only after success and after the target was started; a failure returns above,
            // so the window stays open.
            closeInstaller?.Invoke(this, EventArgs.Empty);
        }

        private void onView(Action action)
        {
            // BeginInvoke queues the action without waiting, so Burn's thread is not held up.
            WixUX.View.Dispatcher.BeginInvoke(action);
        }
    }
}
