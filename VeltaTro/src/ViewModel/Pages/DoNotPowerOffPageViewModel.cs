/*
 * Power check before the update starts. On machines with a built-in battery, unless power checks
 * are skipped, it stops and hands off to the app's low-battery handling when on battery below the
 * tool's minimum charge, or when the power status can't be read. Otherwise it hides the title bar
 * and either opens the serial number and MTM page or starts the BIOS update directly.
 */
namespace VeltaTro.ViewModel.Pages
{
    internal sealed class DoNotPowerOffPageViewModel : PageViewModel
    {
        public DoNotPowerOffPageViewModel(ApplicationViewModel app) : base("DoNotPowerOffPage", app)
        {
        }

        protected override void OnNextButtonClick()
        {
            if (RT.BiosRuntimeInformation.HasBuiltInBattery && !App.IsSkipPowerCheck)
            {
                var needLowBatteryPopup = false;

                var systemPowerStatus = new WindowsHelper.SystemPowerStatus();
                var isPowerStatusRead = WindowsHelper.Windows.GetSystemPowerStatus(ref systemPowerStatus);
                if (isPowerStatusRead)
                {
                    if (systemPowerStatus.ACLineStatus == WindowsHelper.Enums.Power.ACLineStatus.Online)
                    {
                        needLowBatteryPopup = false;
                    }
                    else if (systemPowerStatus.BatteryLifePercent < BiosUpdateTool.Bios.MinimumBatteryLifePercent ||
                        systemPowerStatus.BatteryLifePercent > 100)
                    {
                        // Also reached for readings above 100, which aren't a real percentage
                        // (Win32 reports 255 for unknown), so an unknown charge blocks like a low
                        // one.
                        needLowBatteryPopup = true;
                    }
                    else
                    {
                        needLowBatteryPopup = false;
                    }
                }
                else
                {
                    // A failed read is treated as low battery, so the update never starts without
                    // a known power state.
                    needLowBatteryPopup = true;
                }

                if (needLowBatteryPopup)
                {
                    App.OnLowBatteryDetected();
                    return;
                }
            }

            App.ShowTitleBar = false;

            var toolProfile = RT.ToolProfile;
            // Single-capsule updates always skip the serial and MTM page; otherwise it is shown
            // when the profile allows editing either value.
            if (!App.IsSingleCapsuleUpdate &&
                (toolProfile.IsUpdateSerialNumberSupported || toolProfile.MtmUpdateSpec.Ability != BiosUpdateTool.MtmUpdateAbility.Unsupported))
            {
                App.SwitchIntoNewPage("SerialNumberAndMtmPage");
                return;
            }

            App.UpdateBiosAsync();
        }
    }
}
