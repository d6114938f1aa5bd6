using System.Windows.Controls;

namespace FenvaRio
{
    /// <summary>
    /// Covers the window while a background action runs.
    /// </summary>
    public partial class Waiting : UserControl
    {
        public Waiting()
        {
            InitializeComponent();
        }

        public void setMessage(string msg)
        {
            lbMessage.Text = msg;
        }
    }
}
