using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Bios;
using Bios.Phoenix;
using BiosUpdateTool;
using BiosUpdateTool.BiosImpl.Japan;
using BiosUpdateTool.Enums;
using BiosUpdateTool.Interfaces;
using SwissArmyKnife.Log;
using SwissArmyKnife.Log.AppLog;
using SwissArmyKnife.Xml;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using VeltaTro;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The update engine as App_Startup joins it, on the host stand-ins, with a user who answers in
    /// the place of the screens.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Answers as a user would: acknowledges every message, answers confirmations with
        /// <see cref="Answer"/> and enters the passwords in turn.
        /// </summary>
        private sealed class User : IBiosUpdateInteraction
        {
            private readonly IBios _bios;
            public readonly List<string> Events = new List<string>();
            public BiosUpdateConfirmationResult Answer = BiosUpdateConfirmationResult.Yes;
            public readonly Queue<string> Passwords = new Queue<string>();

            public User(IBios bios, string firmwareDirectory)
            {
                _bios = bios;
                ExternalFwDirectory = firmwareDirectory;
            }

            public bool NeedCheckChargedBattery { get; set; } = true;
            public bool NeedConfirmBeforeUpdating => false;
            public bool RetryOnSvpIncorrect => true;
            public string ExternalFwDirectory { get; set; }

            public void MessageInformation(BiosUpdateInformation information, params object[] args) { Events.Add(information.ToString()); _bios.NotifyOnConfirmation(); }
            public void MessageError(BiosUpdateError error, params object[] args) { Events.Add(string.Join(" ", new object[] { error }.Concat(args))); _bios.NotifyOnConfirmation(); }
            public void Alert(BiosUpdateAlert alert, params object[] args) { Events.Add(alert.ToString()); _bios.NotifyOnConfirmation(); }
            public void Confirm(BiosUpdateConfirmation confirmation, params object[] args) { Events.Add(confirmation.ToString()); _bios.NotifyOnConfirmation(Answer); }
            public void NeedSupervisorPassword(bool isRetry) { Events.Add("NeedSupervisorPassword " + isRetry); _bios.EnterSupervisorPassword(Passwords.Dequeue()); }
            public void ReportProgress(BiosUpdateProgress progress) => Events.Add(progress.ToString());
            public void OnBiosUpdateLimitChanged(BiosUpdateLimit updateLimit) => Events.Add(updateLimit.ToString());
        }

        private static readonly string Profiles = Path.Combine(Host.ProgramDirectory, "Rfs", "Profiles");

        /// <summary>
        /// The container as App_Startup fills it.
        /// </summary>
        private static IBios CreateBios()
        {
            var container = new UnityContainer();
            container.RegisterType<ILog, Logger>(new ContainerControlledLifetimeManager(), new InjectionConstructor(Path.Combine(Profiles, "AppLog.xml")));
            container.RegisterType<BiosRuntimeInformation, PhoenixBiosRuntimeInformation>(new ContainerControlledLifetimeManager(), new InjectionConstructor(Path.Combine(Profiles, "PhoenixBiosBrand.xml")));
            var brand = container.Resolve<BiosRuntimeInformation>();
            var profile = XmlUtils.DeserializeFromFile<VeltaTroProfile>(Path.Combine(Profiles, brand.DeveloperNation, brand.BrandName, "VeltaTroProfile.xml"));
            profile.CheckAfterDeserialization();
            container
                .RegisterType<IBios, JapanBios>(new ContainerControlledLifetimeManager(), new InjectionConstructor(container))
                .RegisterType<IBiosUpdateOption, JapanBiosUpdateOption>(new ContainerControlledLifetimeManager(), new InjectionConstructor(profile.MtmUpdateSpec));
            return container.Resolve<IBios>();
        }

        /// <summary>
        /// A ThinkPad 20XW with BIOS build 7 at version 101 and EC build 9 at version 4, on AC power
        /// with a charged battery, no supervisor password, and the images of BIOS version 102 and
        /// EC version 5 in the host folder.
        /// </summary>
        private static Host Machine()
        {
            var host = new Host();
            host.Smbios(Host.Machine0, Host.Machine1, Host.Type2());
            host.Write("smi", "");
            host.Write("bios_information", new byte[] { 1, 7 });
            host.Write("svp_information", new byte[] { 0 });
            host.Write("cmos", new byte[256]);
            host.Write("power", "1 1 90");
            host.ExitCodes(MachineExitCodes);
            host.Write("BIOS.FL1", Image(7, "12", 0, 1));
            host.Write("EC.FL2", Image(9, "05", 0, 0));
            return host;
        }

        private static readonly string[] MachineExitCodes = { "wininfo /b 7", "wininfo /v 101", "wininfo /w 9", "wininfo /f 4" };

        private static byte[] Image(uint buildId, string version, byte mrcVersion, byte bootBlockVersion) =>
            System.BitConverter.GetBytes(buildId).Concat(Encoding.ASCII.GetBytes(version)).Concat(new[] { mrcVersion, bootBlockVersion }).ToArray();

        private static bool Update(IBios bios, User user) => bios.UpdateAsync(user, out _).Result;

        [Fact]
        public async Task UpdateFlashesBiosAndEcAndCompletes()
        {
            using (var host = Machine())
            {
                var bios = CreateBios();
                var user = new User(bios, host.Directory);
                Assert.Null(bios.CheckIfSingleCapsuleUpdate(host.Directory));

                var done = bios.UpdateAsync(user, out var result);

                Assert.True(await done);
                Assert.True(result.NeedReboot == false && result.IsRebootRecommended);
                Assert.Equal(new[] { "Init", "RuntimeEnvChecking", "ReadingBiosInformation", "CheckingMachineSupport",
                    "ModelName: 20XW, RequirePower: True, RequireChargedBattery: True", "FixingBiosConfig", "CheckingFirmwareImage",
                    "PowerStatusChecking", "BiosPartFlashing", "EcFlashing", "Completed" }, user.Events);
                var flashes = host.Lines("tools.log").Where(l => l.StartsWith("WinFlash ")).ToArray();
                Assert.Equal(new[] { "WinFlash /fbc /exit", $"WinFlash /sb {host.PathOf("BIOS.FL1")}", $"WinFlash /ec {host.PathOf("EC.FL2")}" }, flashes);

                string folder = Directory.CreateDirectory(host.PathOf("fw dir")).FullName;
                foreach (var image in new[] { "BIOS.FL1", "EC.FL2" }) File.Copy(host.PathOf(image), Path.Combine(folder, image));
                using (var bitmap = new System.Drawing.Bitmap(8, 8)) bitmap.Save(Path.Combine(folder, "LOGO.BMP"), System.Drawing.Imaging.ImageFormat.Bmp);
                Assert.True(Update(bios, user = new User(bios, folder)), string.Join(", ", user.Events));
                Assert.Contains($"WinFlash /sb /logo {folder}/LOGO.BMP {folder}/BIOS.FL1", host.Lines("tools.log"));
            }
        }

        [Fact]
        public void SingleCapsuleListsInstalledAndNewVersions()
        {
            using (var host = Machine())
            {
                var type140 = new List<byte> { 0x4C, 0x45, 0x4E, 0x4F, 0x56, 0x4F, 0x0B, 0x0B, 0x01, 1 };
                type140.AddRange(Encoding.ASCII.GetBytes("N32ET75W"));
                host.Smbios(Host.Machine0, Host.Machine1, Host.Structure(140, 9, type140.ToArray()));
                void Capsule(string ecVersion)
                {
                    using (var writer = new BinaryWriter(File.Create(host.PathOf("SingleCapsule.bin")), Encoding.ASCII))
                    {
                        writer.Write("N32ET75W");
                        writer.Write((byte)2);
                        writer.Write("EC"); writer.Write("Embedded Controller"); writer.Write(ecVersion); writer.Write(2);
                        writer.Write("BIOS"); writer.Write("System BIOS"); writer.Write("01 1.35"); writer.Write(1);
                    }
                }

                Capsule("EC_V1.06");
                var message = CreateBios().CheckIfSingleCapsuleUpdate(host.Directory);

                Assert.True(message.NeedUpdate);
                Assert.Equal(new[] { "System BIOS 01 1.33 01 1.35", "Embedded Controller EC_V1.06 EC_V1.06" },
                    message.FirmwareUpdateMessages.Select(m => $"{m.FirmwareFriendlyName} {m.InstalledVersion} {m.NewVersion}"));

                host.Smbios(Host.Type0(1, 35, 1, 6), Host.Machine1, Host.Structure(140, 9, type140.ToArray()));
                Assert.False(CreateBios().CheckIfSingleCapsuleUpdate(host.Directory).NeedUpdate);
                Capsule("EC_V1.07");
                Assert.True(CreateBios().CheckIfSingleCapsuleUpdate(host.Directory).NeedUpdate);

                type140[9] = 0;
                host.Smbios(Host.Machine0, Host.Machine1, Host.Structure(140, 9, type140.ToArray()));
                Assert.Null(CreateBios().CheckIfSingleCapsuleUpdate(host.Directory));
            }
        }

        [Fact]
        public void SupervisorPasswordIsAskedAgainUntilAccepted()
        {
            using (var host = Machine())
            {
                host.Write("svp_information", new byte[] { 1 });
                host.ExitCodes(MachineExitCodes.Concat(new[] { "pwdchk /p right 0 0", "pwdchk 1" }).ToArray());
                var bios = CreateBios();
                var user = new User(bios, host.Directory);
                user.Passwords.Enqueue("wrong");
                user.Passwords.Enqueue("right");

                Assert.True(Update(bios, user));
                Assert.Equal(new[] { "WaitingSvp", "NeedSupervisorPassword False", "SupervisorPasswordAuthentication",
                    "WaitingSvp", "NeedSupervisorPassword True", "SupervisorPasswordAuthentication", "PowerStatusChecking" },
                    user.Events.SkipWhile(e => e != "WaitingSvp").Take(7));

                user = new User(bios, host.Directory);
                foreach (var password in new[] { "a", "b", "c" }) user.Passwords.Enqueue(password);
                Assert.False(Update(bios, user));
                Assert.Equal("SupervisorPasswordCheckFailure", user.Events.Last());
                Assert.Equal(3, user.Events.Count(e => e.StartsWith("NeedSupervisorPassword")));
            }
        }

        [Theory]
        [InlineData("wininfo /b 8", null, null, "MachineNotSupported")]
        [InlineData("BIOS.FL1", "bad", null, "BiosImgNotMatchSystemMachine")]
        [InlineData("power", "0 1 90", null, "NeedConnectPower")]
        [InlineData("power", "1 2 10", "No", "AcPowerAttachedAndSystemBatteryIsNotChargedEnough")]
        [InlineData("wininfo /v 102", null, "No", "BiosRomIsSameAsFirmwareImageUnderFlashing")]
        [InlineData("WinFlash /ec {dir}/EC.FL2 7", null, null, "FlashError 7")]
        [InlineData("smi", null, null, "FlashModuleNotFound")]
        public void FailedStepEndsTheUpdate(string what, string value, string answer, string lastEvent)
        {
            using (var host = Machine())
            {
                if (what.Contains(" "))
                    host.ExitCodes(new[] { what.Replace("{dir}", host.Directory) }.Concat(MachineExitCodes).ToArray());
                else if (value == null)
                    File.Delete(host.PathOf(what));
                else if (value == "bad")
                    host.Write(what, Image(6, "12", 0, 1));
                else
                    host.Write(what, value);
                var bios = CreateBios();
                var user = new User(bios, host.Directory) { Answer = answer == "No" ? BiosUpdateConfirmationResult.No : BiosUpdateConfirmationResult.Yes };

                Assert.False(Update(bios, user));
                Assert.Equal(lastEvent, user.Events.Last());
            }
        }
    }
}
