using System.Windows;

namespace USB_Speed_Up
{
    /// <summary>
    /// Interaction logic for MsgWindow.xaml
    /// </summary>
    public partial class MsgWindow : Window
    {
        /// <summary>
        /// True while the message window should come back with the main window. MainWindow's state
        /// handler reads it when minimizing and restoring.
        /// </summary>
        public bool bMsg;

        //*********************************************************************************************
        //  Name        : MsgWindow(public Constructor)
        //  Description : MsgWindow Constructor, Initialize MsgWindow 
        //  INPUT       : void
        //  OUTPUT      : void
        //*********************************************************************************************
        public MsgWindow()
        {
            InitializeComponent();
        }

        //*********************************************************************************************
        //  Name        : bt_InfoClose_Click(Event Handler)
        //  Description : Operate when user select "Close" button. 
        //  INPUT       : object sender : 
        //              : RoutedEventArgs e   : RoutedEventArgs(from MSDN)
        //  OUTPUT      : void
        //*********************************************************************************************
        private void bt_InfoClose_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared before hiding so that restoring the main window leaves this one
            // hidden. Hide keeps the window reusable.
            bMsg = false;
            this.Hide();
        }
    }
}
