/*
 * Sets up what the LAN tests share: HOME points to a fresh temporary folder before any test code
 * runs, and one House is built, searched and waited on until both units are enabled, then shared
 * through the lan collection. Poll turns the callback-based update into a blocking call with a
 * five-second limit, and test parallelization is off for the whole assembly.
 */
using AiryRemocon.Models;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AiryRemocon.Tests
{
    //------------------------------------------
    // HOME を一時フォルダへ（Config.UserDir をこの実行専用に）
    //------------------------------------------
    internal static class TempHome
    {
        /// <summary>
        /// Runs when the test assembly loads, so Config.UserDir already sees the temporary HOME,
        /// which gets a Documents folder.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            var home = Directory.CreateTempSubdirectory("airy-home").FullName;
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }

    //------------------------------------------
    // stubs/lan.sh の LAN で一つだけ作る House
    //------------------------------------------
    public sealed class LanFixture : IDisposable
    {
        public House House { get; }

        public LanFixture()
        {
            // Controller.Start must never bind this machine's own network.
            Assert.Equal(new[] { "10.0.36.1" }, Controller.GetNetIf());
            House = new House();
            House.Search();
            // Waits up to 50 × 100 ms = 5 s for two enabled units; if that never happens the loop
            // just ends and the tests fail on their own assertions.
            for (int i = 0; i < 50 && !(House.DevNum == 2 && House.Dev[0].Enabled && House.Dev[1].Enabled); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            House.Term();
        }

        /// <summary>
        /// Runs act (a poll by default) and waits for the unit's next UpdateValCb.
        /// </summary>
        public static (bool fail, string err) Poll(ADevice dev, Action act = null)
        {
            var done = new TaskCompletionSource<(bool, string)>();
            // Set before act runs so a callback raised by act is not missed; TrySetResult ignores
            // any later callbacks.
            dev.UpdateValCb = (fail, err) => done.TrySetResult((fail, err));
            (act ?? dev.UpdateInfo)();
            Assert.True(done.Task.Wait(5000), "no answer from " + dev.Enl.Eoj.ToString("x6"));
            // Cleared so later callbacks no longer reach this finished task.
            dev.UpdateValCb = null;
            return done.Task.Result;
        }
    }

    [CollectionDefinition("lan")]
    public class LanCollection : ICollectionFixture<LanFixture>
    {
    }
}
