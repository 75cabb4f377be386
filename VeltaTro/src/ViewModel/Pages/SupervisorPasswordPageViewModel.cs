/*
 * Collects the supervisor password. Initialize clears any earlier entry, disables Next and shows
 * the window in silent mode. Each change stores the password and enables Next only when it is
 * non-empty. Next hides the window again, passes the password to the app and moves to the update
 * progress page.
 */
namespace VeltaTro.ViewModel.Pages
{
    internal sealed class SupervisorPasswordPageViewModel : PageViewModel
    {
        private string _password;
        private bool _isRetry;

        public bool IsRetry
        {
            get { return _isRetry; }
            set
            {
                if (value != _isRetry)
                {
                    _isRetry = value;
                    RaisePropertyChanged("IsRetry");
                }
            }
        }

        public SupervisorPasswordPageViewModel(ApplicationViewModel app) : base("SupervisorPasswordPage", app)
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            _password = null;

            IsNextButtonEnabled = false;
            RestoreWindowStateIfInSilent();
        }

        public override void OnEnteredPasswordChanged(string password)
        {
            _password = password;
            IsNextButtonEnabled = !string.IsNullOrEmpty(password);
        }

        protected override void OnNextButtonClick()
        {
            HideWindowIfInSilent();
            App.EnterSupervisorPassword(_password);
            App.SwitchIntoNewPage("UpdateProgressPage");
        }
    }
}
