/*
 * Drives a firmware update for one machine: it checks rights, opens the SMI device, identifies the
 * model from SMBIOS and a profile mapping, picks which of a single capsule, the BIOS, the EC and
 * the machine type and model number to flash, checks the startup image, supervisor password and
 * power, then runs the flash tool for each chosen part in turn. CheckIfSingleCapsuleUpdate, when
 * called first and a capsule is found, leaves its path and message in fields that UpdateAsync uses
 * to take the single-capsule path. Questions and stops go through the base class's blocking
 * helpers, so the work runs on a pool thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using Bios;
using Bios.Smbios;
using BiosUpdateTool.BiosImpl.Japan.Enums;
using BiosUpdateTool.BiosImpl.Japan.IO;
using BiosUpdateTool.BiosImpl.Japan.SingleCapsule;
using BiosUpdateTool.BiosImpl.Japan.Smbios;
using BiosUpdateTool.Enums;
using BiosUpdateTool.Interfaces;
using BiosUpdateTool.SingleCapsule;
using ManufacturerWMI.Evritra;
using SwissArmyKnife.Log;
using SwissArmyKnife.Xml;
using Unity;
using WindowsHelper;
using WindowsHelper.Enums.Power;

namespace BiosUpdateTool.BiosImpl.Japan
{
    /// <summary>
    /// The update engine of the models developed in Japan: it reads the model's profiles, runs the
    /// vendor tools and talks to the SMI driver.
    /// </summary>
    public sealed class JapanBios : Bios
    {
        private const string SmiDeviceName = @"\\.\SMIIF";
        private const int ERROR_ACCESS_DENIED = 5;
        private const string SingleCapsuleImageName = "SingleCapsule.bin";
        private const string StartupImageSearchPattern = "LOGO.*";
        /// <summary>
        /// The installed BIOS and EC versions are formatted to fit these patterns; for example EC
        /// release 2.3 becomes "EC_V2.03".
        /// </summary>
        private const string BiosVersionPattern = @"^\d{2} \d+\.\d{2}$";
        private const string EcVersionPattern = @"^EC_V\d+\.\d{2}$";

        /// <summary>
        /// Bit 0 of this CMOS byte tells the BIOS to show the custom startup image.
        /// </summary>
        private const byte CmosStartupImageAddress = 0x4E;

        /// <summary>
        /// Bit 0 of the compatibility flags forbids updating.
        /// </summary>
        private const uint CompatibilityFlagUpdateNotAllowed = 0x01;

        private const int SupervisorPasswordTries = 3;

        /// <summary>
        /// The startup image formats in the order of <see cref="BiosInformation.StartupImageFormats"/>.
        /// </summary>
        private static readonly string[] s_startupImageExtensions = { ".BMP", ".GIF", ".JPG" };

        private readonly ILog _log;
        private readonly IBiosUpdateOption _option;
        private readonly string _programDirectory;
        private readonly string _profileDirectory;
        private readonly ExternalTool _shell;
        private readonly IIO _io = new WindowsIO();
        /// <summary>
        /// Set only by CheckIfSingleCapsuleUpdate when it finds a capsule; a non-null message makes
        /// UpdateAsync flash the capsule in place of separate BIOS and EC images.
        /// </summary>
        private SingleCapsuleUpdateMessage _singleCapsuleUpdateMessage;
        private string _singleCapsulePath;

        public JapanBios(IUnityContainer container)
        {
            _log = container.Resolve<ILog>();
            _option = container.Resolve<IBiosUpdateOption>();
            var runtimeInformation = container.Resolve<BiosRuntimeInformation>();
            _programDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Profiles are read from Rfs\Profiles\<DeveloperNation>\<BrandName> under the program
            // directory.
            _profileDirectory = Path.Combine(_programDirectory, "Rfs", "Profiles", runtimeInformation.DeveloperNation, runtimeInformation.BrandName);
            _shell = new ExternalTool(_programDirectory, _log);
        }

        /// <summary>
        /// The value of one version character: 0 to 9 for digits, 10 to 35 for letters.
        /// </summary>
        public static int Decode(byte c)
        {
            // Digits map to their value and letters to 10 upward in either case, so '7' gives 7,
            // 'b' gives 11 and 'Z' gives 35; any other byte gives 0.
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }

            c = (byte)char.ToUpperInvariant((char)c);
            if (c >= 'A' && c <= 'Z')
            {
                return c - 'A' + 10;
            }

            return 0;
        }

        public override SingleCapsuleUpdateMessage CheckIfSingleCapsuleUpdate(string externalFwDirectory)
        {
            var parser = new SmbiosParser();
            // Asks for SMBIOS types 0 and 140, with a factory that builds type 140 entries as
            // SmbiosStructureType140; the first one that is the BIOS resiliency subtype and
            // reports single capsule support is kept.
            parser.Parse(new byte[] { 0, 140 }, type => type == 140 ? new SmbiosStructureType140() : null);
            SmbiosStructureType140 resiliencyInfo = null;
            if (parser.TryGetStructures(140, out var structures))
            {
                resiliencyInfo = structures.OfType<SmbiosStructureType140>().FirstOrDefault(s => s.IsBiosResiliencyInfoSubType && s.IsSingleCapsuleUpdateSupported != 0);
            }

            string capsulePath = Path.Combine(GetFirmwareDirectory(externalFwDirectory), SingleCapsuleImageName);
            // Both the firmware support and a SingleCapsule.bin in the firmware directory are
            // needed; without either, null is returned and the fields stay as they were.
            if (resiliencyInfo == null || !File.Exists(capsulePath))
            {
                _log.I("No single capsule update.");
                return null;
            }

            SingleCapsuleInformation capsuleInformation = ReadSingleCapsuleInformation(capsulePath);
            // The capsule is checked against the resiliency structure's version tag, with trailing
            // NUL bytes stripped, and against the two version patterns.
            capsuleInformation.Check(Encoding.ASCII.GetString(resiliencyInfo.VersionTag).TrimEnd('\0'), BiosVersionPattern, EcVersionPattern);

            var biosInformation = (SmbiosStructureType0)parser.GetStructures(0).First();
            // Both strings are built in the shapes that BiosVersionPattern and EcVersionPattern
            // describe.
            var installedFirmware = new[]
            {
                new FirmwareVersionTag("BIOS", $"{biosInformation.SystemBIOSMajorRelease:D2} {biosInformation.SystemBIOSMajorRelease}.{biosInformation.SystemBIOSMinorRelease:D2}"),
                new FirmwareVersionTag("EC", $"EC_V{biosInformation.ECFirmwareMajorRelease}.{biosInformation.ECFirmwareMinorRelease:D2}"),
            };
            var message = new SingleCapsuleUpdateMessage(capsuleInformation, installedFirmware);
            // The message's NeedUpdate later decides whether UpdateAsync stops early on the
            // single-capsule path.
            message.CheckIfUpdateNeeded();
            _log.I(message.ToString());

            _singleCapsulePath = capsulePath;
            _singleCapsuleUpdateMessage = message;
            return message;
        }

        public override Task<bool> UpdateAsync(IBiosUpdateInteraction interaction, out BiosUpdateResult result)
        {
            var updateResult = new BiosUpdateResult();
            result = updateResult;
            // An out parameter cannot be used in an async method, so the result object is created
            // here and filled by the task; Task.Run also keeps the blocking waits for UI answers
            // off the caller's thread, which would otherwise have to answer while blocked.
            return Task.Run(() => UpdateAsync(interaction, updateResult));
        }

        private async Task<bool> UpdateAsync(IBiosUpdateInteraction interaction, BiosUpdateResult result)
        {
            interaction.ReportProgress(BiosUpdateProgress.Init);
            interaction.ReportProgress(BiosUpdateProgress.RuntimeEnvChecking);
            if (!Windows.IsInRole(WindowsBuiltInRole.Administrator))
            {
                Alert(interaction, BiosUpdateAlert.NotAdminAccount);
                return false;
            }

            interaction.ReportProgress(BiosUpdateProgress.ReadingBiosInformation);
            IntPtr device = _io.OpenDevice(SmiDeviceName);
            // Both a null handle and -1, the Win32 invalid handle value, count as failure.
            if (device == IntPtr.Zero || device == new IntPtr(-1))
            {
                int error = _io.GetLastError();
                _log.W("Unable to open the SMI device: " + _io.GetLastErrorMessage(error));
                // File not found maps to FlashModuleNotFound, error 5 to
                // SmiInterfaceAccessDeniedBySoftwareLimitation and any other code to
                // SmmProtectionUnableInstall.
                MessageError(interaction, _io.ERROR_FILE_NOT_FOUND(error) ? BiosUpdateError.FlashModuleNotFound :
                    error == ERROR_ACCESS_DENIED ? BiosUpdateError.SmiInterfaceAccessDeniedBySoftwareLimitation : BiosUpdateError.SmmProtectionUnableInstall);
                return false;
            }

            try
            {
                // The handle is closed whether the inner update returns or throws, and only after
                // its awaited work has finished.
                return await UpdateAsync(interaction, result, device).ConfigureAwait(false);
            }
            finally
            {
                _io.CloseHandle(device);
            }
        }

        private async Task<bool> UpdateAsync(IBiosUpdateInteraction interaction, BiosUpdateResult result, IntPtr device)
        {
            // The boot block version and startup image formats read here are used later, when the
            // BIOS image and the startup image are checked.
            if (!_io.ReadBiosInformation(device, out BiosInformation biosInformation))
            {
                _log.W("Unable to read the BIOS information: " + _io.GetLastErrorMessage());
                MessageError(interaction, BiosUpdateError.BiosInformationReadFailure);
                return false;
            }
            _log.I(biosInformation.ToString());

            var parser = new SmbiosParser();
            parser.Parse(new byte[] { 0, 1, 2 });
            foreach (var structure in parser)
            {
                _log.I(structure.ToString(parser.SmbiosMajorVersion, parser.SmbiosMinorVersion));
            }

            // Which model this is, and what it allows.
            interaction.ReportProgress(BiosUpdateProgress.CheckingMachineSupport);
            uint biosBuildId = await _shell.GetBiosBuildIdAsync().ConfigureAwait(false);
            var systemInformation = parser.TryGetStructures(1, out var structures) ? (SmbiosStructureType1)structures.First() : null;
            string model = systemInformation?.GetString(systemInformation.ProductName) ?? "";
            FwImageMapping mapping = null;
            foreach (var candidate in XmlUtils.DeserializeFromFile<FwImageMapping[]>(Path.Combine(_profileDirectory, "FwImageMapping.xml")))
            {
                candidate.CheckAfterDeserialization();
                // A mapping matches when its build ID equals the one read from the machine and the
                // product name starts with its ModelId, ignoring case; the first match in file
                // order wins, and an empty ModelId matches any name, including the empty one used
                // when no type 1 structure exists.
                if (candidate.BiosBuildId == biosBuildId && model.StartsWith(candidate.ModelId, StringComparison.OrdinalIgnoreCase))
                {
                    mapping = candidate;
                    break;
                }
            }
            if (mapping == null)
            {
                _log.W($"No image mapping for the model {model} with the BIOS build ID {biosBuildId}.");
                Alert(interaction, BiosUpdateAlert.MachineNotSupported);
                return false;
            }
            _log.I(mapping.ToString());

            // A model without an entry in BiosUpdateLimit.xml gets the default limit; the UI is
            // told of the limit before any later check uses it.
            BiosUpdateLimit limit = XmlUtils.DeserializeFromFile<BiosUpdateLimit[]>(Path.Combine(_profileDirectory, "BiosUpdateLimit.xml"))
                .FirstOrDefault(l => l.ModelName == mapping.ModelId) ?? BiosUpdateLimit.CreateDefault(mapping.ModelId);
            limit.CheckAfterDeserialization();
            _log.I(limit.ToString());
            interaction.OnBiosUpdateLimitChanged(limit);

            if ((await _shell.GetCompatibilityFlagsAsync().ConfigureAwait(false) & CompatibilityFlagUpdateNotAllowed) != 0)
            {
                Alert(interaction, BiosUpdateAlert.BiosUpdateNotAllowed);
                return false;
            }
            var wmi = new EvritraWMI(_log);
            // The AMT and Computrace readings are only logged and never stop the update.
            if (wmi.IsIntelvProPlatform(out bool isIntelvProPlatform) && isIntelvProPlatform)
            {
                _log.I("AMT configured: " + await _shell.CheckAMTConfigAsync().ConfigureAwait(false));
            }
            _log.I("Computrace setting: " + await _shell.GetComputraceSettingAsync().ConfigureAwait(false));

            interaction.ReportProgress(BiosUpdateProgress.FixingBiosConfig);
            // Any nonzero exit code from the config fix stops the update.
            if (await _shell.FixBiosConfigAsync(_option.IsSilent).ConfigureAwait(false) != 0)
            {
                MessageError(interaction, BiosUpdateError.UnableFixBiosConfig);
                return false;
            }

            // What is to be flashed.
            interaction.ReportProgress(BiosUpdateProgress.CheckingFirmwareImage);
            string firmwareDirectory = GetFirmwareDirectory(interaction.ExternalFwDirectory);
            string biosImagePath = Path.Combine(firmwareDirectory, mapping.BiosImageName);
            string ecImagePath = Path.Combine(firmwareDirectory, mapping.EcImageName);
            var actions = BiosUpdateActions.None;
            // With a single capsule found, the separate BIOS and EC images are not examined; the
            // update stops only when the capsule needs no update and no machine type and model
            // number update was asked for.
            if (_singleCapsuleUpdateMessage != null)
            {
                actions = BiosUpdateActions.SingleCapsule;
                if (!_singleCapsuleUpdateMessage.NeedUpdate && !_option.IsUpdateMtm)
                {
                    MessageInformation(interaction, BiosUpdateInformation.FirmwareInSystemUnderFlashingIsSameAsBiosInRomImage);
                    return false;
                }
            }
            else
            {
                bool hasBiosImage = File.Exists(biosImagePath);
                bool hasEcImage = File.Exists(ecImagePath);
                if (!hasBiosImage && !hasEcImage)
                {
                    // With no external directory the images were looked for in the program
                    // directory, which is reported as an alert; with one given, as an error about
                    // that directory.
                    if (string.IsNullOrEmpty(interaction.ExternalFwDirectory))
                        Alert(interaction, BiosUpdateAlert.BiosImgAndEcImgNotFound);
                    else
                        MessageError(interaction, BiosUpdateError.NotFoundApplicableFirmwareInSpecifiedDirectory);
                    return false;
                }

                if (hasBiosImage)
                {
                    // The header is read at the mapping's entry point; an unreadable header or a
                    // build ID other than the mapping's rejects the image.
                    var image = ReadImageHeader(biosImagePath, mapping.EntryPointOfBiosImage);
                    if (image == null || image.Value.BuildId != mapping.BiosBuildId)
                    {
                        Alert(interaction, BiosUpdateAlert.BiosImgNotMatchSystemMachine);
                        return false;
                    }
                    // Only for models whose mapping sets CheckBootBlockVersion: an image with a
                    // lower boot block version than the ROM's is refused.
                    if (mapping.CheckBootBlockVersion && image.Value.BootBlockVersion < biosInformation.BootBlockVersion)
                    {
                        Alert(interaction, BiosUpdateAlert.BiosImageNotSupported);
                        return false;
                    }
                    uint romVersion = await _shell.GetBiosVersionAsync().ConfigureAwait(false);
                    _log.I($"BIOS version: ROM {romVersion}, image {image.Value.Version}");
                    // An older or equal image needs the user's Yes, with the question worded by
                    // which case it is; a newer one goes ahead without asking. For example image
                    // 110 against ROM 110 asks the same-version question, and against ROM 112 the
                    // newer-ROM one.
                    if (image.Value.Version <= romVersion && !Confirm(interaction, image.Value.Version == romVersion ?
                        BiosUpdateConfirmation.BiosRomIsSameAsFirmwareImageUnderFlashing : BiosUpdateConfirmation.BiosRomIsNewerThanFirmwareImageUnderFlashing))
                    {
                        return false;
                    }
                    actions |= BiosUpdateActions.BIOS;
                    // A differing MRC version only raises an alert, which waits for
                    // acknowledgment; the BIOS update still goes on.
                    if (mapping.HasMrc && image.Value.MrcVersion != await _shell.GetMrcVersionAsync().ConfigureAwait(false))
                    {
                        Alert(interaction, BiosUpdateAlert.NeedMemoryTraining);
                    }
                }

                if (hasEcImage)
                {
                    var image = ReadImageHeader(ecImagePath, mapping.EntryPointOfEcImage);
                    // The EC image must carry the EC build ID read from the machine; unlike the
                    // BIOS, any version difference, older or newer, selects the EC without asking.
                    if (image == null || image.Value.BuildId != await _shell.GetEcBuildIdAsync().ConfigureAwait(false))
                    {
                        Alert(interaction, BiosUpdateAlert.EcImageNotSupported);
                        return false;
                    }
                    uint romVersion = await _shell.GetEcVersionAsync().ConfigureAwait(false);
                    _log.I($"EC version: ROM {romVersion}, image {image.Value.Version}");
                    if (image.Value.Version != romVersion)
                    {
                        actions |= BiosUpdateActions.EC;
                    }
                }

                // With neither BIOS nor EC selected, the update stops unless the machine type and
                // model number are to be written.
                if (!actions.NeedUpdateBiosOrEc() && !_option.IsUpdateMtm)
                {
                    Alert(interaction, BiosUpdateAlert.BiosRomAndFirmwareImagesAreSame);
                    return false;
                }
            }

            // The custom startup image goes with the BIOS.
            string startupImagePath = null;
            byte cmosStartupImage = 0;
            // Runs only when the BIOS is flashed, since the image is passed with the BIOS flash
            // and the CMOS byte is written after it.
            if (actions.NeedUpdateBios())
            {
                bool isCustomStartupImageApplied = await _shell.GetCustomizedlogoAsync().ConfigureAwait(false) != 0;
                if (!_io.ReadCmos(device, CmosStartupImageAddress, out cmosStartupImage))
                {
                    MessageError(interaction, BiosUpdateError.CmosReadFailure);
                    return false;
                }
                // The tool's report and CMOS bit 0 must agree, or the update stops before anything
                // is changed.
                if (isCustomStartupImageApplied != ((cmosStartupImage & 1) != 0))
                {
                    Alert(interaction, BiosUpdateAlert.StartupImageInfoInBiosRomIsConfused);
                    return false;
                }
                // The keep question is asked only when a custom image is already applied, because
                // && does not evaluate Confirm otherwise.
                bool keepsCustomStartupImage = isCustomStartupImageApplied && Confirm(interaction, BiosUpdateConfirmation.CustomStartupImageApplied);

                // Only the first LOGO.* file in the firmware directory is considered, and only if
                // the user accepts it.
                startupImagePath = Directory.GetFiles(firmwareDirectory, StartupImageSearchPattern).FirstOrDefault();
                if (startupImagePath != null && !Confirm(interaction, BiosUpdateConfirmation.CustomStartupImageFound))
                {
                    startupImagePath = null;
                }
                if (startupImagePath != null)
                {
                    BiosUpdateError? startupImageError = null;
                    // Exit code 0 passes the tool's check but the format must still be one the
                    // BIOS shows; 1, 2 and 3 map to specific errors and any other code to a
                    // general apply failure.
                    switch (await _shell.CheckStartupImageAsync(startupImagePath).ConfigureAwait(false))
                    {
                        case 0:
                            // The extension's index picks the bit in StartupImageFormats: LOGO.jpg
                            // becomes .JPG, index 2, so bit 2 (value 4) must be set; an extension
                            // not in the list gives -1 and is refused.
                            int format = Array.IndexOf(s_startupImageExtensions, Path.GetExtension(startupImagePath).ToUpperInvariant());
                            if (format < 0 || (biosInformation.StartupImageFormats & (1 << format)) == 0)
                                startupImageError = BiosUpdateError.StartupImageFormatNotSupportedForThisSystem;
                            break;
                        case 1: startupImageError = BiosUpdateError.StartupImageNotFound; break;
                        case 2: startupImageError = BiosUpdateError.StartupImageTooLarge; break;
                        case 3: startupImageError = BiosUpdateError.StartupImageFormatNotSupported; break;
                        default: startupImageError = BiosUpdateError.StartupImageApplyFailure; break;
                    }
                    if (startupImageError != null)
                    {
                        MessageError(interaction, startupImageError.Value);
                        return false;
                    }
                }
                // Bit 0 is set when a new image is flashed or the applied one is kept and cleared
                // otherwise, leaving the other bits as read; for example 0x03 with neither becomes
                // 0x02.
                cmosStartupImage = (byte)(startupImagePath != null || keepsCustomStartupImage ? cmosStartupImage | 1 : cmosStartupImage & ~1);
            }

            // The machine type and model number.
            MtmUpdateSpecification mtmUpdateSpec = _option.MtmUpdateSpec;
            // Runs only when the option asks for a machine type and model number update and the
            // specification does not mark it unsupported.
            if (_option.IsUpdateMtm && mtmUpdateSpec.Ability != MtmUpdateAbility.Unsupported)
            {
                uint machineType = await _shell.GetMachineTypeAsync().ConfigureAwait(false);
                // A machine type of 0 means the machine holds none, and a value above int.MaxValue
                // is taken as a read failure.
                if (machineType == 0)
                {
                    MessageError(interaction, BiosUpdateError.MachineHasNoMachineTypeAndModelNumberInfo);
                    return false;
                }
                if (machineType > int.MaxValue)
                {
                    MessageError(interaction, BiosUpdateError.MachineTypeReadFailure);
                    return false;
                }
                string mtm = _option.MtmToBeUpdated;
                if (mtm != null)
                {
                    // Only a Full ability includes the machine type in the given string. With
                    // MachineTypeLength 4 and ModelNumberLength 6, machine type 20 needs a
                    // 10-character string starting with "0020"; otherwise the string is the model
                    // number alone and the prefix check compares two empty strings.
                    int machineTypeLength = mtmUpdateSpec.Ability == MtmUpdateAbility.Full ? mtmUpdateSpec.MachineTypeLength : 0;
                    if (mtm.Length != machineTypeLength + mtmUpdateSpec.ModelNumberLength)
                    {
                        MessageError(interaction, BiosUpdateError.ModelNumberMismatch);
                        return false;
                    }
                    if (mtm.Substring(0, machineTypeLength) != (machineTypeLength == 0 ? "" : machineType.ToString().PadLeft(machineTypeLength, '0')))
                    {
                        MessageError(interaction, BiosUpdateError.InvalidMachineType);
                        return false;
                    }
                }
                actions |= BiosUpdateActions.MTM;
            }

            // The supervisor password.
            bool isSvpInstalled;
            switch (mapping.SvpProbeMethod)
            {
                case SupervisorPasswordProbeMethod.Driver:
                    // The value is read before the result is checked so that isSvpInstalled is
                    // assigned on every path; a failed read stops the update.
                    bool isSvpRead = _io.ReadSvpInformation(device, out SvpInformation svpInformation);
                    isSvpInstalled = svpInformation.IsInstalled != 0;
                    if (!isSvpRead)
                    {
                        MessageError(interaction, BiosUpdateError.UnexpectedErrorWhenCheckingSvp);
                        return false;
                    }
                    break;
                case SupervisorPasswordProbeMethod.Wmi:
                    if (!wmi.ReadSupervisorPasswordState(out isSvpInstalled))
                    {
                        MessageError(interaction, BiosUpdateError.UnexpectedErrorWhenCheckingSvp);
                        return false;
                    }
                    break;
                default:
                    isSvpInstalled = await _shell.GetSupervisorPasswordState().ConfigureAwait(false);
                    break;
            }
            // Loops only while a password is installed. Exit code 0 accepts the password, 1 means
            // it was wrong and anything else stops with an error. A wrong password stops the
            // update at once when the UI does not retry, and otherwise on the third try; from the
            // second try the UI is told it is a retry.
            for (int tries = 1; isSvpInstalled; tries++)
            {
                interaction.ReportProgress(BiosUpdateProgress.WaitingSvp);
                string password = AskSupervisorPassword(interaction, tries > 1);
                interaction.ReportProgress(BiosUpdateProgress.SupervisorPasswordAuthentication);
                int exitCode = await _shell.CheckSupervisorPasswordAsync(password, false).ConfigureAwait(false);
                if (exitCode == 0)
                {
                    break;
                }
                if (exitCode != 1)
                {
                    MessageError(interaction, BiosUpdateError.UnexpectedErrorWhenCheckingSvp);
                    return false;
                }
                if (!interaction.RetryOnSvpIncorrect || tries == SupervisorPasswordTries)
                {
                    MessageError(interaction, BiosUpdateError.SupervisorPasswordCheckFailure);
                    return false;
                }
            }

            // The power.
            if (!_option.IsSkipPowerCheck)
            {
                // Skipped entirely when the option says so, which also skips the battery checks.
                interaction.ReportProgress(BiosUpdateProgress.PowerStatusChecking);
                var powerStatus = new SystemPowerStatus();
                if (!Windows.GetSystemPowerStatus(ref powerStatus))
                {
                    MessageError(interaction, BiosUpdateError.UnableReadSystemPowerStatus);
                    return false;
                }
                _log.I(powerStatus.ToString());
                bool isOnline = powerStatus.ACLineStatus == ACLineStatus.Online;
                // The model's limit decides whether AC power and a charged battery are required;
                // the battery is checked only if the UI also asks for it.
                if (limit.RequirePower && !isOnline)
                {
                    MessageError(interaction, BiosUpdateError.NeedConnectPower);
                    return false;
                }
                if (limit.RequireChargedBattery && interaction.NeedCheckChargedBattery)
                {
                    if (powerStatus.BatteryStatus == BatteryStatus.NoSystemBattery)
                    {
                        MessageError(interaction, BiosUpdateError.NeedSystemBattery);
                        return false;
                    }
                    // A percentage above 100 is treated like a low one; the Win32 status reports
                    // 255 when the charge is unknown. On battery a low charge stops the update,
                    // while on AC the user may choose to go on.
                    if (powerStatus.BatteryLifePercent < MinimumBatteryLifePercent || powerStatus.BatteryLifePercent > 100)
                    {
                        if (!isOnline)
                        {
                            MessageError(interaction, BiosUpdateError.NeedFullyChargedSystemBattery);
                            return false;
                        }
                        if (!Confirm(interaction, BiosUpdateConfirmation.AcPowerAttachedAndSystemBatteryIsNotChargedEnough))
                        {
                            return false;
                        }
                    }
                }
            }

            if (interaction.NeedConfirmBeforeUpdating)
            {
                interaction.ReportProgress(BiosUpdateProgress.CheckingBeforeUpdatingMain);
                if (!Confirm(interaction, BiosUpdateConfirmation.CheckingBeforeUpdatingMain))
                {
                    return false;
                }
            }

            // The flashing.
            if (actions.IsSingleCapsuleUpdate() &&
                !await FlashAsync(interaction, BiosUpdateProgress.SingleCapsuleFlashing, $"{mapping.BiosUpdateOptionalArguments}\"{_singleCapsulePath}\"").ConfigureAwait(false))
            {
                return false;
            }
            // Parts are flashed in the order single capsule, BIOS with the CMOS write, EC, machine
            // type and model number; the first failure stops the rest, so parts already flashed
            // stay flashed.
            if (actions.NeedUpdateBios())
            {
                // For example a chosen LOGO.bmp gives the mapping's optional BIOS arguments, then
                // /logo with the quoted image path, then the quoted BIOS image path.
                string startupImageArguments = startupImagePath == null ? "" : $"/logo \"{startupImagePath}\" ";
                if (!await FlashAsync(interaction, BiosUpdateProgress.BiosPartFlashing, $"{mapping.BiosUpdateOptionalArguments}{startupImageArguments}\"{biosImagePath}\"").ConfigureAwait(false))
                {
                    return false;
                }
                // The CMOS bit is written only after a successful BIOS flash; a failure here is
                // reported as a startup image apply failure.
                if (!_io.WriteCmos(device, CmosStartupImageAddress, cmosStartupImage))
                {
                    MessageError(interaction, BiosUpdateError.StartupImageApplyFailure);
                    return false;
                }
            }
            if (actions.NeedUpdateEc())
            {
                // The /fdla value is read through the tool and passed only for mappings that set
                // NeedSpecifyEcFdla.
                string fdlaArguments = mapping.NeedSpecifyEcFdla ? $"/fdla {await _shell.GetEcFdlaAsync().ConfigureAwait(false)} " : "";
                if (!await FlashAsync(interaction, BiosUpdateProgress.EcFlashing, $"{mapping.EcUpdateOptionalArguments}{fdlaArguments}\"{ecImagePath}\"").ConfigureAwait(false))
                {
                    return false;
                }
            }
            // With no given string the flash tool gets a bare /mtm, otherwise /mtm followed by the
            // string checked above.
            if (actions.NeedUpdateMtm() &&
                !await FlashAsync(interaction, BiosUpdateProgress.MtmFlashing, _option.MtmToBeUpdated == null ? "/mtm" : "/mtm " + _option.MtmToBeUpdated).ConfigureAwait(false))
            {
                return false;
            }
            if (mapping.NeedGenerateCapsuleHashAfterUpdating)
            {
                // The capsule hash is only logged; failing to generate it does not fail the
                // update.
                if (_io.GenerateCapsuleHash(device, out uint capsuleHash))
                    _log.I($"Capsule hash: {capsuleHash:X8}");
                else
                    _log.W("Unable to generate the capsule hash: " + _io.GetLastErrorMessage());
            }

            interaction.ReportProgress(BiosUpdateProgress.Completed);
            result.NeedReboot = _option.NeedReboot;
            result.IsRebootRecommended = true;
            return true;
        }

        private async Task<bool> FlashAsync(IBiosUpdateInteraction interaction, BiosUpdateProgress progress, string arguments)
        {
            interaction.ReportProgress(progress);
            // Any nonzero exit code from the flash tool becomes a FlashError carrying that code as
            // its message argument.
            int exitCode = await _shell.UpdateRomAsync(arguments, _option.IsSilent).ConfigureAwait(false);
            if (exitCode != 0)
            {
                MessageError(interaction, BiosUpdateError.FlashError, exitCode);
                return false;
            }
            return true;
        }

        private string GetFirmwareDirectory(string externalFwDirectory)
        {
            // A null or empty external directory falls back to the program directory.
            return string.IsNullOrEmpty(externalFwDirectory) ? _programDirectory : externalFwDirectory;
        }

        /// <summary>
        /// Reads the header at an image's entry point: the build ID, two version characters, the
        /// MRC version and the boot block version. Null when the image is too short.
        /// </summary>
        private static (uint BuildId, uint Version, byte MrcVersion, byte BootBlockVersion)? ReadImageHeader(string path, string entryPoint)
        {
            using (var reader = new FwImageReader(File.OpenRead(path)))
            {
                try
                {
                    // The entry point is a hexadecimal offset string, so "1F000" seeks to byte
                    // 126976.
                    reader.BaseStream.Seek(Convert.ToUInt32(entryPoint, 16), SeekOrigin.Begin);
                    uint buildId = reader.ReadUInt32();
                    byte[] version = reader.ReadBytes(2);
                    // The two version characters are decoded as a two-place number, so "1A" gives
                    // 1 * 100 + 10 = 110; C# evaluates the tuple's elements left to right, so the
                    // MRC byte is read before the boot block byte.
                    return (buildId, (uint)(Decode(version[0]) * 100 + Decode(version[1])), reader.ReadByte(), reader.ReadByte());
                }
                catch (EndOfStreamException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// A single capsule starts with its version, the number of its firmware, then each
        /// firmware's name, friendly name, version and display priority.
        /// </summary>
        private static SingleCapsuleInformation ReadSingleCapsuleInformation(string path)
        {
            using (var reader = new FwImageReader(File.OpenRead(path), Encoding.ASCII))
            {
                string version = reader.ReadString();
                // The firmware count is a single byte, so a capsule lists at most 255 firmware.
                int count = reader.ReadByte();
                var firmwareVersionTags = new List<FirmwareVersionTag>(count);
                for (int i = 0; i < count; i++)
                {
                    // Arguments are evaluated left to right, so the fields are read as name,
                    // friendly name, version, display priority.
                    firmwareVersionTags.Add(new FirmwareVersionTag(reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadInt32()));
                }
                firmwareVersionTags.Sort();
                return new SingleCapsuleInformation(version, firmwareVersionTags);
            }
        }
    }
}
