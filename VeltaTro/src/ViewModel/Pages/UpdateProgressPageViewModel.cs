/*
 * Progress display for the running update: Progress holds the text that is shown, and
 * IsUpdateCompleted becomes true once Complete is called; both raise change notifications.
 */
using System.Windows;

namespace VeltaTro.ViewModel.Pages
{
    internal sealed class UpdateProgressPageViewModel : PageViewModel
    {
        private string _progress;
        private bool _isUpdateCompleted;

        public string Progress
        {
            get { return _progress; }
            set
            {
                if (value != _progress)
                {
                    _progress = value;
                    RaisePropertyChanged("Progress");
                }
            }
        }

        public bool IsUpdateCompleted
        {
            get { return _isUpdateCompleted; }
            set
            {
                if (value != _isUpdateCompleted)
                {
                    _isUpdateCompleted = value;
                    RaisePropertyChanged("IsUpdateCompleted");
                }
            }
        }

        public UpdateProgressPageViewModel(ApplicationViewModel app) : base("UpdateProgressPage", app)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            
            // Fields are reset without notifications to the ready text and to not completed;
            // FindResource throws if the resource key is missing.
            _progress = Application.Current.FindResource("STR_READY_UPDATE_BIOS").ToString();
            _isUpdateCompleted = false;
        }

        public void Complete()
        {
            IsUpdateCompleted = true;
        }
    }
}
