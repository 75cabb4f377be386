/*
 * Top-level view model for the shell window. It creates the ApplicationViewModel, passing itself
 * so the app can change shell state, and shows the app as the selected view. Title bar visibility
 * and the update-message flag are bindable, the brand name is read live from runtime information,
 * and the loaded and close commands forward to the app. Disposing the shell disposes the app.
 */
using System;
using System.Windows.Input;
using WpfExtension;

namespace VeltaTro.ViewModel
{
    internal class ShellViewModel : ViewModelBase, IDisposable
    {
        private readonly ApplicationViewModel _application;

        private bool _hasUpdateMessage;
        private bool _showTitleBar = true;

        public string MachineBrand
        {
            get { return RT.BiosRuntimeInformation.BrandName; }
        }

        public object SelectedView
        {
            get;
            private set;
        }

        public bool ShowTitleBar
        {
            get { return _showTitleBar; }
            set
            {
                if (value != _showTitleBar)
                {
                    _showTitleBar = value;
                    RaisePropertyChanged("ShowTitleBar");
                }
            }
        }

        public bool HasUpdateMessage
        {
            get { return _hasUpdateMessage; }
            set
            {
                if (value != _hasUpdateMessage)
                {
                    _hasUpdateMessage = value;
                    RaisePropertyChanged("HasUpdateMessage");
                }
            }
        }

        public ICommand LoadedCommand
        {
            get;
        }
        public ICommand CloseShellWindowCommand
        {
            get;
        }

        public ShellViewModel()
        {
            _application = new ApplicationViewModel(this);
            // Set once here and never changed, so it raises no notification.
            SelectedView = _application;

            LoadedCommand = new RelayCommand(() => _application.OnLoaded());
            CloseShellWindowCommand = new RelayCommand(() => _application.OnCloseButtonClick());
        }

        public void Dispose()
        {
            _application.Dispose();
        }
    }
}
