using System;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PELLERIX.InstallerUX
{
    /// <summary>
    /// Interaction logic for LangSelection.xaml
    /// </summary>
    public partial class LangSelection : Window
    {
        /// <summary>
        /// Returned when no button has set a value, and it keeps the last choice between calls.
        /// </summary>
        static string result = "en";
        static DispatcherFrame dispFrame = null;

        public LangSelection()
        {
            InitializeComponent();
            try
            {
                if (this.Resources.Contains("MainBackground") && this.Resources["MainBackground"] is ImageBrush)
                {
                    ImageBrush background = (ImageBrush)this.Resources["MainBackground"];
                    string strPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    strPath = System.IO.Path.Combine(strPath, "background.png");
                    if (File.Exists(strPath))
                    {
                        BitmapImage back = new BitmapImage(new Uri(strPath, UriKind.Absolute));
                        background.ImageSource = back;
                        // The viewport takes the bitmap's pixel size, so an 800x600 image gives
                        // Rect(0, 0, 800, 600). How that is read depends on the brush's
                        // ViewportUnits.
                        background.Viewport = new Rect(0, 0, back.PixelWidth, back.PixelHeight);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            this.Loaded += (sender, e) => WixUX.Model.Engine.CloseSplashScreen();
        }

        /// <summary>
        /// Shows the window and blocks in a nested dispatcher frame until a button clears Continue,
        /// then closes the window and returns the choice. dispFrame is static, so only one
        /// selection may run at a time.
        /// </summary>
        static public string selectLanguage()
        {
            LangSelection langSelection = new LangSelection();
            langSelection.Show();
            // Passing true also ends the frame when the dispatcher is asked to shut down.
            dispFrame = new DispatcherFrame(true);
            System.Windows.Threading.Dispatcher.PushFrame(dispFrame);
            langSelection.Close();
            return result;
        }

        private void btnGerman_Click(object sender, RoutedEventArgs e)
        {
            result = "de";
            // Ends the PushFrame in selectLanguage.
            dispFrame.Continue = false;
        }

        private void btnEnglish_Click(object sender, RoutedEventArgs e)
        {
            result = "en";
            dispFrame.Continue = false;
        }



    }
}
