/*
 * Error page that marks the app to exit as soon as it appears and shows the window in silent mode.
 * On Next it hides the window again and confirms the update message to the app.
 */
namespace VeltaTro.ViewModel.Pages
{
    internal sealed class SupervisorPasswordCriticalErrorPageViewModel : PageViewModel
    {
        public SupervisorPasswordCriticalErrorPageViewModel(ApplicationViewModel app) : base("SupervisorPasswordCriticalErrorPage", app)
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            App.NeedExitApp = true;
            RestoreWindowStateIfInSilent();
        }

        protected override void OnNextButtonClick()
        {
            HideWindowIfInSilent();
            App.OnUpdateMessageConfirmed();
        }
    }
}
