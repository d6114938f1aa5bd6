using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Reflection;

namespace PELLERIX.InstallerUX
{
    /// <summary>
    /// Interaction logic for InstallationDetectedControl.xaml
    /// </summary>
    public partial class InstallationDetectedControl : UserControl
    {
        public InstallationDetectedControl()
        {
            InitializeComponent();
            // The range spans the whole document, so Load replaces everything in the box.
            TextRange range = new TextRange(rtbLicense.Document.ContentStart, rtbLicense.Document.ContentEnd);
            string strInstallerFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Any other value, including null, shows the English licence. FileMode.Open throws if
            // the file is not next to the assembly.
            if (WixUX.Model.Language == "de")
            {
                using (FileStream fs = new FileStream(Path.Combine(strInstallerFolder, @"License_de.rtf"), FileMode.Open, FileAccess.Read))
                    range.Load(fs, System.Windows.DataFormats.Rtf);
            }
            else
            {
                using (FileStream fs = new FileStream(Path.Combine(strInstallerFolder, @"License_en.rtf"), FileMode.Open, FileAccess.Read))
                    range.Load(fs, System.Windows.DataFormats.Rtf);
            }
            
        }
    }
}
