/*
 * Page that only advances: Next moves to DoNotPowerOffPage, and Cancel keeps the base class's
 * empty handler.
 */
namespace VeltaTro.ViewModel.Pages
{
    internal sealed class EnsureFollowingPageViewModel : PageViewModel
    {
        public EnsureFollowingPageViewModel(ApplicationViewModel app) : base("EnsureFollowingPage", app)
        {
        }

        protected override void OnNextButtonClick()
        {
            App.SwitchIntoNewPage("DoNotPowerOffPage");
        }
    }
}
