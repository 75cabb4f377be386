/*
 * Code-behind for the firmware update message page, which only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace VeltaTro.View.Pages
{
    /// <summary>
    /// FirmwareUpdateMessagePage.xaml の相互作用ロジック
    /// </summary>
    public partial class FirmwareUpdateMessagePage : UserControl
    {
        public FirmwareUpdateMessagePage()
        {
            InitializeComponent();
        }
    }
}
