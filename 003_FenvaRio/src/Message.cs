/*
 * Provides a modal message box that lives inside a window rather than opening a separate one.
 * ShowBox adds the control to a Grid supplied by the caller and blocks that caller by pushing a
 * nested DispatcherFrame, so the UI stays responsive. A button click or key sets _result and ends
 * the frame, then ShowBox removes the control and returns the result. The static helpers build a
 * new instance and route through ShowBox(container, msg, icon, buttons), which sets the text,
 * buttons and icon before the blocking call. The icon stored by setMessageIcon later chooses the
 * sound.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Media;
using System.Windows.Input;
namespace FenvaRio
{
    /// <summary>
    /// Interaction logic for Message.xaml
    /// </summary>
    public partial class Message : UserControl
    {
        /// <summary>
        /// Result of dialog
        /// </summary>
        public enum MessageResult { mrOK, mrCancel,mrYes,mrNo };
        /// <summary>
        /// Type of buttons
        /// </summary>
        public enum MessageButtons { mbOK,mbOKCancel, mbYesNo, mbYesNoCancel };
        /// <summary>
        /// Icon shown
        /// </summary>
        public enum MessageIcon { miInfo, miError,miQuestion };

        /// <summary>
        /// Set by the button handlers just before they end the frame, and read by ShowBox once
        /// PushFrame returns.
        /// </summary>
        private MessageResult _result;
        private MessageIcon _icon;
        /// <summary>
        /// Created anew by each ShowBox call; every button handler ends the modal loop by setting
        /// its Continue to false.
        /// </summary>
        private DispatcherFrame dispFrame;

        public Message()
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(Application.Current.Resources);
            Loaded+=new RoutedEventHandler(Message_Loaded);
        }
        //--------------------------
        //	Sets focus to first visible button on loaded
        //---------------------------
        void Message_Loaded(object sender, RoutedEventArgs e)
        {
            // For the four button sets, either OK or Yes is always visible: mbOK and mbOKCancel
            // show OK, while mbYesNo and mbYesNoCancel show Yes.
            if (btOK.Visibility == Visibility.Visible)
                btOK.Focus();
            else
                btYes.Focus();
        }
        //--------------------------------------------
        //	Open message with message and OK-button
        //--------------------------------------------
        public static MessageResult Show(Grid container,string msg)
        {
            // Uses the info icon with only an OK button, so the result can only be mrOK.
            return Show(container, msg, MessageIcon.miInfo, MessageButtons.mbOK);
        }
        //-------------------------------------------
        //	Open message with message and error icon and OK-button
        //-------------------------------------------
        public static MessageResult ShowError(Grid container, string msg)
        {
            return Show(container, msg, MessageIcon.miError, MessageButtons.mbOK);
        }
        //------------------------------------------
        //	Opens message with message and question icon and Yes&No-buttons
        //-------------------------------------------
        public static MessageResult Question(Grid container, string msg)
        {
            return Show(container, msg, MessageIcon.miQuestion, MessageButtons.mbYesNo);
        }
        //---------------------------------------------
        //	Show message with msg, icon and buttons
        //---------------------------------------------
        public static MessageResult Show(Grid container,string msg,MessageIcon icon,MessageButtons buttons)
        {
            Message mb = new Message();
            return mb.ShowBox(container,msg,icon,buttons);

        }
        //------------------------------------------
        //	Shows dialog
        //----------------------------------------
        public MessageResult ShowBox(Grid container,string msg, MessageIcon icon, MessageButtons buttons)
        {
            // The icon must be set before the parameterless ShowBox runs, because that method
            // reads _icon to pick the sound.
            setMessage(msg);
            setButtons(buttons);
            setMessageIcon(icon);
            return ShowBox(container);
        }

        /// <summary>
        /// Can also be called on an instance set up through the public setters. If setMessageIcon
        /// was never called, _icon keeps its default miInfo, the first enum value.
        /// </summary>
        public MessageResult ShowBox(Grid container)
        {
            //---------------------------------
            //	Play sounds
            //---------------------------------
            if (_icon == MessageIcon.miError)
            {
                // Error and info both beep, and only a question plays the Exclamation sound.
                SystemSounds.Beep.Play();
            }
            else if (_icon == MessageIcon.miQuestion)
            {
                SystemSounds.Exclamation.Play();
            }
            else if (_icon == MessageIcon.miInfo)
            {
                SystemSounds.Beep.Play();
            }

            // As the last child the control is drawn above earlier siblings that share its ZIndex.
            // It stays there until the frame ends.
            container.Children.Add(this);
            //----------------------------------
            //	Set focus
            //-----------------------------------
            if (btOK.Visibility == Visibility.Visible)
                btOK.Focus();
            else
                btYes.Focus();
            
            // PushFrame does not return until Continue is false. Meanwhile the dispatcher keeps
            // handling input, so the buttons and keys can end the frame. The true argument also
            // lets the frame exit when the dispatcher shuts down.
            dispFrame = new DispatcherFrame(true);
            Dispatcher.PushFrame(dispFrame);

            // Runs only after a handler has ended the frame, so the overlay is gone before the
            // caller sees the result.
            container.Children.Remove(this);

            return _result;
        }
        //-------------------------
        //	Set buttons shown
        //-------------------------
        public void setButtons(MessageButtons buttons)
        {
            // Everything is collapsed first so that only the set being requested stays visible,
            // even when an instance is configured more than once.
            btOK.Visibility = Visibility.Collapsed;
            btCancel.Visibility = Visibility.Collapsed;
            btYes.Visibility = Visibility.Collapsed;
            btNo.Visibility = Visibility.Collapsed;

            // The buttons map as follows: mbOK shows OK; mbOKCancel shows OK and Cancel; mbYesNo
            // shows Yes and No; mbYesNoCancel shows Yes, No and Cancel.
            if (buttons == MessageButtons.mbOK || buttons == MessageButtons.mbOKCancel)
            {
                btOK.Visibility = Visibility.Visible;
            }
            if (buttons == MessageButtons.mbOKCancel || buttons == MessageButtons.mbYesNoCancel)
            {
                btCancel.Visibility = Visibility.Visible;
            }
            if (buttons == MessageButtons.mbYesNo || buttons == MessageButtons.mbYesNoCancel)
            {
                btYes.Visibility = Visibility.Visible;
                btNo.Visibility = Visibility.Visible;
            }
        }
        // Sets the message
        public void setMessage(string msg)
        {
            lbMessage.Text = msg;
        }
        //---------------------------
        //	Sets message icon
        //---------------------------
        public void setMessageIcon(MessageIcon icon)
        {
            _icon = icon;
            BitmapImage bimg = new BitmapImage();
            // UriSource only takes effect between BeginInit and EndInit. The pack URIs point to
            // images in the FenvaRioRes assembly.
            bimg.BeginInit();
            switch (icon)
            {
                case MessageIcon.miError:
                    bimg.UriSource = new Uri("/FenvaRioRes;component/res/Close-icon_64.png", UriKind.Relative);
                    break;
                case MessageIcon.miInfo:
                    bimg.UriSource = new Uri("/FenvaRioRes;component/res/Info-icon_64.png", UriKind.Relative);
                    break;
                case MessageIcon.miQuestion:
                    bimg.UriSource = new Uri("/FenvaRioRes;component/res/Categories-system-help-icon_64.png", UriKind.Relative);
                    break;
            }
            bimg.EndInit();
            image.Source = bimg;
        }
        //--------------------------
        //	OK pushed
        //--------------------------
        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageResult.mrOK;
            // Ending the frame makes PushFrame in ShowBox return, so ShowBox then removes the box
            // and returns mrOK.
            dispFrame.Continue = false;
        }
        //------------------------------
        //	Yes pushed
        //------------------------------
        private void btYes_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageResult.mrYes;
            dispFrame.Continue = false;
        }
        //-------------------------
        //	No pushed
        //-------------------------
        private void btNo_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageResult.mrNo;
            dispFrame.Continue = false;
        }
        //----------------------------
        //	Cancel pushed
        //----------------------------
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageResult.mrCancel;
            dispFrame.Continue = false;
        }
        //---------------------------
        //	Keyboard support
        //----------------------------
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter picks the affirmative button: OK if shown, otherwise Yes. For example,
            // mbYesNoCancel with Enter returns mrYes.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                if (btOK.Visibility == Visibility.Visible)
                    btOK_Click(this, null);
                else if (btYes.Visibility == Visibility.Visible)
                    btYes_Click(this, null);
                // The key is marked handled even when no matching button was visible.
                e.Handled = true;
            }

            // Escape picks the most negative visible button, in the order Cancel, No, OK. So
            // mbYesNo returns mrNo, and mbOK returns mrOK.
            if (e.Key == Key.Escape)
            {
                if (btCancel.Visibility == Visibility.Visible)
                    btCancel_Click(this, null);
                else if (btNo.Visibility == Visibility.Visible)
                    btNo_Click(this, null);
                else if (btOK.Visibility == Visibility.Visible)
                    btOK_Click(this, null);
                e.Handled = true;
            }
        }
    }
}
