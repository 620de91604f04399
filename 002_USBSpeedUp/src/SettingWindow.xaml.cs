using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Reflection;

namespace USB_Speed_Up
{
    /// <summary>
    /// SettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// Cleared by the close button; other code can read it to tell whether the window is in
        /// use.
        /// </summary>
        public bool bSetting;
        /// <summary>
        /// Mirrors the startup entry as last read or written here, so the handlers below only touch
        /// it on a real change.
        /// </summary>
        private bool bRWWS;
        public SettingWindow()
        {
            InitializeComponent();

            // Setting IsChecked to true here raises the Checked handler; bRWWS is already true by
            // then, so nothing is added twice.
            // ActiveXObj stays null when startup stopped before the service check; the main window
            // then only reports the error and closes.
            if (App.ActiveXObj != null)
            {
                bRWWS = App.ActiveXObj.SYSTEM.GetRunWhenWindowsStart(Assembly.GetExecutingAssembly().GetName().Name);
                ch_Run_In_Start.IsChecked = bRWWS;
            }
        }

        private void bt_InfoClose_Click(object sender, RoutedEventArgs e)
        {
            // Hides rather than closes, so the same instance can be shown again.
            this.bSetting = false;
            this.Hide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void ch_Run_In_Start_Checked(object sender, RoutedEventArgs e)
        {
            if (bRWWS == false)
            {
                // The registered command passes "/mini", which Application_Startup turns into
                // bMiniMode. The path assumes the executable file is named after the assembly.
                App.ActiveXObj.SYSTEM.AddRunWhenWindowsStart(Assembly.GetExecutingAssembly().GetName().Name, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + Assembly.GetExecutingAssembly().GetName().Name + ".exe", "/mini");
                bRWWS = true;
            }
        }

        private void ch_Run_In_Start_Unchecked(object sender, RoutedEventArgs e)
        {
            if (bRWWS == true)
            {
                App.ActiveXObj.SYSTEM.RemoveRunWhenWindowsStart(Assembly.GetExecutingAssembly().GetName().Name);
                bRWWS = false;
            }
        }
    }
}
