/*
 * Drives the about and settings panel. On load it shows the assembly title and version from DUdata
 * and selects the entry for the current language. OK either saves a changed language and restarts
 * the program, or, if nothing changed, asks the host to close the panel through CloseControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace FenvaRio {
  public partial class Info  {

    /// <summary>
    /// Set by the host and raised only when OK is pressed without a language change.
    /// </summary>
    public EventHandler CloseControl;

    public Info() {
      InitializeComponent();


      // Merging the application resources lets lookups such as Resources["Version"] find
      // application-level entries.
      this.Resources.MergedDictionaries.Add(Application.Current.Resources);

      this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
      this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e) {
      lbVersion.Content =  this.Resources["Version"]+": "+DUdata.AppVersion;
      lbName.Content = DUdata.AppTitle;

      // Any language other than de selects the English item, so an item is always selected by the
      // time OK is pressed.
      if (Config.Instance.Language=="de") {
        cbLanguage.SelectedItem = cbiDE;
      } else {
        cbLanguage.SelectedItem = cbiEN;
      }
    }

    private void btOK_Click(object sender, RoutedEventArgs e) {
      // The item's Tag holds the language code that is compared with Config.Instance.Language.
      string newLang = (string)(cbLanguage.SelectedItem as ComboBoxItem).Tag;
      if (newLang != Config.Instance.Language) {
        Config.Instance.Language = newLang;
        Config.Instance.save();

        // A new instance of the same executable starts with /nosplash, and then this one shuts
        // down.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.Reflection.Assembly.GetExecutingAssembly().Location, "/nosplash"));
        Application.Current.Shutdown();
      } else {
        if (CloseControl != null) {
          CloseControl(this, null);
        }
      }
    }


    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
      e.Handled = true;
    }
  }
}
