/*
 * Runs the main window of a firmware update tool. It builds a fixed set of page view models keyed
 * by name and opens on either the firmware message page (when a single-capsule update is detected)
 * or the purpose page. It then starts the update through the IBios service resolved from the
 * container. While the update runs, the nested interaction class receives callbacks from that
 * service and posts them to the dispatcher captured at construction. There it maps each error,
 * alert, confirmation or progress value to a resource string id and an exit code, and sets
 * NeedExitApp or NeedReturnToFirstPage. UpdateMessageBox shows the resulting message and passes
 * the user's answer back to the service. When UpdateAsync finishes, UpdateBiosAsync reads those
 * flags to decide whether to close the window or go back to the first page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VeltaTro.Enums;
using VeltaTro.ViewModel.Pages;
using BiosUpdateTool;
using BiosUpdateTool.Enums;
using BiosUpdateTool.Interfaces;
using BiosUpdateTool.SingleCapsule;
using SwissArmyKnife.Log;
using Unity;
using Win32Native;
using WpfExtension;
using WpfExtension.Enums;

namespace VeltaTro.ViewModel
{
    /// <summary>
    /// Top-level view model of the shell. It owns the page view models, the current message box and
    /// the update-state flags that both the interaction callbacks and the message box write to.
    /// </summary>
    class ApplicationViewModel : ViewModelBase, IDisposable
    {
        private readonly ShellViewModel _shell;
        private readonly ILog _log;
        private readonly IBios _bios;
        private readonly BiosUpdateInteraction _biosUpdateInteraction;
        private readonly string _firstPageName;
        private readonly FirmwareUpdateMessagePageViewModel _firmwareUpdateMessagePage;
        private readonly UpdateProgressPageViewModel _updateProgressPage;
        private readonly SupervisorPasswordPageViewModel _supervisorPasswordPage;
        /// <summary>
        /// Keys are each page's Name, compared ordinally. SwitchIntoNewPage looks pages up here, so
        /// a name that is not registered in the constructor can never be selected.
        /// </summary>
        private readonly IDictionary<string, PageViewModel> _pages = new Dictionary<string, PageViewModel>(StringComparer.Ordinal);
        /// <summary>
        /// Set once in the constructor. Null means a normal update; non-null means a single-capsule
        /// update was found in the external firmware directory.
        /// </summary>
        private SingleCapsuleUpdateMessage _singleCapsuleUpdateMessage;
        private bool _isLowBattery;
        /// <summary>
        /// Guards UpdateBiosAsync against starting twice and makes OnCloseButtonClick ignore the
        /// close button while an update runs.
        /// </summary>
        private bool _isUpdatingBios;
        private bool _hasUpdateMessage;
        private UpdateMessageBox _updateMessageBox;
        private PageViewModel _selectedPage;

        public bool IsSingleCapsuleUpdate => _singleCapsuleUpdateMessage != null;
        public bool IsSkipPowerCheck { get; }
        public string CopyRight => RT.ToolProfile.CopyRight;
        /// <summary>
        /// Null when the profile's logo width or height is zero or negative; otherwise a png path
        /// under the CompanyLogos folder.
        /// </summary>
        public string CompanyLogoPath { get; }
        public double CompanyLogoWidth => RT.ToolProfile.CompanyLogoWidth;
        public double CompanyLogoHeight => RT.ToolProfile.CompanyLogoHeight;
        public PageTransitionType PageTransitionAnimation => RT.ToolProfile.PageTransitionAnimation;

        public PageViewModel SelectedPage
        {
            get => _selectedPage;
            // Selecting a different page calls its Initialize every time, including on return to a
            // page shown earlier. Assigning the page that is already selected does nothing, and
            // its Initialize is not called again.
            private set
            {
                if (value != _selectedPage)
                {
                    _selectedPage = value;
                    _selectedPage.Initialize();
                    RaisePropertyChanged(nameof(SelectedPage));
                }
            }
        }

        public UpdateMessageBox UpdateMessage
        {
            get => _updateMessageBox;
            // There is no equality check here: every ShowUpdateMessage replaces the box and raises
            // the change, even if the text is the same.
            private set
            {
                _updateMessageBox = value;
                RaisePropertyChanged(nameof(UpdateMessage));
            }
        }

        public bool IsLowBattery
        {
            get => _isLowBattery;
            set
            {
                if (value != _isLowBattery)
                {
                    _isLowBattery = value;
                    RaisePropertyChanged(nameof(IsLowBattery));
                }
            }
        }

        /// <summary>
        /// Stored on the shell, not here, so no change notification is raised by this view model.
        /// </summary>
        public bool ShowTitleBar
        {
            get => _shell.ShowTitleBar;
            set => _shell.ShowTitleBar = value;
        }

        /// <summary>
        /// Private because only this class starts and ends an update; the value is mirrored to the
        /// App so code at application level can read it as well.
        /// </summary>
        private bool IsUpdatingBios
        {
            get => _isUpdatingBios;
            set
            {
                _isUpdatingBios = value;
                // 这样写是兼容非App的独立调试；
                if (Application.Current is App app) app.IsUpdatingBios = value;
            }
        }

        public bool HasUpdateMessage
        {
            get => _hasUpdateMessage;
            // The notification fires only on a real change, but the value is always pushed to the
            // shell so the shell stays in step even when this view model already holds it.
            set
            {
                if (value != _hasUpdateMessage)
                {
                    _hasUpdateMessage = value;
                    RaisePropertyChanged(nameof(HasUpdateMessage));
                }
                _shell.HasUpdateMessage = value;
            }
        }
        
        /// <summary>
        /// Set by interaction callbacks and by a cancelled confirmation; read by UpdateBiosAsync
        /// after the update call returns. Nothing in this class clears it again.
        /// </summary>
        public bool NeedExitApp { get; set; }
        /// <summary>
        /// Consumed and reset by UpdateBiosAsync, so a later failed run only returns to the first
        /// page if a new callback sets it again.
        /// </summary>
        public bool NeedReturnToFirstPage { get; set; }

        public ICommand ConfirmLowBatteryMessageCommand { get; }

        /// <summary>
        /// Order matters here: the interaction object and the pages must exist before SelectedPage
        /// is assigned, because selecting a page calls its Initialize.
        /// </summary>
        public ApplicationViewModel(ShellViewModel shell)
        {
            _shell = shell ?? throw new ArgumentNullException(nameof(shell));

            var unity = RT.UnityContainer;

            _log = unity.Resolve<ILog>();
            _bios = unity.Resolve<IBios>();
            _biosUpdateInteraction = new BiosUpdateInteraction(this){ExternalFwDirectory = RT.ExternalFwDirectory};
            var biosUpdateOption = unity.Resolve<IBiosUpdateOption>();
            // Forces a reboot request on the shared option object resolved from the container,
            // whatever its prior value.
            biosUpdateOption.NeedReboot = true;
            IsSkipPowerCheck = biosUpdateOption.IsSkipPowerCheck;

            var profile = RT.ToolProfile;
            // Example: width 0 gives no logo; width 120 and height 40 with CompanyName "Foo" gives
            // RfsRootDirectory\CompanyLogos\Foo.png.
            if(profile.CompanyLogoWidth <=0 || profile.CompanyLogoHeight <= 0)
                CompanyLogoPath = null;
            else
                CompanyLogoPath = Path.Combine(RT.RfsRootDirectory, Path.Combine("CompanyLogos", profile.CompanyName + ".png"));

            var biosPurposePage = new BiosPurposePageViewModel(this);
            _firmwareUpdateMessagePage = new FirmwareUpdateMessagePageViewModel(this);
            _updateProgressPage = new UpdateProgressPageViewModel(this);
            _supervisorPasswordPage = new SupervisorPasswordPageViewModel(this);

            // Adds each page under its own Name; two pages reporting the same name would make
            // Dictionary.Add throw and stop construction.
            foreach (var newPage in new PageViewModel[]
            {
                biosPurposePage,
                _firmwareUpdateMessagePage,
                new EnsureFollowingPageViewModel(this),
                new DoNotPowerOffPageViewModel(this),
                new SerialNumberAndMtmPageViewModel(this),
                _supervisorPasswordPage,
                new SupervisorPasswordCriticalErrorPageViewModel(this),
                _updateProgressPage
            })
                _pages.Add(newPage.Name, newPage);

            // Always the purpose page, even in single-capsule mode; UpdateBiosAsync returns here
            // after a failure that asks to go back.
            _firstPageName = biosPurposePage.Name;
            PageViewModel firstPage = biosPurposePage;
            // The directory is scanned once here; the result decides the first page and the
            // IsSingleCapsuleUpdate property for the rest of the run.
            _singleCapsuleUpdateMessage = _bios.CheckIfSingleCapsuleUpdate(RT.ExternalFwDirectory);
            var isSingleCapsuleUpdate = _singleCapsuleUpdateMessage != null;
            if (isSingleCapsuleUpdate)
            {
                firstPage = _firmwareUpdateMessagePage;
                _firmwareUpdateMessagePage.SingleCapsuleUpdateMessage = _singleCapsuleUpdateMessage;
            }
            SelectedPage = firstPage;

            var fileVersion = FileVersionInfo.GetVersionInfo(GetType().Assembly.Location);
            var toolVersion = fileVersion.FileMajorPart + "." + fileVersion.FileMinorPart + "." + fileVersion.FileBuildPart;
            _log.N("ThinkPad System Firmware update tool version: " + toolVersion);
            LogOSVersion();

            // The command takes the button's string; only "Continue" proceeds, and any other value
            // closes the main window. Proceeding hides the title bar. The serial number and MTM
            // page comes next only for a normal update whose profile supports a serial number or
            // MTM update; otherwise the update starts at once.
            ConfirmLowBatteryMessageCommand = new RelayCommand<string>(result =>
            {
                // Ignored unless a low-battery prompt is pending, so a repeated click cannot start
                // a second action.
                if (!_isLowBattery) return;

                IsLowBattery = false;
                if (result == "Continue")
                {
                    ShowTitleBar = false;
                    if (!isSingleCapsuleUpdate &&
                        (profile.IsUpdateSerialNumberSupported ||
                         profile.MtmUpdateSpec.Ability != MtmUpdateAbility.Unsupported))
                        SwitchIntoNewPage("SerialNumberAndMtmPage");
                    else
                        UpdateBiosAsync();
                }
                else
                    Application.Current.MainWindow.Close();
            });
        }

        /// <summary>
        /// Disposes every registered page. It does not stop a running update; it only logs a
        /// warning when one is still marked as active.
        /// </summary>
        public void Dispose()
        {
            if (_isUpdatingBios)
                _log.W("The application shouldn't be terminated during the bios update.");
            foreach (var page in _pages)
                page.Value.Dispose();
        }

        /// <summary>
        /// Maps the NT major and minor version to a name and logs it with the OS bitness. Examples:
        /// 6.1 gives "Windows 7"; 10.0 build 22631 gives "Windows 11"; 10.0 build 19045 gives
        /// "Windows 10". Any other version, or a non-NT platform, stays "Unknown". Exceptions are
        /// swallowed so that logging can never break construction.
        /// </summary>
        private void LogOSVersion()
        {
            try
            {
                var os = Environment.OSVersion;
                var vOs = "Unknown";
                if (os.Platform == PlatformID.Win32NT)
                {
                    switch (os.Version.Major)
                    {
                        case 5:
                            switch (os.Version.Minor)
                            {
                                case 0:
                                    vOs = "Windows 2000";
                                    break;
                                case 1:
                                case 2:
                                    vOs = "Windows XP";
                                    break;
                            }
                            break;
                        case 6:
                            switch (os.Version.Minor)
                            {
                                case 0:
                                    vOs = "Windows Vista";
                                    break;
                                case 1:
                                    vOs = "Windows 7";
                                    break;
                                case 2:
                                    vOs = "Windows 8";
                                    break;
                                case 3:
                                    vOs = "Windows 8.1";
                                    break;
                                case 4:
                                    vOs = "Windows 10";
                                    break;
                            }
                            break;
                        case 10:
                            if (os.Version.Build >= 22000)
                                vOs = "Windows 11";
                            else
                                vOs = "Windows 10";
                            break;
                    }
                }
                _log.I("OS = " + vOs + " " + (Environment.Is64BitOperatingSystem ? "64bit" : "32bit"));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// In silent mode no page waits for input. A single-capsule run that reports no update
        /// needed exits with code -9 without flashing; every other silent run starts the update
        /// immediately. Interactive runs only forward the load event in single-capsule mode;
        /// otherwise the user moves through the pages.
        /// </summary>
        public void OnLoaded()
        {
            if (RT.IsSilent)
            {
                if (IsSingleCapsuleUpdate && !_singleCapsuleUpdateMessage.NeedUpdate)
                {
                    Environment.ExitCode = -9;
                    Application.Current.MainWindow.Close();
                }
                else
                    UpdateBiosAsync();
            }
            else if (IsSingleCapsuleUpdate)  // 这时SelectedPage应该是FirmwareUpdateMessagePage
                _firmwareUpdateMessagePage.OnLoaded();
        }

        /// <summary>
        /// Closing is allowed only while the title bar is visible and no update is running; at
        /// other times the click is ignored.
        /// </summary>
        public void OnCloseButtonClick()
        {
            if (ShowTitleBar && !IsUpdatingBios)
                Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Only raises the prompt; ConfirmLowBatteryMessageCommand clears the flag and decides what
        /// happens next.
        /// </summary>
        public void OnLowBatteryDetected()
        {
            IsLowBattery = true;
        }

        /// <summary>
        /// Returns true without re-initializing when the page is already shown. It returns false
        /// and keeps the current page for a name that is not registered. The calls inside this
        /// class ignore the result.
        /// </summary>
        public bool SwitchIntoNewPage(string newPageName)
        {
            if (newPageName == _selectedPage.Name) return true;
            if (!_pages.ContainsKey(newPageName)) return false;
            SelectedPage = _pages[newPageName];
            return true;
        }

        /// <summary>
        /// Starts one update and reacts to its result on the calling context. Re-entry returns at
        /// once, the progress page is shown, and the system is kept awake while the service runs.
        /// Success marks the App for reboot and closes the window. On failure, single-capsule mode
        /// always exits. An interactive run with NeedReturnToFirstPage set goes back to the purpose
        /// page with the title bar restored. Silent runs always close.
        /// </summary>
        public async void UpdateBiosAsync()
        {
            if (IsUpdatingBios) return;
            IsUpdatingBios = true;
            SelectedPage = _updateProgressPage;
            // ES_CONTINUOUS with ES_SYSTEM_REQUIRED keeps the system from sleeping for as long as
            // this state stays set; the call after the await clears it.
            Win32.SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS | EXECUTION_STATE.ES_SYSTEM_REQUIRED);
            var result = await _bios.UpdateAsync(_biosUpdateInteraction, out _);
            // ES_CONTINUOUS alone removes the system-required request set before the await.
            Win32.SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS);
            var needReboot = false;
            if (result)
            {
                if (Application.Current is App app) app.NeedReboot = true;
                needReboot = true;
            }
            else
            {
                // A failed single-capsule run never returns to a page; it always ends the
                // application.
                if (IsSingleCapsuleUpdate) NeedExitApp = true;
                // Example: an interactive run whose service reported NeedConnectPower has
                // NeedReturnToFirstPage set, so it lands back on the purpose page with the flag
                // cleared for the next attempt.
                if (!RT.IsSilent && !NeedExitApp && NeedReturnToFirstPage)
                {
                    NeedReturnToFirstPage = false;
                    ShowTitleBar = true;
                    SelectedPage = _pages[_firstPageName];
                }
            }

            // Cleared before Close so the close is not treated as happening during an update.
            IsUpdatingBios = false;
            if (RT.IsSilent || needReboot || NeedExitApp)
                Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Replaces any message still shown; the box is assigned before HasUpdateMessage turns
        /// true, so bindings see its content when the message area appears.
        /// </summary>
        public void ShowUpdateMessage(UpdateMessageType type, string caption, string message, BehaviorAfterNoOrCancelClicked behaviorAfterNoOrCancelClicked = BehaviorAfterNoOrCancelClicked.None)
        {
            UpdateMessage = new UpdateMessageBox(this, type, caption, message, behaviorAfterNoOrCancelClicked);
            HasUpdateMessage = true;
        }

        /// <summary>
        /// Acknowledgement for info and error boxes, which carry no yes or no answer.
        /// </summary>
        public void OnUpdateMessageConfirmed()
        {
            _bios.NotifyOnConfirmation();
        }

        /// <summary>
        /// Answer for confirmation boxes; UpdateMessageBox sends Yes from NextCommand and No from
        /// CancelCommand.
        /// </summary>
        public void OnUpdateMessageConfirmed(BiosUpdateConfirmationResult result)
        {
            _bios.NotifyOnConfirmation(result);
        }

        public void EnterSupervisorPassword(string supervisorPassword)
        {
            _bios.EnterSupervisorPassword(supervisorPassword);
        }

        /// <summary>
        /// Callback sink handed to the update service. Each callback is posted to the stored
        /// dispatcher with BeginInvoke, so the caller does not wait for the UI. The page and flag
        /// changes run on the dispatcher's thread.
        /// </summary>
        private sealed class BiosUpdateInteraction : IBiosUpdateInteraction
        {
            /// <summary>
            /// Taken from the thread that runs the ApplicationViewModel constructor.
            /// </summary>
            private readonly Dispatcher _dispatcher;
            private readonly ApplicationViewModel _app;
            /// <summary>
            /// These values are read by the update service; this class only supplies them and never
            /// changes NeedConfirmBeforeUpdating or RetryOnSvpIncorrect.
            /// </summary>
            public bool NeedCheckChargedBattery { get; set; } = true;
            public bool NeedConfirmBeforeUpdating => false;
            public bool RetryOnSvpIncorrect => true;
            public string ExternalFwDirectory { get; set; }

            public BiosUpdateInteraction(ApplicationViewModel app)
            {
                _dispatcher = Dispatcher.CurrentDispatcher;
                _app = app;
            }

            /// <summary>
            /// Only the "same firmware" case shows a message: it sets exit code -9 and ends the
            /// application. Any other value returns after the exit code has already been set to -1,
            /// and shows nothing.
            /// </summary>
            public void MessageInformation(BiosUpdateInformation information, params object[] args)
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    Environment.ExitCode = -1;
                    string id;
                    switch (information)
                    {
                        case BiosUpdateInformation.FirmwareInSystemUnderFlashingIsSameAsBiosInRomImage:
                            Environment.ExitCode = -9;
                            id = "STR_FW_IMAGE_SAME_AS_ROM";
                            _app.NeedExitApp = true;
                            break;
                        default:
                            return;
                    }
                    var application = Application.Current;
                    _app.ShowUpdateMessage(UpdateMessageType.Info, application.FindResource(id + "_TITLE").ToString(), application.FindResource(id).ToString());
                }));
            }

            /// <summary>
            /// Each case picks a resource id and either NeedExitApp or NeedReturnToFirstPage. Some
            /// cases override the -1 exit code with -2, -8 or -10. The shared tail then formats and
            /// shows the error. SupervisorPasswordCheckFailure and FlashError leave the switch with
            /// return, so they skip that tail. Values not listed return with the exit code at -1
            /// and no message.
            /// </summary>
            public void MessageError(BiosUpdateError error, params object[] args)
            {
                // 有些需要在UI线程执行的操作（例如调用Uri.ToString()），必须要在UI线程上下文环境中执行，所以将要执行的逻辑做成委托，运行到UI线程上下文中执行；
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    // 初始化退出码；
                    Environment.ExitCode = -1;
                    string id;
                    // Resource lookups go through the current Application, so they run inside the
                    // posted delegate.
                    var application = Application.Current;

                    switch (error)
                    {
                        case BiosUpdateError.FlashModuleNotFound:
                            id = "STR_FLASH_MODULE_NOT_FOUND";
                            _app.NeedExitApp = true;
                            break;
                        case BiosUpdateError.SmmProtectionUnableInstall:
                            id = "STR_FLASH_MODULE_UNABLE_INSTALL";
                            _app.NeedExitApp = true;
                            break;
                        case BiosUpdateError.SmiInterfaceAccessDeniedBySoftwareLimitation:
                            Environment.ExitCode = -2;
                            id = "STR_SMI_IF_DEV_ACCESS_DENIED";
                            _app.NeedExitApp = true;
                            break;
                        case BiosUpdateError.BiosInformationReadFailure:
                            id = "STR_BIOS_INFORMATION_READ_FAILURE";
                            _app.NeedExitApp = true;
                            break;
                        case BiosUpdateError.UnableFixBiosConfig:
                            id = "STR_UNABLE_FIX_BIOS_CONFIG";
                            _app.NeedExitApp = true;
                            break;
                        case BiosUpdateError.MachineTypeReadFailure:
                            id = "STR_MACHINE_TYPE_READ_FAILURE";
                            _app.NeedExitApp = true;
                            break;
                        case BiosUpdateError.MachineHasNoMachineTypeAndModelNumberInfo:
                            id = "STR_SYSTEM_MACHINE_TYPE_INVALID";
                            _app.NeedExitApp = true;
                            break;
                        case BiosUpdateError.InvalidMachineType:
                            id = "STR_INVALID_MACHINE_TYPE";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        case BiosUpdateError.ModelNumberMismatch:
                            id = "STR_INVALID_MODEL_NUMBER";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        case BiosUpdateError.NotFoundApplicableFirmwareInSpecifiedDirectory:
                            id = "STR_BIOS_DIR_NOT_FOUND";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        case BiosUpdateError.StartupImageApplyFailure:
                            Environment.ExitCode = -8;
                            id = "STR_STARTUP_IMAGE_APPLY_FAILURE";
                            _app.NeedExitApp = true;
                            break;
                        case BiosUpdateError.StartupImageNotFound:
                            Environment.ExitCode = -8;
                            id = "STR_STARTUP_IMAGE_NOT_FOUND";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        case BiosUpdateError.StartupImageTooLarge:
                            Environment.ExitCode = -8;
                            id = "STR_STARTUP_IMAGE_TOO_LARGE";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        case BiosUpdateError.StartupImageFormatNotSupported:
                            Environment.ExitCode = -8;
                            id = "STR_STARTUP_IMAGE_FORMAT_NOT_SUPPORTED";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        case BiosUpdateError.StartupImageFormatNotSupportedForThisSystem:
                            Environment.ExitCode = -8;
                            id = "STR_STARTUP_IMAGE_FORMAT_NOT_SUPPORTED_FOR_THIS_SYSTEM";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        case BiosUpdateError.CmosReadFailure:
                            id = "STR_CMOS_READ_FAILURE";
                            _app.NeedExitApp = true;
                            break;
                        case BiosUpdateError.SupervisorPasswordCheckFailure:
                            // Shows the critical error page instead of a message box, and still
                            // ends the application once the update call returns.
                            _app.SwitchIntoNewPage("SupervisorPasswordCriticalErrorPage");
                            _app.NeedExitApp = true;
                            return;
                        case BiosUpdateError.UnexpectedErrorWhenCheckingSvp:
                            id = "STR_UNEXPECTED_ERROR_OCCURRED_WHILE_CHECK_SVP";
                            _app.NeedExitApp = true;
                            break;
                        case BiosUpdateError.UnableReadSystemPowerStatus:
                            id = "STR_UNABLE_READ_POWER_STATUS";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        case BiosUpdateError.FlashError:
                            _app.NeedReturnToFirstPage = true;
                            // The message id is built from the first argument: for example,
                            // args[0] of 3 looks up "STR_FLASH_ERROR_3" under the shared
                            // "STR_FLASH_ERROR" title.
                            _app.ShowUpdateMessage(UpdateMessageType.Error, application.FindResource("STR_FLASH_ERROR").ToString(), application.FindResource("STR_FLASH_ERROR_" + args[0]).ToString());
                            return;
                        case BiosUpdateError.NeedConnectPower:
                            id = "STR_POWER_OFFLINE";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        case BiosUpdateError.NeedSystemBattery:
                            Environment.ExitCode = -10;
                            id = "STR_NO_SYSTEM_BATTERY";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        case BiosUpdateError.NeedFullyChargedSystemBattery:
                            Environment.ExitCode = -10;
                            id = "STR_SYSTEM_BATTERY_LOW";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        default:
                            return;
                    }

                    // Arguments from the service fill the resource's format placeholders, e.g.
                    // "{0}" with args ["A"] gives "A"; with no arguments the text is used as is.
                    var str = application.FindResource(id).ToString();
                    if (args.Length > 0)
                        str = string.Format(str, args);

                    // Titles follow the convention id + "_TITLE", e.g.
                    // STR_CMOS_READ_FAILURE_TITLE.
                    _app.ShowUpdateMessage(UpdateMessageType.Error, application.FindResource(id + "_TITLE").ToString(), str);
                }));
            }

            /// <summary>
            /// Same pattern as MessageError with codes -3, -4 and -5. NeedMemoryTraining shows its
            /// message but sets neither flag. StartupImageInfoInBiosRomIsConfused switches to the
            /// critical error page without a message and without setting NeedExitApp.
            /// </summary>
            public void Alert(BiosUpdateAlert alert, params object[] args)
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    Environment.ExitCode = -1;
                    string id;
                    switch (alert)
                    {
                        case BiosUpdateAlert.NotAdminAccount:
                            Environment.ExitCode = -4;
                            id = "STR_NON_ADMIN_ACCOUNT";
                            _app.NeedExitApp = true;
                            break;
                        case BiosUpdateAlert.MachineNotSupported:
                            Environment.ExitCode = -3;
                            id = "STR_MACHINE_NOT_SUPPORTED";
                            _app.NeedExitApp = true;
                            break;
                        case BiosUpdateAlert.BiosImgNotMatchSystemMachine:
                            Environment.ExitCode = -5;
                            id = "STR_BIOS_IMG_NOT_MATCH_SYSTEM";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        case BiosUpdateAlert.BiosImageNotSupported:
                            Environment.ExitCode = -5;
                            id = "STR_BIOS_IMG_CAN_NOT_UPDATE_SYSTEM";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        case BiosUpdateAlert.EcImageNotSupported:
                            id = "STR_EC_IMG_NOT_MATCH_SYSTEM";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        case BiosUpdateAlert.BiosImgAndEcImgNotFound:
                            id = "STR_BIOS_AND_EC_IMG_NOT_FOUND";
                            _app.NeedReturnToFirstPage = true;
                            break;
                        case BiosUpdateAlert.BiosUpdateNotAllowed:
                            id = "STR_NOT_ALLOW_BIOS_UPDATED";
                            _app.NeedExitApp = true;
                            break;
                        case BiosUpdateAlert.NeedMemoryTraining:
                            id = "STR_NEED_MEMORY_TRAINING";
                            break;
                        case BiosUpdateAlert.BiosRomAndFirmwareImagesAreSame:
                            id = "STR_NO_ACTION_TO_UPDATE";
                            _app.NeedExitApp = true;
                            break;
                        case BiosUpdateAlert.StartupImageInfoInBiosRomIsConfused:
                            _app.SwitchIntoNewPage("SupervisorPasswordCriticalErrorPage");
                            return;
                        default:
                            return;
                    }
                    var application = Application.Current;
                    _app.ShowUpdateMessage(UpdateMessageType.Error, application.FindResource(id + "_TITLE").ToString(), application.FindResource(id).ToString());
                }));
            }

            /// <summary>
            /// Does not touch the exit code. By default, answering No leaves both flags alone, and
            /// in silent mode it hides the window again. The image-version and battery
            /// confirmations instead send the user back to the first page on No.
            /// </summary>
            public void Confirm(BiosUpdateConfirmation confirmation, params object[] args)
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    string id;
                    var behaviorAfterNoOrCancelClicked = BehaviorAfterNoOrCancelClicked.NeedReturnToProgressPage;
                    switch (confirmation)
                    {
                        case BiosUpdateConfirmation.BiosRomIsSameAsFirmwareImageUnderFlashing:
                            id = "STR_FW_IMAGE_OLDER_OR_SAME_AS_BIOS_ROM";
                            behaviorAfterNoOrCancelClicked = BehaviorAfterNoOrCancelClicked.NeedReturnToFirstPage;
                            break;
                        case BiosUpdateConfirmation.BiosRomIsNewerThanFirmwareImageUnderFlashing:
                            id = "STR_FW_IMAGE_OLDER_THAN_BIOS_ROM";
                            behaviorAfterNoOrCancelClicked = BehaviorAfterNoOrCancelClicked.NeedReturnToFirstPage;
                            break;
                        case BiosUpdateConfirmation.CustomStartupImageFound:
                            id = "STR_CUSTOM_STARTUP_IMAGE_FOUND";
                            break;
                        case BiosUpdateConfirmation.CustomStartupImageApplied:
                            id = "STR_CUSTOM_STARTUP_IMAGE_APPLIED";
                            break;
                        case BiosUpdateConfirmation.AcPowerAttachedAndSystemBatteryIsNotChargedEnough:
                            behaviorAfterNoOrCancelClicked = BehaviorAfterNoOrCancelClicked.NeedReturnToFirstPage;
                            id = "STR_AC_ATTACHED_AND_NO_SYSTEM_BATTERY_OR_LOW_BATTERY";
                            break;
                        case BiosUpdateConfirmation.CheckingBeforeUpdatingBackup:  // 目前还不支持给用户发Backup的提示；
                        case BiosUpdateConfirmation.CheckingBeforeUpdatingMain:
                        case BiosUpdateConfirmation.StartupNoneOptionShouldBeConfigured:  // 不支持发起这个Confirmation的协议；
                        default:
                            return;
                    }
                    var application = Application.Current;
                    _app.ShowUpdateMessage(UpdateMessageType.Confirmation,
                        application.FindResource(id + "_TITLE").ToString(),
                        application.FindResource(id).ToString(), behaviorAfterNoOrCancelClicked);
                }));
            }

            /// <summary>
            /// IsRetry is set before the switch so the page can read it. On a retry while the
            /// password page is already selected, SwitchIntoNewPage returns early and Initialize is
            /// not called again.
            /// </summary>
            public void NeedSupervisorPassword(bool isRetry)
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    _app._supervisorPasswordPage.IsRetry = isRetry;
                    _app.SwitchIntoNewPage("SupervisorPasswordPage");
                }));
            }

            /// <summary>
            /// Turns each progress stage into a localized line on the progress page. Completed also
            /// calls Complete on the page before setting the text. The two pre-update checking
            /// stages and unknown values leave the current text unchanged.
            /// </summary>
            public void ReportProgress(BiosUpdateProgress progress)
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    string id;
                    switch (progress)
                    {
                        case BiosUpdateProgress.Init:
                            id = "STR_READY_UPDATE_BIOS";
                            break;
                        case BiosUpdateProgress.RuntimeEnvChecking:
                            id = "STR_RUNTIME_ENV_CHECKING";
                            break;
                        case BiosUpdateProgress.ReadingBiosInformation:
                            id = "STR_READ_BIOS_INFORMATION";
                            break;
                        case BiosUpdateProgress.CheckingMachineSupport:
                            id = "STR_CHECK_IF_MACHINE_SUPPORTED";
                            break;
                        case BiosUpdateProgress.FixingBiosConfig:
                            id = "STR_FIX_BIOS_CONFIG";
                            break;
                        case BiosUpdateProgress.CheckingFirmwareImage:
                            id = "STR_FW_IMG_CHECKING";
                            break;
                        case BiosUpdateProgress.WaitingSvp:
                            id = "STR_WAIT_FOR_USER_ENTER_SVP";
                            break;
                        case BiosUpdateProgress.SupervisorPasswordAuthentication:
                            id = "STR_CHECK_SVP";
                            break;
                        case BiosUpdateProgress.PowerStatusChecking:
                            id = "STR_POWER_STATUS_CHECKING";
                            break;
                        case BiosUpdateProgress.BiosPartFlashing:
                            id = "STR_BIOS_FLASHING";
                            break;
                        case BiosUpdateProgress.EcFlashing:
                            id = "STR_EC_FLASHING";
                            break;
                        case BiosUpdateProgress.MtmFlashing:
                            id = "STR_MTM_UPDATING";
                            break;
                        case BiosUpdateProgress.SingleCapsuleFlashing:
                            id = "STR_SINGLE_CAPSULE_FLASHING";
                            break;
                        case BiosUpdateProgress.Completed:
                            id = "STR_UPDATE_COMPLETED";
                            _app._updateProgressPage.Complete();
                            break;
                        case BiosUpdateProgress.CheckingBeforeUpdatingBackup:
                        case BiosUpdateProgress.CheckingBeforeUpdatingMain:
                        default:
                            return;
                    }
                    _app._updateProgressPage.Progress = Application.Current.FindResource(id).ToString();
                }));
            }

            /// <summary>
            /// Update limit changes are accepted and ignored.
            /// </summary>
            public void OnBiosUpdateLimitChanged(BiosUpdateLimit updateLimit)
            {
            }
        }

        /// <summary>
        /// One message shown to the user. It can be answered only once; after that both commands do
        /// nothing and HasUpdateMessage is cleared.
        /// </summary>
        internal sealed class UpdateMessageBox
        {
            private readonly ApplicationViewModel _app;
            private bool _isClosed;

            public UpdateMessageType Type { get; }
            public string Caption { get; }
            public string Message { get; }
            public BehaviorAfterNoOrCancelClicked BehaviorAfterNoOrCancelClicked { get; }

            /// <summary>
            /// Setting true also clears HasUpdateMessage on the owner, which pushes the change on
            /// to the shell.
            /// </summary>
            private bool IsClosed
            {
                get => _isClosed;
                set
                {
                    _isClosed = value;
                    if(_isClosed)
                        _app.HasUpdateMessage = false;
                }
            }

            public ICommand NextCommand { get; }
            public ICommand CancelCommand { get; }

            public UpdateMessageBox(ApplicationViewModel app, UpdateMessageType type, string caption, string message, BehaviorAfterNoOrCancelClicked behaviorAfterNoOrCancelClicked)
            {
                _app = app;
                Type = type;
                Caption = caption;
                Message = message;
                BehaviorAfterNoOrCancelClicked = behaviorAfterNoOrCancelClicked;

                // The CancelCommand default branch reverses this by hiding the window again.
                if (RT.IsSilent)
                {
                    // 静默情况下，如果需要提示或确认，那么取消静默；
                    var window = Application.Current.MainWindow;
                    window.WindowState = WindowState.Normal;
                    window.Opacity = 1;
                }

                // Accepts every message type: confirmations answer Yes, and info and error boxes
                // send a plain acknowledgement.
                NextCommand = new RelayCommand(() =>
                {
                    // A second click after the box is closed is ignored, so the service gets only
                    // one answer.
                    if(IsClosed) return;
                    IsClosed = true;
                    if(Type == UpdateMessageType.Confirmation)
                        _app.OnUpdateMessageConfirmed(BiosUpdateConfirmationResult.Yes);
                    else
                        _app.OnUpdateMessageConfirmed();
                });

                // Only confirmations can be cancelled; on info and error boxes this command does
                // nothing. The No answer is sent first, then the flag for the chosen behavior is
                // set.
                CancelCommand = new RelayCommand(() =>
                {
                    if (IsClosed || Type != UpdateMessageType.Confirmation) return;

                    IsClosed = true;
                    _app.OnUpdateMessageConfirmed(BiosUpdateConfirmationResult.No);
                    switch (BehaviorAfterNoOrCancelClicked)
                    {
                        case BehaviorAfterNoOrCancelClicked.NeedExitApp:
                            _app.NeedExitApp = true;
                            break;
                        case BehaviorAfterNoOrCancelClicked.NeedReturnToFirstPage:
                            _app.NeedReturnToFirstPage = true;
                            break;
                        default:
                            // The NeedReturnToProgressPage behavior and any other value fall here;
                            // in silent mode the window is made invisible and minimized again so
                            // the run continues unattended.
                            if (RT.IsSilent)
                            {
                                var window = Application.Current.MainWindow;
                                window.Opacity = 0;
                                window.WindowState = WindowState.Minimized;
                            }
                            break;
                    }
                });
            }
        }
    }
}
