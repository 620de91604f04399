/*
 * Shows an about box whose text is built in code from the application title and version. A button
 * opens a web page, and dismissing the window hides it rather than closing it. Pressing the left
 * button anywhere in the window lets the user drag it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Documents;
using SyvaNo.OverClock.ActiveX;

namespace USB_Speed_Up
{
    /// <summary>
    /// InfoWindow.xaml 的互動邏輯
    /// </summary>
    public partial class InfoWindow : Window
    {
        /// <summary>
        /// Cleared when the close button hides the window.
        /// </summary>
        public bool bInfo;
        public string sTitle = App.sAppTitleName;
        public InfoWindow()
        {
            InitializeComponent();
            this.Title = App.sAppTitleName;
            // Drops "PELRAVEL" from the title, so "PELRAVEL USB Speed Up" shows as "USB Speed Up
            // Information".
            tk_Information.Inlines.Add(new Run(App.sAppTitleName.Replace("PELRAVEL","").Trim() + " Information"));
            tk_Information.Inlines.Add(new LineBreak());
            tk_Information.Inlines.Add(new LineBreak());
            tk_Information.Inlines.Add(new Run("Version  " + App.sAppVersion));
            tk_Information.Inlines.Add(new LineBreak());
            tk_Information.Inlines.Add(new Run("Copyright © 2016 Example Devices Co., Ltd."));
            tk_Information.Inlines.Add(new LineBreak());
            tk_Information.Inlines.Add(new Run("All Rights Reserved."));
        }

        private void bt_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the page through the shell's default handler for web addresses.
            System.Diagnostics.Process.Start(new ProcessStartInfo("http://www.vendor.example/"));
        }

        private void bt_InfoClose_Click(object sender, RoutedEventArgs e)
        {
            this.bInfo = false;
            // Hiding keeps this window instance usable, since a closed WPF window cannot be shown
            // again.
            this.Hide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
