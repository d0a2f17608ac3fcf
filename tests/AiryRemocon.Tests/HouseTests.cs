/*
 * Drives a House against two air conditioners on the test LAN: search results and zone mapping,
 * polling into status fields, alarm and timeout handling, and each setting path (power and mode,
 * outing, zone, schedule) followed by polls that read the written values back. All tests share one
 * House through the lan collection, so a value a test writes to a unit stays there for later tests
 * unless the test writes it back.
 */
using AiryRemocon.Models;
using System.Linq;
using System.Threading;
using Xunit;

namespace AiryRemocon.Tests
{
    /// <summary>
    /// Runs against the stand-in's default units (stubs/lan.sh): 013002 YC-4043SX serial ...01
    /// and 013001 YCY-4043SNX serial ...02, both with 0xF2 = 0x31 (zone B in wire slot 2).
    /// </summary>
    [Collection("lan")]
    public class HouseTests
    {
        /// <summary>
        /// Taken from the collection fixture, so the search runs once for every test here.
        /// </summary>
        private readonly House house;
        /// <summary>
        /// The search orders units by serial, so index 0 is serial ...01 and index 1 is ...02, as
        /// the first test asserts.
        /// </summary>
        private ADevice Yc => house.Dev[0];
        private ADevice Ycy => house.Dev[1];

        public HouseTests(LanFixture lan)
        {
            house = lan.House;
        }

        /// <summary>
        /// Writes one property with a raw SetC frame, outside ADevice, and waits for the unit's
        /// next UpdateValCb so the write is answered before the test goes on.
        /// </summary>
        private static void Set(ADevice dev, byte epc, params byte[] edt)
        {
            var frame = new EnlFrame(dev.Enl, Enl.ESV_SetC);
            frame.Epc.Add(new EnlEpc(epc, edt));
            LanFixture.Poll(dev, () => Controller.SendFrame(frame));
        }

        [Fact]
        public void SearchKeepsSupportedAirconsInSerialOrderWithZoneTables()
        {
            Assert.Equal(2, house.DevNum);
            Assert.Equal(("YC-4043SX", "000000000001", 0x013002u), (Yc.Enl.Product, Yc.Enl.Production, Yc.Enl.Eoj));
            Assert.Equal(("YCY-4043SNX", "000000000002", 0x013001u), (Ycy.Enl.Product, Ycy.Enl.Production, Ycy.Enl.Eoj));
            Assert.Equal((3, false), (Yc.SysNum, Yc.Is1801));
            // Take(3) because this unit has three zones: zones A and B map to wire slots 0 and 2
            // and the third zone to -1, while the four-zone 1801 unit also uses slot 3.
            Assert.Equal(new[] { 0, 2, -1 }, Yc.Sys.Take(3).Select(s => s.ActualIdx));
            Assert.Equal((4, true), (Ycy.SysNum, Ycy.Is1801));
            Assert.Equal(new[] { 0, 2, 3, -1 }, Ycy.Sys.Select(s => s.ActualIdx));
        }

        [Fact]
        public void PollFillsStatusFromTheUnit()
        {
            // A good poll reports fail false and no error text.
            Assert.Equal((false, null), LanFixture.Poll(Yc));
            Assert.Equal((ADevice.DEVICE_POWER_ON, ADevice.DEVICE_STATE_HEAT, 10, ADevice.DEVICE_OUTING_OFF), (Yc.Power, Yc.State, Yc.OutTemp, Yc.Outing));
            var zoneB = Yc.Sys[1];
            // GetTemp is 22 for zone B but 20 for zone A because the measured-temperature bytes
            // 20, 21, 22, 23 are indexed by wire slot, and zone B sits at slot 2.
            Assert.Equal((Devsys.SYSTEM_STATE_ON, 22, 22, Devsys.SYSTEM_FLOW_AUTO), (zoneB.State, zoneB.SetTemp, zoneB.GetTemp, zoneB.Flow));
            Assert.Equal((Devsys.SYSTEM_TIMER_OFF, Devsys.SYSTEM_SENSOR_OFF), (zoneB.TimerMode, zoneB.SensorMode));
            Assert.Equal(20, Yc.Sys[0].GetTemp);
            // The first Schedule half is expected to hold the 0xF4 bytes (0x0F) and the half from
            // TIMER_SIZE on the 0xF5 bytes (0xF0).
            Assert.Equal((0x0F, 0xF0), (Yc.Schedule[0], Yc.Schedule[ADevice.TIMER_SIZE]));
        }

