using System.Windows.Controls;

namespace VeltaTro.View.Pages
{
    public partial class SupervisorPasswordCriticalErrorPage : UserControl
    {
        /// <summary>
        /// Loads the page's XAML; the page has no code-behind logic.
        /// </summary>
        public SupervisorPasswordCriticalErrorPage()
        {
            InitializeComponent();
        }
    }
}
