/*
 * Base class for wizard pages. It holds a name and the owning ApplicationViewModel, and exposes
 * Next and Cancel commands that call the overridable handlers only while this page is the app's
 * selected page and the matching button is enabled. Subclasses switch the enabled flags, which
 * raise notifications only on real changes. Initialize and Dispose mark the start and end of a
 * page's active period. In silent mode, two helpers show the main window one second after an input
 * page becomes active and hide it again once the user moves on; both use one lazily created timer.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WpfExtension;
using SwissArmyKnife.Exceptions;

namespace VeltaTro.ViewModel.Pages
{
    internal class PageViewModel : ViewModelBase, IDisposable
    {
        private DispatcherTimer _timer;

        private bool _isNextButtonEnabled = true;
        private bool _isCancelButtonEnabled = true;

        public string Name
        {
            get;
        }

        protected ApplicationViewModel App
        {
            get;
        }

        public bool IsActive
        {
            // A reference comparison with the app's selected page; the commands and both
            // silent-mode helpers rely on it.
            get { return App.SelectedPage == this; }
        }

        public bool IsNextButtonEnabled
        {
            get { return _isNextButtonEnabled; }
            protected set
            {
                if (value != _isNextButtonEnabled)
                {
                    _isNextButtonEnabled = value;
                    RaisePropertyChanged("IsNextButtonEnabled");
                }
            }
        }

        public bool IsCancelButtonEnabled
        {
            get { return _isCancelButtonEnabled; }
            protected set
            {
                if (value != _isCancelButtonEnabled)
                {
                    _isCancelButtonEnabled = value;
                    RaisePropertyChanged("IsCancelButtonEnabled");
                }
            }
        }
        
        public ICommand NextCommand
        {
            get;
        }
        public ICommand CancelCommand
        {
            get;
        }

        protected PageViewModel(string name, ApplicationViewModel app)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("String cannot be empty or null.", "name");
            }

            Name = name;

            App = app ?? throw new ArgumentNullException("app");

            // Because of the guard, a command from a page that isn't shown, or whose button is
            // disabled, is ignored.
            NextCommand = new RelayCommand(() =>
            {
                if (IsActive && IsNextButtonEnabled)
                {
                    OnNextButtonClick();
                }
            });
            CancelCommand = new RelayCommand(() =>
            {
                if (IsActive && IsCancelButtonEnabled)
                {
                    OnCancelButtonClick();
                }
            });
        }

        /// <summary>
        /// Dispose will trigger when the page is deactive. Thus we don't need to dispose
        /// callbacks here because Initialize will define new callbacks for the next active.
        /// </summary>
        public virtual void Dispose()
        {
            // Cancels any pending window restore; the tick also checks IsActive again in case it
            // fires anyway.
            _timer?.Stop();
        }

        /// <summary>
        /// It will trigger if the page become active.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// <see cref="OnNextButtonClick"/>
        /// </summary>
        protected virtual void OnNextButtonClick()
        {
        }

        /// <summary>
        /// <see cref="OnCancelButtonClick"/>
        /// </summary>
        protected virtual void OnCancelButtonClick()
        {
        }

        /// <summary>
        /// <see cref="OnEnteredPasswordChanged" />
        /// </summary>
        public virtual void OnEnteredPasswordChanged(string password)
        {
        }

        /// <summary>
        /// Only valid on the active page; calling it from any other page is treated as a
        /// programming error.
        /// </summary>
        protected void RestoreWindowStateIfInSilent()
        {
            if (!IsActive)
            {
                throw new BugException("Should not go in here.");
            }

            if (RT.IsSilent)
            {
                // The timer is created once and reused on every later call from this page.
                if (_timer == null)
                {
                    _timer = new DispatcherTimer();
                    _timer.Tick += (_, __) =>
                    {
                        // Stopping first turns each Start into a single one-second delay instead
                        // of a repeating timer.
                        _timer.Stop();
                        if (IsActive)
                        {
                            var window = Application.Current.MainWindow;
                            window.WindowState = WindowState.Normal;
                            window.WindowStartupLocation = WindowStartupLocation.Manual;
                            // The position comes from the window's own size: Left = Height/2 and
                            // Top = Width/6, so a 600-wide, 480-high window lands at left 240, top
                            // 100. Manual startup location lets these values take effect.
                            window.Left = window.Height / 2;
                            window.Top = window.Width / 6;
                            // Opacity 1 undoes the 0 set by HideWindowIfInSilent.
                            window.Opacity = 1;
                        }
                    };
                    _timer.Interval = TimeSpan.FromMilliseconds(1000);
                }
                _timer.Start();
            }
        }

        protected void HideWindowIfInSilent()
        {
            if (!IsActive)
            {
                throw new BugException("Should not go in here.");
            }

            if (RT.IsSilent)
            {
                // Cancels a restore that is still pending, so a quick Next doesn't bring the
                // window back.
                _timer?.Stop();
                var window = Application.Current.MainWindow;
                window.Opacity = 0;
                window.WindowState = WindowState.Minimized;
            }
        }
    }
}