        [Fact]
        public void PollAfterMoreThanASecondOfSilenceIsAnswered()
        {
            // More than a second of silence before the poll, which must still be answered.
            Thread.Sleep(1500);
            Assert.Equal((false, null), LanFixture.Poll(Yc));
        }

        [Fact]
        public void AlarmFailsTheUnitWithItsCode()
        {
            // Stores a 0x86 fault code ending in ASCII E01; once 0x88 is set to 0x41 the poll must
            // report failure with that text.
            Set(Yc, 0x86, 0x03, 0x00, 0x00, 0x88, (byte)'E', (byte)'0', (byte)'1');
            try
            {
                Set(Yc, 0x88, 0x41);
                Assert.Equal((true, "E01"), LanFixture.Poll(Yc));
                Assert.Equal(ADevice.DEVICE_STATE_FAIL, Yc.State);
            }
            finally
            {
                // 0x42 and a poll bring the unit back to no fault for the tests that follow.
                Set(Yc, 0x88, 0x42);
                LanFixture.Poll(Yc);
            }
        }

        [Fact]
        public void ThreeUnansweredPollsMarkTheUnitUnconnected()
        {
            // No unit on the LAN holds EOJ 013009, so every request to it goes unanswered.
            var enl = new Enl(Yc.Enl.Ip, Yc.Enl.Id, 0x013009) { Enable = true, Production = "absent" };
            var absent = new ADevice(enl);
            string err = null;
            absent.UpdateValCb = (fail, e) => err = e;
            for (int i = 0; i < 3; i++)
            {
                absent.UpdateInfo();
            }
            // Three unanswered polls produce no callback; only the fourth reports 未接続.
            Assert.Null(err);
            absent.UpdateInfo();
            Assert.Equal("未接続", err);
        }

        [Fact]
        public void DevSettingSendsPowerAndModeReadBackByThePoll()
        {
            // Sends the change, then polls twice more, so the asserted values are the unit's
            // readback and not the change object.
            void apply(int power, int state)
            {
                var change = Ycy.Duplicate();
                change.Power = power;
                change.State = state;
                LanFixture.Poll(Ycy, () => Ycy.DevSetting(change));
                LanFixture.Poll(Ycy);
                LanFixture.Poll(Ycy);
                Assert.Equal((power, state), (Ycy.Power, Ycy.State));
            }
            apply(ADevice.DEVICE_POWER_OFF, ADevice.DEVICE_STATE_DEHUM_MID);
            // The dump shows raw EDT: 80 31 is power off, b0 44 the mode, and b4 3C shows that
            // DEVICE_STATE_DEHUM_MID also writes 0xB4.
            var info = Ycy.GetDebugInfo();
            Assert.Contains("80: 31", info);
            Assert.Contains("b0: 44", info);
            Assert.Contains("b4: 3C", info);
            // Puts power on and heat back for later tests.
            apply(ADevice.DEVICE_POWER_ON, ADevice.DEVICE_STATE_HEAT);
        }

        [Fact]
        public void OutingSendsF0WithTheFirstByteUnchanged()
        {
            // A raw write sets the first F0 byte to 0x31, so f0: 3131 afterwards proves setting
            // Outing changed only the second byte.
            Set(Ycy, 0xF0, 0x31, 0x30);
            LanFixture.Poll(Ycy);
            LanFixture.Poll(Ycy, () => Ycy.Outing = ADevice.DEVICE_OUTING_ON);
            LanFixture.Poll(Ycy);
            Assert.Equal(ADevice.DEVICE_OUTING_ON, Ycy.Outing);
            Assert.Contains("f0: 3131", Ycy.GetDebugInfo());
            Set(Ycy, 0xF0, 0x30, 0x30);
        }

