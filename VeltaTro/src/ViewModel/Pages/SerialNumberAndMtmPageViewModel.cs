/*
 * Lets the user enter a new serial number and MTM before the BIOS update. The constructor reads
 * capabilities and expected lengths from the tool profile once. Initialize reloads the MTM choice
 * from the registered update option and clears the serial number. Every input setter runs the
 * length check again, which enables Next only when each requested value is empty or exactly the
 * expected length. Next writes the MTM decision back to the option and starts the update.
 */
using System;
using BiosUpdateTool;
using Unity;

namespace VeltaTro.ViewModel.Pages
{
    internal sealed class SerialNumberAndMtmPageViewModel : PageViewModel
    {
        private string _serialNumber;
        private string _mtm;

        private bool _needUpdateSerialNumber;
        private bool _needUpdateMtm;

        public bool IsUpdateSerialNumberSupported
        {
            get;
        }

        public bool IsUpdateMachineTypeSupported
        {
            get;
        }

        public bool IsUpdateModelNumberSupported
        {
            get;
        }

        public byte SerialNumberLength
        {
            get;
        }

        public byte MachineTypeLength
        {
            get;
        }

        public byte ModelNumberLength
        {
            get;
        }

        public byte MtmLength
        {
            // Model number length, plus machine type length only with full support; for example,
            // lengths 4 and 6 give 10 with full support and 6 otherwise.
            get { return (byte)(ModelNumberLength + (IsUpdateMachineTypeSupported ? MachineTypeLength : 0)); }
        }

        public bool NeedUpdateSerialNumber
        {
            get { return _needUpdateSerialNumber; }
            set
            {
                if (value != _needUpdateSerialNumber)
                {
                    _needUpdateSerialNumber = value;
                    RaisePropertyChanged("NeedUpdateSerialNumber");
                    IsNextButtonEnabled = CheckIfCanGoNextStep();
                }
            }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                if (value != _serialNumber)
                {
                    _serialNumber = value;
                    RaisePropertyChanged("SerialNumber");
                    IsNextButtonEnabled = CheckIfCanGoNextStep();
                }
            }
        }

        public bool NeedUpdateMtm
        {
            get { return _needUpdateMtm; }
            set
            {
                if (value != _needUpdateMtm)
                {
                    _needUpdateMtm = value;
                    RaisePropertyChanged("NeedUpdateMtm");
                    IsNextButtonEnabled = CheckIfCanGoNextStep();
                }
            }
        }

        public string Mtm
        {
            get { return _mtm; }
            set
            {
                if (value != _mtm)
                {
                    _mtm = value;
                    RaisePropertyChanged("Mtm");
                    IsNextButtonEnabled = CheckIfCanGoNextStep();
                }
            }
        }

        public SerialNumberAndMtmPageViewModel(ApplicationViewModel app) : base("SerialNumberAndMtmPage", app)
        {
            var toolProfile = RT.ToolProfile;
            var mtmUpdateSpec = toolProfile.MtmUpdateSpec;

            IsUpdateSerialNumberSupported = toolProfile.IsUpdateSerialNumberSupported;
            // Full ability adds the machine type; any ability other than Unsupported allows the
            // model number.
            IsUpdateMachineTypeSupported = mtmUpdateSpec.Ability == BiosUpdateTool.MtmUpdateAbility.Full;
            IsUpdateModelNumberSupported = mtmUpdateSpec.Ability != BiosUpdateTool.MtmUpdateAbility.Unsupported;

            SerialNumberLength = toolProfile.SerialNumberLength;
            MachineTypeLength = mtmUpdateSpec.MachineTypeLength;
            ModelNumberLength = mtmUpdateSpec.ModelNumberLength;
        }

        public override void Initialize()
        {
            base.Initialize();

            var option = RT.UnityContainer.Resolve<BiosUpdateTool.Interfaces.IBiosUpdateOption>();

            // Backing fields are set directly, so no notifications or Next check run here, and a
            // serial number from an earlier visit is discarded.
            _needUpdateSerialNumber = false;
            _serialNumber = null;

            _needUpdateMtm = option.IsUpdateMtm;
            // The MTM starts from whatever the option already holds, so a preset MTM appears
            // pre-filled.
            _mtm = option.MtmToBeUpdated;
        }

        private bool CheckIfCanGoNextStep()
        {
            // An empty value counts as valid. With SerialNumberLength 10, a 7-character entry
            // disables Next and a 10-character entry enables it.
            bool serialNumberValid = !_needUpdateSerialNumber || String.IsNullOrEmpty(_serialNumber) || _serialNumber.Length == SerialNumberLength;
            bool mtmValid = !_needUpdateMtm || String.IsNullOrEmpty(_mtm) || _mtm.Length == MtmLength;

            return serialNumberValid && mtmValid;
        }
        
        protected override void OnNextButtonClick()
        {
            var option = RT.UnityContainer.Resolve<BiosUpdateTool.Interfaces.IBiosUpdateOption>();
            if (_needUpdateMtm)
            {
                // Updating is requested but no MTM was typed, so the option is told to reset to
                // the default.
                if (String.IsNullOrEmpty(_mtm))
                {
                    option.NeedUpdateMtmToDefault();
                }
                else
                {
                    option.NeedUpdateMtm(_mtm);
                }
            }
            else
            {
                // When unchecked, the option is told not to update the MTM, even if it held a
                // request from before this page.
                option.DisableUpdatingMtm();
            }
            App.UpdateBiosAsync();
        }
    }
}
