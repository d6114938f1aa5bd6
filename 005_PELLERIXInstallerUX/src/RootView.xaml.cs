using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PELLERIX.InstallerUX
{
    /// <summary>
    /// Interaction logic for RootView.xaml
    /// </summary>
    public partial class RootView : Window
    {
        /// <summary>
        /// The view model becomes the DataContext, and the window closes itself when the
        /// installation view model raises closeInstaller.
        /// </summary>
        public RootView(RootViewModel viewModel)
        {
            this.DataContext = viewModel;
            this.Loaded += (sender, e) => WixUX.Model.Engine.CloseSplashScreen();
            // Shutting the dispatcher down on Closed is what lets Dispatcher.Run in Run return;
            // without it the UI thread would keep running after the window is gone.
            this.Closed += (sender, e) => this.Dispatcher.InvokeShutdown();
            InitializeComponent();
            try
            {
                // The background image is optional. It is replaced only when the resource exists
                // and background.png sits next to the assembly, and any failure is shown to the
                // user instead of aborting construction.
                if (this.Resources.Contains("MainBackground") && this.Resources["MainBackground"] is ImageBrush)
                {
                    ImageBrush background = (ImageBrush)this.Resources["MainBackground"];
                    string strPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    strPath = System.IO.Path.Combine(strPath, "background.png");
                    if (File.Exists(strPath))
                    {
                        BitmapImage back = new BitmapImage(new Uri(strPath, UriKind.Absolute));
                        background.ImageSource = back;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            // Set after InitializeComponent so the dictionary already holds the XAML resources.
            WixUX.Model.Resources = this.Resources;
            viewModel.InstallationViewModel.closeInstaller += closeView;
        }

        private void closeView(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Blocks the calling thread until the window is closed.
        /// </summary>
        public void Run()
        {
            this.Show();
            System.Windows.Threading.Dispatcher.Run();
        }

        private void TitleControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