        [Fact]
        public void SysSettingWritesTheZonesWireSlot()
        {
            LanFixture.Poll(Ycy);
            // Sys[1] is zone B, wire slot 2 on this unit, so zone A in slot 0 must keep on, 22 and
            // floor off, as checked below.
            var change = Ycy.Duplicate().Sys[1];
            change.State = Devsys.SYSTEM_STATE_OFF;
            change.SetTemp = 25;
            change.Flow = Devsys.SYSTEM_FLOW_STRING;
            change.TimerMode = Devsys.SYSTEM_TIMER_RECOM;
            change.FloorMode = Devsys.SYSTEM_FLOOR_WEAK;
            change.SensorMode = Devsys.SYSTEM_SENSOR_ON;
            LanFixture.Poll(Ycy, () => Ycy.SysSetting(change));
            LanFixture.Poll(Ycy);
            LanFixture.Poll(Ycy);

            var zoneB = Ycy.Sys[1];
            Assert.Equal((Devsys.SYSTEM_STATE_OFF, 25, Devsys.SYSTEM_FLOW_STRING, Devsys.SYSTEM_TIMER_RECOM), (zoneB.State, zoneB.SetTemp, zoneB.Flow, zoneB.TimerMode));
            Assert.Equal((Devsys.SYSTEM_FLOOR_WEAK, Devsys.SYSTEM_SENSOR_ON), (zoneB.FloorMode, zoneB.SensorMode));
            Assert.Equal((Devsys.SYSTEM_STATE_ON, 22, Devsys.SYSTEM_FLOOR_OFF), (Ycy.Sys[0].State, Ycy.Sys[0].SetTemp, Ycy.Sys[0].FloorMode));

            change = Ycy.Duplicate().Sys[1];
            // KEEP is sent alone on a fresh copy and read back after one poll.
            change.State = Devsys.SYSTEM_STATE_KEEP;
            LanFixture.Poll(Ycy, () => Ycy.SysSetting(change));
            LanFixture.Poll(Ycy);
            Assert.Equal(Devsys.SYSTEM_STATE_KEEP, Ycy.Sys[1].State);
        }

        [Fact]
        public void TimerSettingSendsBothHalvesOfTheSchedule()
        {
            var change = Ycy.Duplicate();
            // Every byte holds its own index, so a swapped or shifted half shows up as a mismatch.
            for (int i = 0; i < change.Schedule.Length; i++)
            {
                change.Schedule[i] = (byte)i;
            }
            LanFixture.Poll(Ycy, () => Ycy.TimerSetting(change));
            LanFixture.Poll(Ycy);
            Assert.Equal(change.Schedule, Ycy.Schedule);
        }

        [Fact]
        public void DebugInfoDecodesValuesAndDebugFailReportsCode123()
        {
            LanFixture.Poll(Yc);
            Assert.Contains("運転モード設定=暖房", house.GetDebugInfo());
            // DebugFail runs as the action, and the callback must report failure with code 123 and
            // put the unit in FAIL.
            Assert.Equal((true, "123"), LanFixture.Poll(Yc, Yc.DebugFail));
            Assert.Equal(ADevice.DEVICE_STATE_FAIL, Yc.State);
            LanFixture.Poll(Yc);
        }

        [Fact]
        public void DuplicateSharesNothingAndCarriesNoEnl()
        {
            LanFixture.Poll(Yc);
            // Duplicate gives a detached copy: no Enl, new Sys objects pointing back at the copy,
            // and its own Schedule array, so editing the copy does not change the live unit's
            // Schedule.
            var copy = Yc.Duplicate();
            Assert.Null(copy.Enl);
            Assert.NotNull(Yc.Enl);
            Assert.NotSame(Yc.Sys[0], copy.Sys[0]);
            Assert.Same(copy, copy.Sys[0].Dev);
            copy.Schedule[0] ^= 0xFF;
            Assert.NotEqual(Yc.Schedule[0], copy.Schedule[0]);
        }
    }
}
