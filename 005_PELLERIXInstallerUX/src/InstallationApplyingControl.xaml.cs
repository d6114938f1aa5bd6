using System.Windows;
using System.Windows.Controls;

namespace PELLERIX.InstallerUX
{
    /// <summary>
    /// Interaction logic for InstallationApplyingControl.xaml
    /// </summary>
    public partial class InstallationApplyingControl : UserControl
    {
        /// <summary>
        /// No logic of its own; all content comes from the XAML.
        /// </summary>
        public InstallationApplyingControl()
        {
            InitializeComponent();
        }
    }
}
