/*
 * Focuses the password box on load and passes each password change to the page's view model.
 */
using System.Windows.Controls;

using VeltaTro.ViewModel.Pages;

namespace VeltaTro.View.Pages
{
    /// <summary>
    /// SupervisorPasswordPage.xaml 的交互逻辑
    /// </summary>
    public partial class SupervisorPasswordPage : UserControl
    {
        public SupervisorPasswordPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            PasswordBox.Focus();
        }

        private void PasswordBox_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // The password is pushed here by hand only when the DataContext is a PageViewModel;
            // otherwise the change is ignored.
            if ((sender is PasswordBox passwordBox) &&
                (DataContext is PageViewModel pageViewModel))
                pageViewModel.OnEnteredPasswordChanged(passwordBox.Password);
        }
    }
}
