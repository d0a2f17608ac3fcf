/*
 * Tracks one air-conditioning unit over an Enl link: it polls the unit, decodes the replies into
 * power, mode, outing, per-system and timer state, and sends set frames built from an edited copy.
 * The constructor hooks ReceiveCb to the link and asks for the initial layout and both timers. The
 * first reply that carries initial data builds the system slots in initDevice. UpdateInfo polls
 * the unit and marks it failed after repeated silence; ReceiveCb keeps each raw value in _vals and
 * notifies UpdateValCb. Duplicate gives a copy with no link, and DevSetting, TimerSetting and
 * SysSetting compare that copy with this instance to build frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AiryRemocon.Models
{
    /// <summary>
    /// The device keeps its reported state in private backing fields. ReceiveCb writes those fields
    /// directly, so decoded replies skip the setters' range checks and never trigger the frame that
    /// the Outing setter sends.
    /// </summary>
    [Serializable]
    public class ADevice
    {
        /// <summary>
        /// fail is true on an alarm or a timeout; err carries the decoded error text, or is null
        /// when there is none.
        /// </summary>
        public delegate void UpdateCb(bool fail, string err=null);

        public const int DEVICE_POWER_OFF = 0;
        public const int DEVICE_POWER_ON = 1;

        /// <summary>
        /// The order of these values matters: the State setter accepts only DISABLE through
        /// DEHUM_STRING, and DevSetting treats every value from DEHUM_WEAK upward as a dehumidify
        /// level.
        /// </summary>
        public const int DEVICE_STATE_DISABLE = 0;
        public const int DEVICE_STATE_FAIL = 1;
        public const int DEVICE_STATE_OPERATIONAL = 2;
        public const int DEVICE_STATE_HEAT = 3;
        public const int DEVICE_STATE_COOL = 4;
        public const int DEVICE_STATE_DEHUM_WEAK = 5;
        public const int DEVICE_STATE_DEHUM_MID = 6;
        public const int DEVICE_STATE_DEHUM_STRING = 7;

        public const int DEVICE_BASE_INDIVISUAL = 0;
        public const int DEVICE_BASE_NORMAL = 1;

        public const int DEVICE_OUTING_OFF = 0;
        public const int DEVICE_OUTING_ON = 1;

        /// <summary>
        /// Bytes per timer table; Schedule holds two tables back to back, 144 bytes in all.
        /// </summary>
        public const int TIMER_SIZE = 24 * 3;

        /// <summary>
        /// Number of slots in _sys; SysNum exposes all four only when Is1801 is set.
        /// </summary>
        private const int _sysnumMax = 4;

        /// <summary>
        /// Invoked after every decoded reply and on timeout or DebugFail; Duplicate detaches it
        /// while copying.
        /// </summary>
        public UpdateCb UpdateValCb;
        /// <summary>
        /// Counts polls sent since the last reply; ReceiveCb resets it to zero on every reply.
        /// </summary>
        private int _updateCount;
        /// <summary>
        /// Stays null until initDevice runs. Each slot's Idx is its array position, and its
        /// ActualIdx is the position of its record in the unit's data, or -1 when the slot is
        /// unused.
        /// </summary>
        private Devsys[] _sys;

        public Enl Enl { get; set; }
        public bool Enabled { get; set; }
        public Devsys[] Sys { get { return _sys; } }
        public int SysNum { get {
                // Before initDevice has built the slots this is 0, so the per-system loops in
                // ReceiveCb do nothing. Without Is1801 only actual indices 0 to 2 are decoded,
                // even when a slot maps to 3.
                if (_sys != null) { return Is1801 ? _sysnumMax : 3; }
                return 0;
            }
        }
        public string Name { get; set; }
        private int power;
        public int Power
        {
            get { return power; }
            // Out-of-range values are ignored silently and the old value is kept.
            set { if ((DEVICE_POWER_OFF <= value) && (value <= DEVICE_POWER_ON)) { power = value; } }
        }
        private int state;
        public int State
        {
            get { return state; }
            set { if ((DEVICE_STATE_DISABLE <= value) && (value <= DEVICE_STATE_DEHUM_STRING)) { state = value; } }
        }
        private int baseMode = DEVICE_BASE_NORMAL;
        public int BaseMode {
            get { return baseMode; }
            set { if ((DEVICE_BASE_INDIVISUAL <= value) && (value <= DEVICE_BASE_NORMAL)) { baseMode = value; } }
        }
        private int outing;
        public int Outing
        {
            get { return outing; }
            set {
                // Unlike the other setters, a valid value is sent to the unit at once whenever a
                // link is present. A copy made by Duplicate has no link, so setting this on a copy
                // changes only the copy.
                if ((DEVICE_OUTING_OFF <= value) && (value <= DEVICE_OUTING_ON)) {
                    outing = value;
                    if (this.Enl != null)
                    {
                        EnlFrame param = new EnlFrame(this.Enl, Enl.ESV_SetC);
                        // The payload starts from the last received system-common bytes, so a
                        // reply holding that code must have arrived first. The payload is at least
                        // two bytes long so that byte 1, the outing flag, always exists; ReceiveCb
                        // decodes 0x31 there as on.
                        Byte[] d = new byte[Math.Max(2, _vals[Enl.EPC_AIRCON_SYSTEM_COMMON].Length)];
                        Array.Copy(_vals[Enl.EPC_AIRCON_SYSTEM_COMMON], d, _vals[Enl.EPC_AIRCON_SYSTEM_COMMON].Length);
                        d[1] = (byte)((outing == DEVICE_OUTING_ON) ? 0x31 : 0x30);
                        param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_SYSTEM_COMMON, d));
                        Controller.SendFrame(param);
                    }
                }
            }
        }
        public int OutTemp { get; set; }
        public Byte[] Schedule { get; set; }
        public ConfigName ConfName { get; set; }
        private Dictionary<byte, byte[]> _vals = new Dictionary<byte, byte[]>();
        public bool Is1801 { get; set; }
        public bool NoName { get; set; }
        /// <summary>
        /// Enabled stays false until the first initial-data reply reaches initDevice through
        /// ReceiveCb. The handler is attached before the request is sent so that the reply is not
        /// missed.
        /// </summary>
        public ADevice(Enl enl)
        {
            this.Enl = enl;
            this.Enabled = false;
            this.Schedule = new byte[TIMER_SIZE * 2];

            this.Enl.EnlRecvCb += ReceiveCb;
            this.ReadName();

            EnlFrame param = new EnlFrame(enl, Enl.ESV_Get);
            param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_INITIAL));
            param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_TIMER1));
            param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_TIMER2));
            Controller.SendFrame(param);
        }

        public void ReadName()
        {
            // Matches the link's Production value against the configured name Ids; when several
            // match, the first one is used.
            var list = from n in Config.Names where this.Enl.Production.Equals(n.Id) select n;
            if (0 < list.Count())
            {
                this.ConfName = list.First<ConfigName>();
                this.NoName = false;
                return;
            }
            // When no entry exists, a new one keyed by Production is added to the shared
            // Config.Names list. NoName marks that the device has no configured name yet.
            this.ConfName = new ConfigName();
            this.ConfName.Id = this.Enl.Production;
            Config.Names.Add(this.ConfName);
            this.NoName = true;
        }
        public ADevice Duplicate()
        {
            ADevice ret = null;
            // The link and the callback are set to null while the deep copy runs, so the copy is
            // taken without them; both are restored before the lock is released. The lock keeps
            // two concurrent Duplicate calls from seeing the nulled fields.
            lock (this)
            {
                Enl enlTmp = this.Enl;
                this.Enl = null;
                UpdateCb cbTmp = UpdateValCb;
                UpdateValCb = null;
                ret = Common.CopyHelper.DeepCopy<ADevice>(this);
                this.Enl = enlTmp;
                UpdateValCb = cbTmp;
            }
            return ret;
        }
        public void UpdateInfo()
        {
            if ((this.Enl == null) || (!this.Enl.Enable)) { return; }

            // The count is post-incremented, so the calls made with counts 0, 1 and 2 each send a
            // poll. A fourth call with no reply in between finds 3, resets the count and reports
            // failure. Any reply resets the count through ReceiveCb.
            if (this._updateCount++ < 3)
            {
                EnlFrame param = new EnlFrame(this.Enl, Enl.ESV_Get);
                param.Epc.Add(new EnlEpc(Enl.EPC_SUPER_OPERATING_STATUS));
                param.Epc.Add(new EnlEpc(Enl.EPC_SUPER_FAIL_STATUS));
                param.Epc.Add(new EnlEpc(Enl.EPC_SUPER_MANUFACTURE_SPECIFIC_ERROR_CODE));
                // Both OPERATION_MODE and RELATIVE are requested, because the dehumidify level
                // comes from the humidity value. FAIL_STATUS is requested before the error code
                // because ReceiveCb reads the code only after an alarm has been seen in the same
                // reply.
                param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_OPERATION_MODE));
                param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_RELATIVE));
                param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_OUTERN_TEMP));
                param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_SYSTEM_COMMON));
                param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_SYSTEM));
                param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_USER_INITIAL));
                param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_MISC_INFO));
                param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_TIMER1));
                param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_TIMER2));
                Controller.SendFrame(param);
            }
            else
            {
                this._updateCount = 0;
                disableDevice();
                if (UpdateValCb != null) { 
                    UpdateValCb(true, "未接続");
                }
            }
        }
        /// <summary>
        /// change is usually an edited copy of this device. Power and mode are only sent, and this
        /// instance's values change later, when a reply is decoded. BaseMode is stored locally and
        /// no frame is sent for it.
        /// </summary>
        public void DevSetting(ADevice change)
        {
            if (this.Enl != null)
            {
                if (change.Power != this.Power)
                {
                    EnlFrame param = new EnlFrame(this.Enl, Enl.ESV_SetC);
                    // ON is sent as 0x30 and any other value as 0x31, which mirrors the decoding
                    // in ReceiveCb.
                    Byte[] d = new byte[]{(byte)((change.Power == DEVICE_POWER_ON)?0x30:0x31)};
                    param.Epc.Add(new EnlEpc(Enl.EPC_SUPER_OPERATING_STATUS, d));
                    Controller.SendFrame(param);
                }
                if (change.State != this.State)
                {
                    EnlFrame param = new EnlFrame(this.Enl, Enl.ESV_SetC);
                    // HEAT maps to 0x43 and COOL to 0x42; every other state, including the three
                    // dehumidify levels, maps to 0x44.
                    Byte[] d = new byte[] { (byte)((change.State == DEVICE_STATE_HEAT) ? 0x43 : ((change.State == DEVICE_STATE_COOL) ? 0x42 : 0x44)) };
                    param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_OPERATION_MODE, d));
                    // A dehumidify level is sent as a humidity byte in the same frame: WEAK is
                    // 0x46, MID is 0x3C and any higher state is 0x32. ReceiveCb reads these same
                    // bytes back into the level.
                    if (DEVICE_STATE_DEHUM_WEAK <= change.State)
                    {
                        d = new byte[] { (byte)(
                            (change.State == DEVICE_STATE_DEHUM_WEAK) ? 0x46 : (
                            (change.State == DEVICE_STATE_DEHUM_MID) ? 0x3C : 0x32)
                            ) };
                        param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_RELATIVE, d));
                    }
                    Controller.SendFrame(param);
                }
                if (change.BaseMode != this.BaseMode)
                {
                    this.BaseMode = change.BaseMode;
                }
            }
        }
        /// <summary>
        /// Both timer tables are always sent in one frame, whether or not they changed.
        /// change.Schedule must hold at least 2 * TIMER_SIZE bytes: the first 72 bytes go to TIMER1
        /// and the next 72 to TIMER2.
        /// </summary>
        public void TimerSetting(ADevice change)
        {
            if (this.Enl != null)
            {
                EnlFrame param = new EnlFrame(this.Enl, Enl.ESV_SetC);
                Byte[] d = new Byte[TIMER_SIZE];
                Array.Copy(change.Schedule, 0, d, 0, TIMER_SIZE);
                param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_TIMER1, d));
                d = new Byte[TIMER_SIZE];
                Array.Copy(change.Schedule, TIMER_SIZE, d, 0, TIMER_SIZE);
                param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_TIMER2, d));
                Controller.SendFrame(param);
            }
        }
        public void SysSetting(Devsys change)
        {
            // A slot with a negative ActualIdx has no record in the unit's data, so nothing is
            // sent for it. change.Idx picks the slot in _sys to compare against, and ActualIdx
            // picks the record to write.
            if ((this.Enl != null) && (0 <= change.ActualIdx))
            {
                EnlFrame param = new EnlFrame(this.Enl, Enl.ESV_SetC);

                // The payload starts from the last reported system bytes, and only changed fields
                // are overwritten. The other systems are therefore sent back exactly as the unit
                // last reported them. Each system has a 7-byte record; with ActualIdx 2, for
                // example, state is at byte 14, temperature at 15, flow at 16 and the timer bytes
                // at 17 and 20.
                Byte[] d = new Byte[_vals[Enl.EPC_AIRCON_SYSTEM].Length];
                Array.Copy(_vals[Enl.EPC_AIRCON_SYSTEM], d, _vals[Enl.EPC_AIRCON_SYSTEM].Length);
                if (change.State != _sys[change.Idx].State)
                {
                    // ON is written as 0x31, KEEP as 0x32 and anything else as 0x30, matching the
                    // decode in ReceiveCb.
                    d[change.ActualIdx * 7] = (byte)((change.State == Devsys.SYSTEM_STATE_ON) ? 0x31 : ((change.State == Devsys.SYSTEM_STATE_KEEP) ? 0x32 : 0x30));
                }
                if (change.SetTemp != _sys[change.Idx].SetTemp)
                {
                    // The set temperature is written as one raw byte, truncated to its low eight
                    // bits.
                    d[change.ActualIdx * 7 + 1] = (byte)(change.SetTemp);
                }
                if (change.Flow != _sys[change.Idx].Flow)
                {
                    d[change.ActualIdx * 7 + 2] = (byte)((change.Flow == Devsys.SYSTEM_FLOW_AUTO) ? 0x41 : ((change.Flow == Devsys.SYSTEM_FLOW_WEAK) ? 0x31 : 0x32));
                }
                if (change.TimerMode != _sys[change.Idx].TimerMode)
                {
                    // Byte +3 is set to 0x30, and byte +6 to 0x31 for RECOM and 0x30 otherwise.
                    // ReceiveCb reads 0x30 in both bytes as SYSTEM_TIMER_OFF.
                    d[change.ActualIdx * 7 + 3] = 0x30;
                    d[change.ActualIdx * 7 + 6] = (byte)((change.TimerMode == Devsys.SYSTEM_TIMER_RECOM) ? 0x31 : 0x30);
                }
                if (Is1801 && (change.FloorMode != _sys[change.Idx].FloorMode))
                {
                    // Floor settings sit after the four 7-byte records, at byte 28 + ActualIdx.
                    // OFF is 0x40, WEAK 0x41, MIDDLE 0x42 and any other value 0x43.
                    d[28 + change.ActualIdx] = (byte)((change.FloorMode == Devsys.SYSTEM_FLOOR_OFF) ? 0x40 : ((change.FloorMode == Devsys.SYSTEM_FLOOR_WEAK) ? 0x41 : ((change.FloorMode == Devsys.SYSTEM_FLOOR_MIDDLE) ? 0x42 : 0x43)));
                }

                param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_SYSTEM, d));
                Controller.SendFrame(param);
                
                // The sensor flag is stored under a different code, so it goes out as a second
                // frame after the system frame. It is built from the last received user-initial
                // bytes, with byte 27 + ActualIdx overwritten.
                if (change.SensorMode != _sys[change.Idx].SensorMode)
                {
                    param = new EnlFrame(this.Enl, Enl.ESV_SetC);

                    d = new Byte[_vals[Enl.EPC_AIRCON_USER_INITIAL].Length];
                    Array.Copy(_vals[Enl.EPC_AIRCON_USER_INITIAL], d, _vals[Enl.EPC_AIRCON_USER_INITIAL].Length);
                    d[27 + change.ActualIdx] = (byte)((change.SensorMode == Devsys.SYSTEM_SENSOR_ON) ? 0x31 : 0x30);
                    param.Epc.Add(new EnlEpc(Enl.EPC_AIRCON_USER_INITIAL, d));
                    Controller.SendFrame(param);
                }
            }
        }
        /// <summary>
        /// Builds a text report: a header from the link, then every stored raw value in code order,
        /// each followed by the decoded fields of the codes it knows. Dumps longer than 40 bytes
        /// wrap onto indented lines; a 95-byte value, for example, prints bytes 0–39, then 40–79,
        /// then the last 15.
        /// </summary>
        public string GetDebugInfo()
        {
            String s = Name + " " + Enl.Ip + ": " + Enl.Eoj.ToString("x6") + ", id=" + Enl.Id + ",";
            s += " loc=" + Enl.Location.ToString("x2") + ", product=" + Enl.Product
                + ", serial=" + Enl.Production + "\n";
            foreach (KeyValuePair<byte, byte[]> pair in _vals.OrderBy((c) => c.Key))
            {
                if (pair.Value.Count() <= 40)
                {
                    s += "  " + pair.Key.ToString("x2") + ": " + BitConv.Dump(pair.Value) + "\n";
                }
                else
                {
                    s += "  " + pair.Key.ToString("x2") + ": " + BitConv.Dump(pair.Value, 0, 40) + "\n";
                    for (int j = 40; j < pair.Value.Count(); j += 40)
                    {
                        s += "      " + BitConv.Dump(pair.Value, j, ((j+40) < pair.Value.Count())?40:(pair.Value.Count() - j)) + "\n";
                    }
                }

                // Each byte is decoded with convValue, which indexes its table by the byte minus a
                // base value. The system records are read at offsets 0, 7, 14 and 21, using the
                // same 7-byte stride as SysSetting.
                switch (pair.Key)
                {
                    case Enl.EPC_SUPER_OPERATING_STATUS:
                        String[] s1 = { "ON", "OFF" };
                        s += "    動作状態=" + convValue(pair.Value[0], 0x30, s1);
                        break;
                    case Enl.EPC_SUPER_FAIL_STATUS:
                        String[] s2 = { "異常発生有", "異常発生無" };
                        s += "    異常発生状態=" + convValue(pair.Value[0], 0x41, s2);
                        break;
                    case Enl.EPC_AIRCON_OPERATION_MODE:
                        String[] s3 = { "その他", "自動", "冷房", "暖房", "除湿", "送風" };
                        s += "    運転モード設定=" + convValue(pair.Value[0], 0x40, s3);
                        break;
                    case Enl.EPC_AIRCON_RELATIVE:
                        s += "    除湿モード時相対湿度設定値=" + String.Format("{0}", pair.Value[0])+"\n";
                        break;
                    case Enl.EPC_AIRCON_OUTERN_TEMP:
                        s += "    外気温計測値=" + String.Format("{0}", BitConv.ReadS8(pair.Value, 0))+"\n";
                        break;
                    case Enl.EPC_AIRCON_SYSTEM_COMMON:
                        String[] s4 = { "OFF", "弱", "強" };
                        String[] s5 = { "OFF", "おでかけ" };
                        s += "    送風設定=" + convValue(pair.Value[0], 0x30, s4)+"\n";
                        s += "    おでかけ設定=" + convValue(pair.Value[1], 0x30, s5);
                        break;
                    case Enl.EPC_AIRCON_SYSTEM:
                        String[] s6 = { "OFF", "通常", "キープ" };
                        String[] s7 = { "弱", "強", "自動" };
                        String[] s8 = { "OFF", "入タイマー予約", "切タイマー予約" };
                        String[] s9 = { "OFF", "おすすめ1", "おすすめ2", "おすすめ3" };
                        String[] s10 = { "切", "低", "中", "高" };
                        s += "    A系統運転設定=" + convValue(pair.Value[0], 0x30, s6)+"\n";
                        s += "    A系統設定温度設定=" + String.Format("{0}", pair.Value[1])+"\n";
                        // Flow uses 0x31 as its base, so 0x41 gives index 16, which is past the
                        // table; convValue then returns the third entry, the same as passing the
                        // extra text.
                        s += "    A系統風量設定=" + convValue(pair.Value[2], 0x31, s7, s7[2])+"\n";
                        s += "    A系統入切タイマー設定=" + convValue(pair.Value[3], 0x30, s8)+"\n";
                        s += "    A系統おすすめタイマー設定=" + convValue(pair.Value[6], 0x30, s9)+"\n";
                        s += "    B系統運転設定=" + convValue(pair.Value[7], 0x30, s6)+"\n";
                        s += "    B系統設定温度設定=" + String.Format("{0}", pair.Value[8])+"\n";
                        s += "    B系統風量設定=" + convValue(pair.Value[9], 0x31, s7, s7[2])+"\n";
                        s += "    B系統入切タイマー設定=" + convValue(pair.Value[10], 0x30, s8)+"\n";
                        s += "    B系統おすすめタイマー設定=" + convValue(pair.Value[13], 0x30, s9)+"\n";
                        s += "    C系統運転設定=" + convValue(pair.Value[14], 0x30, s6)+"\n";
                        s += "    C系統設定温度設定=" + String.Format("{0}", pair.Value[15])+"\n";
                        s += "    C系統風量設定=" + convValue(pair.Value[16], 0x31, s7, s7[2])+"\n";
                        s += "    C系統入切タイマー設定=" + convValue(pair.Value[17], 0x30, s8)+"\n";
                        s += "    C系統おすすめタイマー設定=" + convValue(pair.Value[20], 0x30, s9)+"\n";
                        s += "    D系統運転設定=" + convValue(pair.Value[21], 0x30, s6)+"\n";
                        s += "    D系統設定温度設定=" + String.Format("{0}", pair.Value[22])+"\n";
                        s += "    D系統風量設定=" + convValue(pair.Value[23], 0x31, s7, s7[2])+"\n";
                        s += "    D系統入切タイマー設定=" + convValue(pair.Value[24], 0x30, s8)+"\n";
                        s += "    D系統おすすめタイマー設定=" + convValue(pair.Value[27], 0x30, s9)+"\n";
                        if (Is1801)
                        {
                            s += "    A系統床温度設定=" + convValue(pair.Value[28], 0x40, s10)+"\n";
                            s += "    B系統床温度設定=" + convValue(pair.Value[29], 0x40, s10)+"\n";
                            s += "    C系統床温度設定=" + convValue(pair.Value[30], 0x40, s10)+"\n";
                            s += "    D系統床温度設定=" + convValue(pair.Value[31], 0x40, s10)+"\n";
                        }
                        break;
                    case Enl.EPC_AIRCON_INITIAL:
                        String[] s11 = { "0FF", "Ab", "AC", "bC", "AbC", "Ad", "bd", "Cd", "Abd", "ACd", "bCd", "AbCd" };
                        String[] s12 = { "0FF", "UF", "A2", "A4", "C1", "C2" };
                        String[] s13 = { "b", "Ab", "bC", "AbC", "A", "C", "AC", "Ad", "bd", "Cd", "Abd", "ACd", "bCd統合", "AbCd" };
                        String[] s14 = { "なし", "あり", "機能なし" };
                        String[] s15 = { "OFF", "A系統", "B系統", "C系統", "D系統" };
                        s += "    系統統合設定=" + convValue(pair.Value[0], 0x30, s11)+"\n";
                        s += "    A系統吹き出し先設定=" + convValue(pair.Value[1], 0x30, s12)+"\n";
                        s += "    B系統吹き出し先設定=" + convValue(pair.Value[2], 0x30, s12)+"\n";
                        s += "    C系統吹き出し先設定=" + convValue(pair.Value[3], 0x30, s12)+"\n";
                        s += "    D系統吹き出し先設定=" + convValue(pair.Value[4], 0x30, s12)+"\n";
                        s += "    送風系統選択設定=" + convValue(pair.Value[28], 0, s13)+"\n";
                        s += "    人感センサありなし設定=" + Convert.ToString(pair.Value[29], 2) + "\n";
                        s += "    D系統ありなし設定=" + convValue(pair.Value[39], 0x30, s14, s14[2])+"\n";
                        s += "    本体製造番号=" + BitConv.ReadAscii(pair.Value, 40, 12) + "\n";
                        // The hot-water link bytes at 54–61 are printed only for Is1801 units
                        // whose data reaches byte 61.
                        if (Is1801 && (61 < pair.Value.Length))
                        {
                            s += "    温水H1-A系統連携先設定=" + convValue(pair.Value[54], 0, s15) + "\n";
                            s += "    温水H1-B系統連携先設定=" + convValue(pair.Value[55], 0, s15) + "\n";
                            s += "    温水H1-C系統連携先設定=" + convValue(pair.Value[56], 0, s15) + "\n";
                            s += "    温水H1-D系統連携先設定=" + convValue(pair.Value[57], 0, s15) + "\n";
                            s += "    温水H2-A系統連携先設定=" + convValue(pair.Value[58], 0, s15) + "\n";
                            s += "    温水H2-B系統連携先設定=" + convValue(pair.Value[59], 0, s15) + "\n";
                            s += "    温水H2-C系統連携先設定=" + convValue(pair.Value[60], 0, s15) + "\n";
                            s += "    温水H2-D系統連携先設定=" + convValue(pair.Value[61], 0, s15) + "\n";
                        }
                        break;
                    case Enl.EPC_AIRCON_USER_INITIAL:
                        String[] s16 = { "なし", "あり" };
                        s += "    A系統キープ運転ありなし設定=" + convValue(pair.Value[0], 0x30, s16);
                        s += "    B系統キープ運転ありなし設定=" + convValue(pair.Value[5], 0x30, s16);
                        s += "    C系統キープ運転ありなし設定=" + convValue(pair.Value[10], 0x30, s16);
                        s += "    D系統キープ運転ありなし設定=" + convValue(pair.Value[15], 0x30, s16);
                        break;
                    case Enl.EPC_AIRCON_MISC_INFO:
                        s += "    A系統測定温度=" + String.Format("{0}", BitConv.ReadS8(pair.Value, 0)) + "\n";
                        s += "    B系統測定温度=" + String.Format("{0}", BitConv.ReadS8(pair.Value, 1)) + "\n";
                        s += "    C系統測定温度=" + String.Format("{0}", BitConv.ReadS8(pair.Value, 2)) + "\n";
                        s += "    D系統測定温度=" + String.Format("{0}", BitConv.ReadS8(pair.Value, 3)) + "\n";
                        break;
                }
            }
            return s;
        }

        /// <summary>
        /// Simulates a failure the same way a timeout does: the device is disabled and the callback
        /// gets fail set to true.
        /// </summary>
        public void DebugFail()
        {
            disableDevice();
            if (this.UpdateValCb != null)
            {
                this.UpdateValCb(true, "123");
            }
        }

        /// <summary>
        /// Table lookup with a fallback. For example, val 0x32 with start 0x30 returns table[2].
        /// Any index that falls outside the table, whether negative or too large, throws, and the
        /// catch returns extra when one is given and "?" otherwise.
        /// </summary>
        private String convValue(byte val, int start, String[] table, String extra=null)
        {
            try
            {
                return table[val - start];
            }
            catch
            {
                if (extra != null)
                {
                    return extra;
                }
                return "?";
            }
        }
        private void ReceiveCb(Enl enl, List<EnlEpc> epc)
        {
            // Any reply counts as contact, so UpdateInfo's count of unanswered polls starts again.
            this._updateCount = 0;
            bool alarm = false;
            String err = null;

            // The slots are built from the first initial-data entry, and only once. This runs
            // before the main loop so that system records in the same reply can already be mapped
            // to slots.
            var list = from e in epc where (e.Epc == Enl.EPC_AIRCON_INITIAL) && (e.Pdc != 0) && (e.Edt != null) && (0 < e.Edt.Length) select e;
            if ((_sys == null) && (0 < list.Count())){
                this.initDevice(list.First<EnlEpc>());
            }
            // The humidity byte is found before the loop because the operation mode may come
            // earlier in the list than the humidity value, and the dehumidify level depends on it.
            // When this reply has no humidity value, the stored one is used; if none is stored,
            // the lookup throws and runMode stays 0.
            byte runMode = 0;
            var list1 = from e in epc where (e.Epc == Enl.EPC_AIRCON_RELATIVE) && (e.Pdc != 0) && (e.Edt != null) && (0 < e.Edt.Length) select e;
            if (0 < list1.Count())
            {
                runMode = list1.First<EnlEpc>().Edt[0];
            }
            else
            {
                try
                {
                    runMode = this._vals[Enl.EPC_AIRCON_RELATIVE][0];
                }
                catch (Exception)
                {
                }
            }

            foreach (EnlEpc e in epc)
            {
                // Entries with no data are skipped and leave their stored value untouched. Any
                // other entry replaces the raw bytes in _vals, which later serve as the base for
                // the write payloads in Outing and SysSetting.
                if ((e.Pdc == 0) || (e.Edt == null) || (e.Edt.Length == 0)) { continue; }
                this._vals[e.Epc] = e.Edt;
                switch (e.Epc)
                {
                    case Enl.EPC_SUPER_OPERATING_STATUS:
                        this.power = (e.Edt[0] == 0x30) ? DEVICE_POWER_ON : DEVICE_POWER_OFF;
                        break;
                    case Enl.EPC_SUPER_FAIL_STATUS:
                        alarm = (e.Edt[0] == 0x41);
                        break;
                    case Enl.EPC_SUPER_MANUFACTURE_SPECIFIC_ERROR_CODE:
                        // The error text is read only when the fail status in this same reply
                        // reported 0x41 and the code's first byte is 0x03. The text starts at byte
                        // 4.
                        if ((e.Edt[0] == 0x03) && alarm)
                        {
                            err = BitConv.ReadAscii(e.Edt, 4);
                        }
                        break;
                    case Enl.EPC_AIRCON_OPERATION_MODE:
                        // Mode bytes that are not recognised leave the state at DISABLE. For 0x44
                        // the level comes from runMode: 0x46 gives WEAK, 0x3c MID and 0x32 STRING.
                        // Any other humidity value also leaves DISABLE.
                        this.state = DEVICE_STATE_DISABLE;
                        switch (e.Edt[0])
                        {
                            case 0x42:
                                this.state = DEVICE_STATE_COOL;
                                break;
                            case 0x43:
                                this.state = DEVICE_STATE_HEAT;
                                break;
                            case 0x44:
                                if (runMode == 0x46)
                                {
                                    this.state = DEVICE_STATE_DEHUM_WEAK;
                                }
                                else if (runMode == 0x3c)
                                {
                                    this.state = DEVICE_STATE_DEHUM_MID;
                                }
                                else if (runMode == 0x32)
                                {
                                    this.state = DEVICE_STATE_DEHUM_STRING;
                                }
                                break;
                        }
                        break;
                    case Enl.EPC_AIRCON_RELATIVE:
                        // A humidity value changes the state only when the unit is already in a
                        // dehumidify level, so it never turns a heat or cool state into
                        // dehumidify.
                        if ((this.state == DEVICE_STATE_DEHUM_WEAK) || (this.state == DEVICE_STATE_DEHUM_MID) || (this.state == DEVICE_STATE_DEHUM_STRING))
                        {
                            switch (e.Edt[0])
                            {
                                case 0x46:
                                    this.state = DEVICE_STATE_DEHUM_WEAK;
                                    break;
                                case 0x3c:
                                    this.state = DEVICE_STATE_DEHUM_MID;
                                    break;
                                case 0x32:
                                    this.state = DEVICE_STATE_DEHUM_STRING;
                                    break;
                            }
                        }
                        break;
                    case Enl.EPC_AIRCON_OUTERN_TEMP:
                        // The power value here is the one already decoded in this reply, or an
                        // earlier one if this reply has none. While the unit is off, the default
                        // constant replaces the measured value.
                        if (this.power == DEVICE_POWER_ON)
                        {
                            this.OutTemp = BitConv.ReadS8(e.Edt, 0);
                        }
                        else
                        {
                            this.OutTemp = Enl.EPC_AIRCON_OUTERN_TEMP_DEFAULT;
                        }
                        break;
                    case Enl.EPC_AIRCON_SYSTEM_COMMON:
                        if (1 < e.Edt.Length)
                        {
                            // This writes the field directly, so the Outing setter's frame is not
                            // sent back to the unit.
                            this.outing = (e.Edt[1] == 0x31) ? DEVICE_OUTING_ON : DEVICE_OUTING_OFF;
                        }
                        break;
                    case Enl.EPC_AIRCON_SYSTEM:
                        // The record for actual index i is decoded only when some slot maps to it
                        // and all 7 bytes are present. Index 3, for example, needs at least 28
                        // bytes.
                        for (int i = 0; i < this.SysNum; ++i)
                        {
                            var list2 = from s in _sys where s.ActualIdx == i select s;
                            if ((0 < list2.Count()) && (7 * i + 6 < e.Edt.Length))
                            {
                                Devsys dtmp = list2.First<Devsys>();
                                switch (e.Edt[7 * i])
                                {
                                    case 0x30:
                                        // Unknown values fall to SYSTEM_STATE_DISABLE.
                                        dtmp.State = Devsys.SYSTEM_STATE_OFF;
                                        break;
                                    case 0x31:
                                        dtmp.State = Devsys.SYSTEM_STATE_ON;
                                        break;
                                    case 0x32:
                                        dtmp.State = Devsys.SYSTEM_STATE_KEEP;
                                        break;
                                    default:
                                        dtmp.State = Devsys.SYSTEM_STATE_DISABLE;
                                        break;
                                }
                                dtmp.SetTemp = e.Edt[7 * i + 1];
                                // Unknown flow bytes fall back to SYSTEM_FLOW_AUTO.
                                switch (e.Edt[7 * i + 2])
                                {
                                    case 0x31:
                                        dtmp.Flow = Devsys.SYSTEM_FLOW_WEAK;
                                        break;
                                    case 0x32:
                                        dtmp.Flow = Devsys.SYSTEM_FLOW_STRING;
                                        break;
                                    case 0x41:
                                        dtmp.Flow = Devsys.SYSTEM_FLOW_AUTO;
                                        break;
                                    default:
                                        dtmp.Flow = Devsys.SYSTEM_FLOW_AUTO;
                                        break;
                                }
                                // A non-0x30 byte at +3 means an on/off timer; otherwise byte +6
                                // chooses between OFF and RECOM.
                                if (e.Edt[7 * i + 3] == 0x30)
                                {
                                    if (e.Edt[7 * i + 6] == 0x30)
                                    {
                                        dtmp.TimerMode = Devsys.SYSTEM_TIMER_OFF;
                                    }
                                    else
                                    {
                                        dtmp.TimerMode = Devsys.SYSTEM_TIMER_RECOM;
                                    }
                                }
                                else
                                {
                                    dtmp.TimerMode = Devsys.SYSTEM_TIMER_ON;
                                }
                                // Floor bytes are decoded only for Is1801 units and only when they
                                // are present; unknown values fall back to OFF.
                                if (this.Is1801 && (28 + i < e.Edt.Length))
                                {
                                    switch (e.Edt[28 + i])
                                    {
                                        case 0x41:
                                            dtmp.FloorMode = Devsys.SYSTEM_FLOOR_WEAK;
                                            break;
                                        case 0x42:
                                            dtmp.FloorMode = Devsys.SYSTEM_FLOOR_MIDDLE;
                                            break;
                                        case 0x43:
                                            dtmp.FloorMode = Devsys.SYSTEM_FLOOR_STRING;
                                            break;
                                        case 0x40:
                                            dtmp.FloorMode = Devsys.SYSTEM_FLOOR_OFF;
                                            break;
                                        default:
                                            dtmp.FloorMode = Devsys.SYSTEM_FLOOR_OFF;
                                            break;
                                    }
                                }
                            }
                        }
                        break;
                    case Enl.EPC_AIRCON_USER_INITIAL:
                        for (int i = 0; i < this.SysNum; ++i)
                        {
                            var list3 = from s in _sys where s.ActualIdx == i select s;
                            if ((0 < list3.Count()) && (27 + i < e.Edt.Length))
                            {
                                Devsys dtmp = list3.First<Devsys>();
                                dtmp.SensorMode = (e.Edt[27 + i] == 0x31) ? Devsys.SYSTEM_SENSOR_ON : Devsys.SYSTEM_SENSOR_OFF;
                            }
                        }
                        break;
                    case Enl.EPC_AIRCON_TIMER1:
                        // The copy is bounded by the declared size, the actual length and 72
                        // bytes, so a short or oversized value can never overrun its half of
                        // Schedule.
                        Array.Copy(e.Edt, 0, this.Schedule, 0, Math.Min(Math.Min(e.Pdc, e.Edt.Length), TIMER_SIZE));
                        break;
                    case Enl.EPC_AIRCON_TIMER2:
                        Array.Copy(e.Edt, 0, this.Schedule, TIMER_SIZE, Math.Min(Math.Min(e.Pdc, e.Edt.Length), TIMER_SIZE));
                        break;
                    case Enl.EPC_AIRCON_MISC_INFO:
                        for (int i = 0; i < this.SysNum; ++i)
                        {
                            var list3 = from s in _sys where s.ActualIdx == i select s;
                            if ((0 < list3.Count()) && (i < e.Edt.Length))
                            {
                                Devsys dtmp = list3.First<Devsys>();
                                dtmp.GetTemp = BitConv.ReadS8(e.Edt, i);
                            }
                        }
                        break;
                }
            }
            // An alarm puts the device into the failed state before the callback runs. The
            // callback is called on every reply, with fail equal to the alarm flag.
            if (alarm)
            {
                disableDevice();
            }
            if (this.UpdateValCb != null)
            {
                this.UpdateValCb(alarm, err);
            }
        }
        /// <summary>
        /// Called once, with the first non-empty initial-data entry. It sets Is1801, maps the four
        /// slots to records in the unit's data and then sets Enabled.
        /// </summary>
        private void initDevice(EnlEpc epc)
        {
            this.Is1801 = false;
            // Is1801 requires one of two product strings, bits 4–6 of Location equal to 3 (0x35
            // gives 3, for example), a declared size of at least 57, and a 0x04 in any of bytes
            // 54–57. Byte 57 is checked only when it is present.
            if ((this.Enl.Product.Equals("YCY-4043SNX") || this.Enl.Product.Equals("YCY-5643SNX"))
                && (((this.Enl.Location >> 4) & 7) == 3) && (57 <= epc.Pdc))
            {
                if ((epc.Edt[54] == 0x04)
                    || (epc.Edt[55] == 0x04)
                    || (epc.Edt[56] == 0x04)
                    || ((57 < epc.Edt.Length) && (epc.Edt[57] == 0x04)))
                {
                    this.Is1801 = true;
                }
            }

            this._sys = new Devsys[_sysnumMax];
            for (int i = 0; i < _sysnumMax; ++i)
            {
                _sys[i] = new Devsys(this);
                _sys[i].Idx = i;
                _sys[i].ActualIdx = -1;
            }
            // Byte 0 decides which records the slots point at. For example, 0x38 maps slot 0 to
            // record 0 and slot 1 to record 2, and leaves slots 2 and 3 unused. Record 3 is used
            // by a reduced layout only for Is1801 units.
            switch (epc.Edt[0])
            {
                case 0x31:
                    _sys[0].ActualIdx = 0;
                    _sys[1].ActualIdx = 2;
                    _sys[2].ActualIdx = (this.Is1801) ? 3 : -1;
                    break;
                case 0x32:
                case 0x33:
                    _sys[0].ActualIdx = 0;
                    _sys[1].ActualIdx = 1;
                    _sys[2].ActualIdx = (this.Is1801) ? 3 : -1;
                    break;
                case 0x34:
                    _sys[0].ActualIdx = 0;
                    _sys[1].ActualIdx = (this.Is1801) ? 3 : -1;
                    break;
                case 0x35:
                case 0x36:
                case 0x37:
                    _sys[0].ActualIdx = 0;
                    _sys[1].ActualIdx = 1;
                    _sys[2].ActualIdx = 2;
                    break;
                case 0x38:
                    _sys[0].ActualIdx = 0;
                    _sys[1].ActualIdx = 2;
                    break;
                case 0x39:
                case 0x3a:
                    _sys[0].ActualIdx = 0;
                    _sys[1].ActualIdx = 1;
                    break;
                case 0x3b:
                    _sys[0].ActualIdx = 0;
                    break;
                default: // 0x30 or other
                    _sys[0].ActualIdx = 0;
                    _sys[1].ActualIdx = 1;
                    _sys[2].ActualIdx = 2;
                    _sys[3].ActualIdx = 3;
                    break;
            }
            for (int i = 0; i < _sysnumMax; ++i)
            {
                var list = from s in _sys where s.ActualIdx == i select s;
                // Byte 1 + i is the per-record setting. 0x30 turns the mapped slot off by setting
                // its ActualIdx to -1, so later loops no longer find it. 0x31 sets the slot's
                // BaseMode flag.
                if ((0 < list.Count()) && (1 + i < epc.Edt.Length))
                {
                    switch (epc.Edt[1 + i])
                    {
                        case 0x30:
                            list.First<Devsys>().ActualIdx = -1;
                            break;
                        case 0x31:
                            list.First<Devsys>().BaseMode = true;
                            break;
                    }
                }
            }
            this.Enabled = true;
        }
        /// <summary>
        /// State goes through its setter, because FAIL is in range. outing is set to -1 directly,
        /// outside the setter's range, so the device reads as neither outing on nor outing off.
        /// Power and the stored raw values are left as they were.
        /// </summary>
        private void disableDevice()
        {
            this.State = DEVICE_STATE_FAIL;
            this.outing = -1;
            if (_sys != null)
            {
                for (int i = 0; i < _sysnumMax; ++i)
                {
                    _sys[i].State = Devsys.SYSTEM_STATE_DISABLE;
                }
            }
        }
    }
}
