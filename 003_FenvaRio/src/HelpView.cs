/*
 * Shows the application's help document in a rich text box and can print it. The document is the
 * FlowDocument resource help.xaml, loaded from the FenvaRio assembly each time it is needed.
 * Printing lays a fresh copy out on a page sized in centimetres. Closing is left to whoever
 * subscribes to CloseControl, and printing errors are reported with Message.ShowError inside
 * DUdata.Instance.MainLayoutGrid.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FenvaRio
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : UserControl
    {
        public EventHandler CloseControl;

        public HelpView()
        {
            InitializeComponent();
            // Merging the application resources lets this control's bindings and lookups find
            // app-wide styles and strings through its own Resources.
            Resources.MergedDictionaries.Add(Application.Current.Resources);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The help is loaded on every Loaded event, so each time the control is shown again it
            // gets a new document instance.
            FlowDocument fd = (FlowDocument)Application.LoadComponent(new Uri(@"/FenvaRio;component/help.xaml", UriKind.Relative));

            rtbHelp.Document = fd;
        }

        private void btClose_Click(object sender, RoutedEventArgs e)
        {
            // CloseControl is a plain public field, so it is null when no host has attached a
            // handler; the control never removes itself.
            if(CloseControl!=null)
                CloseControl(this, null);
        }
        //----------------------
        //	Convert from cm to pixels
        //----------------------
        public static double cmToPixel(double cm)
        {
            // A WPF device-independent pixel is 1/96 inch and an inch is 2.54 cm, so 1 cm is about
            // 37.795 px; for example 21 cm gives about 793.7 px.
            return cm * (96 / 2.54);
        }
        //-----------------------
        //	Print help
        //----------------------
        private void btPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //------------------------
                //	Show print dialog
                //--------------------------
                PrintDialog pDialog = new PrintDialog();
                pDialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Portrait;
                // ShowDialog returns a nullable bool, and both cancel and closing the dialog leave
                // it not true, so nothing is printed.
                if (pDialog.ShowDialog() != true)
                    return;
                //--------------------------
                //	Load document
                //------------------------
                FlowDocument doc = (FlowDocument)Application.LoadComponent(new Uri(@"/FenvaRio;component/help.xaml", UriKind.Relative));
                // The print copy is parsed again instead of being taken from rtbHelp, so the page
                // settings below change only the printed document.
                doc.IsColumnWidthFlexible = false;
                doc.PageWidth = cmToPixel(21);
                doc.PageHeight = cmToPixel(29.5);
                // A column as wide as the page, with flexible width turned off, gives one column
                // per page: about 793.7 by 1115 px with 37.8 px padding on every side.
                doc.ColumnWidth = cmToPixel(21);
                doc.PagePadding = new Thickness(cmToPixel(1));
                IDocumentPaginatorSource idocument = doc as IDocumentPaginatorSource;
                pDialog.PrintDocument(idocument.DocumentPaginator, "GARVATRO Database Utility Help");
            }
            catch (Exception ex)
            {
                // Any failure in the dialog, loading or printing ends up here as a text-only error
                // box.
                Message.ShowError(DUdata.Instance.MainLayoutGrid, ex.Message);
            }
        }
    }
}
