/*
 * Lists each firmware in a single-capsule update with its new version, then reveals the installed
 * versions one at a time on a 500 ms timer before the user may continue. Initialize builds one row
 * per message from SingleCapsuleUpdateMessage, which must be set beforehand, and disables both
 * buttons; OnLoaded starts the timer. Each tick fills the next row; after the last row it stops
 * the timer, decides NeedUpdate and enables the buttons again. Next goes to EnsureFollowingPage
 * when an update is needed, and otherwise closes the main window like Cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using BiosUpdateTool.SingleCapsule;
using Unity;
using WpfExtension;
using Application = System.Windows.Application;

namespace VeltaTro.ViewModel.Pages
{
    internal sealed class FirmwareUpdateMessagePageViewModel : PageViewModel
    {
        /// <summary>
        /// Drives the row-by-row reveal; OnLoaded starts it and the tick that fills the last row
        /// stops it.
        /// </summary>
        private readonly DispatcherTimer _timer;

        private FirmwareUpdateMessageViewModel[] _firmwareUpdateMessageViewModels;
        /// <summary>
        /// Index of the next row to fill on a tick; Initialize resets it to 0.
        /// </summary>
        private int _firmwareIndex;

        private bool _needUpdate;
        private bool _needUpdateMtm;

        public IEnumerable<FirmwareUpdateMessageViewModel> FirmwareUpdateMessages
        {
            get { return _firmwareUpdateMessageViewModels; }
        }

        public SingleCapsuleUpdateMessage SingleCapsuleUpdateMessage
        {
            get;
            set;
        }

        public bool NeedUpdate
        {
            get { return _needUpdate; }
            set
            {
                if (value != _needUpdate)
                {
                    _needUpdate = value;
                    RaisePropertyChanged("NeedUpdate");
                }
            }
        }

        public FirmwareUpdateMessagePageViewModel(ApplicationViewModel app) : base("FirmwareUpdateMessagePage", app)
        {
            _timer = new DispatcherTimer();
            _timer.Tick += DispatcherTimer_Tick;
            // To make the progress UI more smooth.
            _timer.Interval = TimeSpan.FromMilliseconds(500);
        }

        public override void Initialize()
        {
            base.Initialize();

            IsNextButtonEnabled = false;
            IsCancelButtonEnabled = false;
            // Stays true until the final tick decides the real value from the capsule and the MTM
            // option.
            NeedUpdate = true;

            var singleCapsuleUpdateMessage = SingleCapsuleUpdateMessage;
            // Rows match FirmwareUpdateMessages index for index, and the tick depends on this to
            // pair each row with its installed version.
            _firmwareUpdateMessageViewModels = new FirmwareUpdateMessageViewModel[singleCapsuleUpdateMessage.FirmwareUpdateMessages.Length];

            var i = 0;
            foreach (var firmwareUpdateMessage in singleCapsuleUpdateMessage.FirmwareUpdateMessages)
            {
                _firmwareUpdateMessageViewModels[i++] = new FirmwareUpdateMessageViewModel(firmwareUpdateMessage.FirmwareFriendlyName, firmwareUpdateMessage.NewVersion);
            }

            _firmwareIndex = 0;
        }

        public void OnLoaded()
        {
            _timer.Start();
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            _firmwareUpdateMessageViewModels[_firmwareIndex].SetInstalledVersion(
                SingleCapsuleUpdateMessage.FirmwareUpdateMessages[_firmwareIndex].InstalledVersion);

            // The pre-increment makes the index equal the number of rows filled so far; with three
            // rows, the third tick brings it to 3 and ends the sequence.
            if (++_firmwareIndex == _firmwareUpdateMessageViewModels.Length)
            {
                // The update option is read only at this point, so whatever MTM choice it holds
                // now decides NeedUpdate.
                var biosUpdateOption = RT.UnityContainer.Resolve<BiosUpdateTool.Interfaces.IBiosUpdateOption>();
                _needUpdateMtm = biosUpdateOption.IsUpdateMtm;
                _timer.Stop();

                // The SingleCapsuleUpdateMessage.NeedUpdate doesn't stand for the MTM update,
                // because MTM is a special firmware need to be updated by Hash.
                if (_needUpdateMtm)
                {
                    NeedUpdate = true;
                }
                else
                {
                    NeedUpdate = SingleCapsuleUpdateMessage.NeedUpdate;
                }

                // Both buttons stay disabled until every row has been shown, so the user can't
                // leave partway through.
                IsNextButtonEnabled = true;
                IsCancelButtonEnabled = true;
            }
        }

        protected override void OnNextButtonClick()
        {
            if (NeedUpdate)
            {
                App.SwitchIntoNewPage("EnsureFollowingPage");
                return;
            }

            // With nothing to update, Next does exactly what Cancel does.
            OnCancelButtonClick();
        }

        protected override void OnCancelButtonClick()
        {
            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// One firmware row. InstalledVersion stays null until the timer supplies it, and the view
        /// can check HasInstalledVersionObtained for that.
        /// </summary>
        public class FirmwareUpdateMessageViewModel : ViewModelBase
        {
            private string _installedVersion;

            public string FirmwareName
            {
                get;
            }

            public string InstalledVersion
            {
                get { return _installedVersion; }
            }

            public string NewVersion
            {
                get;
            }

            public bool HasInstalledVersionObtained
            {
                get { return _installedVersion != null; }
            }

            public FirmwareUpdateMessageViewModel(string firmwareName, string newVersion)
            {
                FirmwareName = firmwareName;
                NewVersion = newVersion;
            }

            public void SetInstalledVersion(string installedVersion)
            {
                _installedVersion = installedVersion;
                // Both properties are raised because HasInstalledVersionObtained is derived from
                // the same field.
                RaisePropertyChanged("HasInstalledVersionObtained");
                RaisePropertyChanged("InstalledVersion");
            }
        }
    }
}
