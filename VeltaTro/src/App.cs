/*
 * Starts the tool as a single, elevated instance, then builds the Unity container and fills the
 * shared RT static with the logger, BIOS brand information, tool profile and update options that
 * later code reads. The order matters: the brand is resolved before the profile path and string
 * resources, because both use its DeveloperNation and BrandName. Brand-specific types are
 * registered next, then the shell window is shown. Unhandled exceptions are written to ErrorReport
 * text files. On exit, the container is disposed, and the app either reboots Windows or adjusts
 * the process exit code.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using SwissArmyKnife.Xml;
using Unity;
using VeltaTro.ViewModel;
using SwissArmyKnife.Log.AppLog;
using SwissArmyKnife.Log;
using Bios;
using Bios.Phoenix;
using System.Globalization;
using WindowsHelper;
using BiosUpdateTool.Interfaces;
using BiosUpdateTool.BiosImpl.Japan;
using Unity.Injection;
using Unity.Lifetime;

namespace VeltaTro
{
    public partial class App : Application
    {
        /// <summary>
        /// Held for the whole run so that a second launch sees the existing mutex and shuts down.
        /// </summary>
        private Mutex _mutex;
        /// <summary>
        /// Filled from -rotd. When it is non-empty, App_Exit skips the reboot.
        /// </summary>
        private string _tempDirectoryForRunningApp = null;
        /// <summary>
        /// While true, App_SessionEnding cancels a Windows logoff or shutdown.
        /// </summary>
        public bool IsUpdatingBios { get; set; }
        /// <summary>
        /// App_Exit reboots only when this is true, RT.NoReboot is false and no -rotd directory was
        /// given.
        /// </summary>
        public bool NeedReboot { get; set; }

        /// <summary>
        ///     アプリケーションの起動後、ウィンドウを開く前に実行されます。
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            bool createNew;
            _mutex = new Mutex(
                initiallyOwned: true,
                name: "{D3BC3AB0-8FA6-4F67-A458-DC4CE9C43ED7}",
                createdNew: out createNew);

            if (!createNew)
            {
                Current.Shutdown();
                return;
            }

            var baseDir = AppDomain.CurrentDomain.BaseDirectory;

            if (!WindowsHelper.Windows.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator))
            {
                // A non-administrator copy relaunches itself through the "runas" verb with the
                // same arguments, re-quoted by QuoteArgument.
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.UseShellExecute = true;
                startInfo.WorkingDirectory = baseDir;
                startInfo.FileName = Path.ChangeExtension(this.GetType().Assembly.Location, ".exe");
                startInfo.Arguments = string.Join(" ", e.Args.Select(QuoteArgument));
                startInfo.Verb = "runas";
                // The mutex is released before the elevated copy starts, so that copy can create
                // it as a new instance instead of exiting.
                _mutex.Dispose();
                try
                {
                    System.Diagnostics.Process.Start(startInfo);
                }
                catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
                {
                    // ERROR_CANCELLED: the user declined elevation; this copy just exits.
                }
                // This copy exits whether elevation succeeded or was declined. Any other
                // Win32Exception propagates.
                Current.Shutdown();
                return;
            }

            // Relative paths then resolve against the install directory, however the process was
            // launched.
            Directory.SetCurrentDirectory(baseDir);

            // Parsed before the container is built, so RT.ExternalFwDirectory is already set when
            // later code runs.
            ParseCommandLineArgs(e.Args);

            // UI エラーハンドラ設定
            DispatcherUnhandledException += (o, ea) => { Backtrace("Dispatcher", ea.Exception); };

            // AppDomain エラーハンドラ設定
            AppDomain.CurrentDomain.UnhandledException += (o, ea) => 
            {
                // ExceptionObject is typed object, so a non-Exception value is reported with a
                // placeholder exception.
                var exception = ea.ExceptionObject as Exception;
                if (exception == null)
                {
                    Backtrace("AppDomain", new Exception("Unknown error. Exception object is null"));
                    return;
                }
                Backtrace("AppDomain", exception);
            };


            // Unity container 初期化
            var container = new UnityContainer();
            // RT is the shared access point other code uses to resolve services.
            RT.UnityContainer = container;

            RT.RfsRootDirectory = Path.Combine(baseDir, "Rfs");
            var profileDir = Path.Combine(RT.RfsRootDirectory, "Profiles");

            // The singleton logger is configured from Rfs/Profiles/AppLog.xml.
            container.RegisterType<ILog, Logger>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(Path.Combine(profileDir, "AppLog.xml")));
            var logger = container.Resolve<ILog>();


            // SetObserved stops the unobserved task exception from escalating. It is only logged
            // as a warning.
            TaskScheduler.UnobservedTaskException += (o, ea) =>
            {
                ea.SetObserved();
                RT.UnityContainer.Resolve<ILog>().W(nameof(TaskScheduler), "UnobservedTaskException occurs", ea.Exception);
            };


            // Bios runtime information
            container.RegisterType<BiosRuntimeInformation, PhoenixBiosRuntimeInformation>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(Path.Combine(profileDir, "PhoenixBiosBrand.xml")));

            // Check runs before DeveloperNation and BrandName are used to pick the profile and
            // resource folders.
            var brand = container.Resolve<BiosRuntimeInformation>();
            brand.Check();
            RT.BiosRuntimeInformation = brand;


            // Evritra profile
            var profile = XmlUtils.DeserializeFromFile<VeltaTroProfile>(Path.Combine(
                Path.Combine(profileDir, Path.Combine(brand.DeveloperNation, brand.BrandName)),
                "VeltaTroProfile.xml"));
            // The profile path is Rfs/Profiles/<DeveloperNation>/<BrandName>/VeltaTroProfile.xml.
            profile.CheckAfterDeserialization();
            RT.ToolProfile = profile;


            // 文字列リソース読み込み
            var cultureDir = Path.Combine(baseDir, "Cultures");
            // This is a culture name such as "ja-JP", which selects StringResource_ja-JP.xaml.
            var culture = CultureInfo.CurrentUICulture.ToString();
            // Each call appends merged dictionaries, and WPF lookup prefers later ones, so UI
            // resources override Languages entries with the same key.
            LoadStringResource(Path.Combine(cultureDir, "Languages"), culture);
            LoadStringResource(Path.Combine(cultureDir, "UI"), culture);


            // Bios依存の DI 設定
            if (brand.DeveloperNation == "Japan")
            {
                // Only the "Japan" nation is supported. Both registrations are singletons, and the
                // update option is built from the profile's MtmUpdateSpec.
                container
                    .RegisterType<IBios, JapanBios>(
                        new ContainerControlledLifetimeManager(),
                        new InjectionConstructor(container))
                    .RegisterType<IBiosUpdateOption, JapanBiosUpdateOption>(
                        new ContainerControlledLifetimeManager(),
                        new InjectionConstructor(profile.MtmUpdateSpec));
            }
            else
            {
                // Any other nation aborts startup.
                throw new NotSupportedException();
            }

            container.RegisterType<ShellViewModel>(new ContainerControlledLifetimeManager());

            logger.N("VeltaTro starting ...");
            logger.I(brand.ToString());


            //
            // Application ハンドラ設定 各ViewModel登録後に実施!!
            //
            this.Exit += App_Exit; // Application.ExitEvent に設定
            // App_Exit resolves ILog from RT.UnityContainer, so these handlers are attached only
            // after the container is complete.
            this.SessionEnding += App_SessionEnding;

            var shell = new View.Shell { DataContext = container.Resolve<ShellViewModel>() };
            // IBiosUpdateOption is a singleton, so both reads come from the same instance.
            RT.IsSilent = container.Resolve<IBiosUpdateOption>().IsSilent;
            RT.NoReboot = container.Resolve<IBiosUpdateOption>().NoReboot;
            // silent の場合、タスクバーから隠しておく
            if (RT.IsSilent)
            {
                // In silent mode the window still exists and is shown, but it is minimized, fully
                // transparent and absent from the taskbar.
                shell.ShowInTaskbar = false;
                shell.WindowState = WindowState.Minimized;
                shell.Opacity = 0d;
            }
            shell.Show();
        }

        /// <summary>
        /// コマンドライン引数を引用符で囲む
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            // A non-empty argument with no space, tab or quote passes unchanged. Anything else is
            // wrapped in quotes using the Windows argv escaping rules. For example, a"b becomes
            // "a\"b", and an empty string becomes "".
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0) return arg;
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\') { backslashes++; continue; }
                // Backslashes before a quote are doubled plus one, so they escape the quote.
                // Backslashes before other characters are copied as they are.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so the closing quote is not escaped. For example,
            // C:\my dir\ becomes "C:\my dir\\".
            sb.Append('\\', backslashes * 2);
            return sb.Append('"').ToString();
        }

        /// <summary>
        /// 起動時引数解析
        /// </summary>
        private void ParseCommandLineArgs(string[] args)
        {
            // Unknown tokens are skipped, and a flag given again overwrites the earlier value. A
            // trailing flag with no value is ignored, because continue re-tests the loop and ends
            // it. For example, ["/efwd", "D:\fw", "x"] sets ExternalFwDirectory to D:\fw.
            int length = args.Length;
            int i = 0;
            while (i < length)
            {
                switch (args[i++])
                {
                    case "-rotd":
                    case "/rotd":
                        if (i >= length) continue;
                        _tempDirectoryForRunningApp = args[i++];
                        break;
                    case "-efwd":
                    case "/efwd":
                        if (i >= length) continue;
                        RT.ExternalFwDirectory = args[i++];
                        break;
                    default:
                        break;
                }
            }
        }

        private void App_SessionEnding(object sender, System.Windows.SessionEndingCancelEventArgs e)
        {
            if (IsUpdatingBios)
            {
                // This blocks the Windows session from ending while the BIOS update runs.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Application ハンドラ
        /// </summary>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            var container = RT.UnityContainer;
            container.Resolve<ILog>().N("VeltaTro shutting down\n");
            // The last log line is written before the container, and with it the singleton logger,
            // is disposed.
            container.Dispose();

            SessionEnding -= App_SessionEnding;

            // 退避済みの TempDirectory が移動完了すれば、存在しないため実質的にこの条件なしで再起動を回避
            bool isReplaceDelayed = !string.IsNullOrEmpty(_tempDirectoryForRunningApp);
            // Rebooting requires NeedReboot, no RT.NoReboot and no -rotd directory.
            if (NeedReboot && !RT.NoReboot && !isReplaceDelayed)
            {
                Environment.ExitCode = 0;
                WindowsHelper.Windows.Exit(WindowsHelper.Enums.System.SystemShutdownType.Reboot,
                    WindowsHelper.Enums.System.SystemShutdownReason.MinorUpgrade);
            }
            else if (Environment.ExitCode == 0)
            {
                // A run that neither reboots nor already set a nonzero code exits with 1. A
                // nonzero code is left unchanged.
                Environment.ExitCode = 1;
            }
        }

        /// <summary>
        /// エラーハンドラ
        /// </summary>
        private static void Backtrace(string source, Exception exception)
        {
            // エラーレポートファイルを出力
            var errorReportDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorReport");
            // Report names carry the source and the time to the second. A second report from the
            // same source within that second overwrites the first.
            Directory.CreateDirectory(errorReportDir);
            using (StreamWriter sw = new StreamWriter(
                Path.Combine(errorReportDir, $"{source}-{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.txt"),
                false))
            {
                sw.Write(exception.ToString());
            }
        }


        private void LoadStringResource(string directory, string language)
        {
            string fileName = Path.Combine(directory, "StringResource_" + language + ".xaml");
            // The en-US fallback is not existence-checked, unlike in TryLoadStringResource.
            if (!File.Exists(fileName)) fileName = Path.Combine(directory, "StringResource_en-US.xaml");

            Current.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri(fileName, UriKind.Absolute),
            });
            
            // This reads RT.BiosRuntimeInformation, so it must run after the brand is stored.
            var brand = RT.BiosRuntimeInformation;
            TryLoadStringResource(Path.Combine(directory, Path.Combine(brand.DeveloperNation, brand.BrandName)), language);
        }

        /// <summary>
        /// Optional brand-specific overrides go in after the base dictionary, so their keys win. If
        /// neither the culture file nor the en-US file exists, nothing is added.
        /// </summary>
        private static void TryLoadStringResource(string directory, string language)
        {
            string fileName = Path.Combine(directory, "StringResource_" + language + ".xaml");
            if (!File.Exists(fileName))
            {
                fileName = Path.Combine(directory, "StringResource_en-US.xaml");
                if (!File.Exists(fileName))
                    fileName = null;
            }
            if (fileName != null)
            {
                Current.Resources.MergedDictionaries.Add(new ResourceDictionary
                {
                    Source = new Uri(fileName, UriKind.Absolute),
                });
            }
        }
    }
}
