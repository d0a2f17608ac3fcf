/*
 * Checks the configuration round trip in the per-user folder: the first ReadConfig copies the
 * installed config.ini there, a hand-written config.ini is then parsed, and names saved with
 * WriteName plus settings saved with WriteConfig survive a reread, with name.csv stored in
 * Shift_JIS.
 */
using AiryRemocon.Models;
using System.IO;
using System.Text;
using Xunit;

namespace AiryRemocon.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void FirstRunCopiesConfigThenSettingsAndShiftJisNamesRoundTrip()
        {
            // Deleting the user folder first forces the first-run copy, whatever earlier runs left
            // behind.
            var dir = Config.UserDir();
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
            try
            {
                Config.ReadConfig();
                Assert.Equal(File.ReadAllText(Config.InstallDir() + "/config.ini"), File.ReadAllText(dir + "/config.ini"));

                File.WriteAllText(dir + "/config.ini", "lan=2\ninterval=7\nmax=3\nfsize=12\ndbgserial=1\ntimer=0102\n");
                Config.ReadConfig();
                Assert.Equal((2, 7, 3, true), (Config.LanIndex, Config.Interval, Config.MaxDev, Config.DebugSerial));
                // timer=0102 fills the first two DefTimer bytes, and the third is expected to be
                // 0x0F.
                Assert.Equal(new byte[] { 0x01, 0x02, 0x0F }, Config.DefTimer[0..3]);

                Config.Names.Add(new ConfigName { Id = "000000000001", Name = "リビング", SysaName = "和室", SysbName = "b", SyscName = "c", SysdName = "d" });
                Config.WriteName();
                Config.LanIndex = 1;
                Config.WriteConfig();
                Config.ReadConfig();

                var name = Assert.Single(Config.Names);
                Assert.Equal(("000000000001", "リビング", "和室", "d"), (name.Id, name.Name, name.SysaName, name.SysdName));
                // Shift_JIS is not built into .NET, so the code-pages provider must be registered
                // before GetEncoding can find it.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                Assert.Contains("リビング", Encoding.GetEncoding("shift_jis").GetString(File.ReadAllBytes(dir + "/name.csv")));
                Assert.Equal((1, 7, 3, 12, true), (Config.LanIndex, Config.Interval, Config.MaxDev, Config.FontSize, Config.DebugSerial));
                var saved = File.ReadAllText(dir + "/config.ini");
                Assert.Contains("max=3", saved);
                Assert.Contains("fsize=12", saved);
            }
            finally
            {
                // Removing the folder and reading again puts Config back to the first-run values.
                Directory.Delete(dir, true);
                Config.ReadConfig();
            }
        }
    }
}
