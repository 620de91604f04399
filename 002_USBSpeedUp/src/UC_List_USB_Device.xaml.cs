/*
 * A user control with no code of its own; InitializeComponent loads its content from the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace USB_Speed_Up
{
    /// <summary>
    /// UC_List_USB_Device.xaml 的互動邏輯
    /// </summary>
    public partial class UC_List_USB_Device : UserControl
    {
        public UC_List_USB_Device()
        {
            InitializeComponent();
        }
    }
}
