/*
 * Hosts the update progress page; its code-behind only loads the XAML.
 */
using System.Windows.Controls;

namespace VeltaTro.View.Pages
{
    /// <summary>
    /// UpdateProgressPage.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateProgressPage : UserControl
    {
        public UpdateProgressPage()
        {
            InitializeComponent();
        }
    }
}
