/*
 * Page whose Next moves to EnsureFollowingPage and whose Cancel closes the main window instead of
 * going back anywhere.
 */
using System.Windows;
using Application = System.Windows.Application;

namespace VeltaTro.ViewModel.Pages
{
    internal sealed class BiosPurposePageViewModel : PageViewModel
    {
        public BiosPurposePageViewModel(ApplicationViewModel app) : base("BiosPurposePage", app)
        {
        }

        protected override void OnNextButtonClick()
        {
            App.SwitchIntoNewPage("EnsureFollowingPage");
        }

        protected override void OnCancelButtonClick()
        {
            Application.Current.MainWindow.Close();
        }
    }
}
