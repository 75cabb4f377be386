using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace Tests
{
    public class ChklogoTests
    {
        private static int Run(params string[] args)
        {
            var startInfo = new ProcessStartInfo(Path.Combine(Host.ProgramDirectory, "chklogo.exe"), string.Join(" ", args)) { UseShellExecute = false };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static string Image(Host host, string name, ImageFormat format)
        {
            using (var bitmap = new Bitmap(8, 8))
            {
                bitmap.Save(host.PathOf(name), format);
            }
            return host.PathOf(name);
        }

        [Fact]
        public void ExitCodeTellsWhatIsWrongWithTheStartupImage()
        {
            using (var host = new Host())
            {
                host.Write("big.bmp", new byte[61441]);
                host.Write("junk.bmp", new byte[] { 1, 2, 3, 4 });

                Assert.Equal(0, Run(Image(host, "logo.bmp", ImageFormat.Bmp)));
                Assert.Equal(1, Run(host.PathOf("missing.bmp")));
                Assert.Equal(2, Run(host.PathOf("big.bmp")));
                Assert.Equal(3, Run(Image(host, "logo.png", ImageFormat.Png)));
                Assert.Equal(4, Run(host.PathOf("junk.bmp")));
                Assert.Equal(255, Run());
            }
        }
    }
}
