/*
 * Holds the settings of one system on the ADevice given to the constructor. Each settable value
 * has named constants for its allowed codes and a setter that quietly ignores out-of-range input,
 * so the previous value stays.
 */
using System;

namespace AiryRemocon.Models
{
    [Serializable()]
    public class Devsys
    {
        public ADevice Dev { set; get; }
        public int Idx { set; get; }
        public int ActualIdx { set; get; }
        public string Name { set; get; }

        // AC等ECHONET機器から独自取得
        // システム
        public const int SYSTEM_STATE_DISABLE = 0;    // OFF
        /// <summary>
        /// State allows 0 to 3; for example setting 4 leaves it unchanged, and a new object starts
        /// at 0.
        /// </summary>
        public const int SYSTEM_STATE_OFF = 1;        // OFF
        public const int SYSTEM_STATE_ON = 2;         // 停止中
        public const int SYSTEM_STATE_KEEP = 3;       // 見守り
        int state;
        public int State { set { if ( (SYSTEM_STATE_DISABLE <= value) && (value <= SYSTEM_STATE_KEEP) ) state = value; } get { return state; } }
        public bool BaseMode { set; get; }

        public const int SYSTEM_TIMER_OFF = 0;         // OFF
        public const int SYSTEM_TIMER_ON = 1;          // ON
        public const int SYSTEM_TIMER_RECOM = 2;       // おすすめ
        public const int SYSTEM_TIMER_PATTERN_1 = 3;   // パターン1
        public const int SYSTEM_TIMER_PATTERN_2 = 4;   // パターン2
        public const int SYSTEM_TIMER_PATTERN_3 = 5;   // パターン3
        int timerMode;
        /// <summary>
        /// Accepts 0 to 5 only; any other value keeps the current mode.
        /// </summary>
        public int TimerMode { set { if ((SYSTEM_TIMER_OFF <= value) && (value <= SYSTEM_TIMER_PATTERN_3)) timerMode = value; } get { return timerMode; } }

        int setTemp = 16;
        /// <summary>
        /// Accepts 16 to 30 and starts at 16, so setting 31 is ignored; GetTemp, by contrast,
        /// stores any value.
        /// </summary>
        public int SetTemp { set { if ((16 <= value) && (value <= 30)) setTemp = value; } get { return setTemp; } }
        public int GetTemp { set; get; }

        public const int SYSTEM_FLOW_AUTO = 0;         // 自動
        public const int SYSTEM_FLOW_WEAK = 1;         // 弱い
        public const int SYSTEM_FLOW_STRING = 2;       // 強い
        int flow;
        /// <summary>
        /// Accepts 0 to 2; Sensor accepts 0 to 1 and Floor 0 to 3, all with the same ignore rule.
        /// </summary>
        public int Flow { set { if ((SYSTEM_FLOW_AUTO <= value) && (value <= SYSTEM_FLOW_STRING)) flow = value; } get { return flow; } }
        public const int SYSTEM_SENSOR_OFF = 0;         // OFF
        public const int SYSTEM_SENSOR_ON = 1;          // ON
        int sensorMode;
        public int SensorMode { set { if ((SYSTEM_SENSOR_OFF <= value) && (value <= SYSTEM_SENSOR_ON)) sensorMode = value; } get { return sensorMode; } }
        public const int SYSTEM_FLOOR_OFF = 0;          // OFF
        public const int SYSTEM_FLOOR_WEAK = 1;        // 弱い
        public const int SYSTEM_FLOOR_MIDDLE = 2;      // 中くらい
        public const int SYSTEM_FLOOR_STRING = 3;      // 強い
        int floorMode;
        public int FloorMode { set { if ((SYSTEM_FLOOR_OFF <= value) && (value <= SYSTEM_FLOOR_STRING)) floorMode = value; } get { return floorMode; } }

        /// <summary>
        /// Only Dev and BaseMode are set here; Idx, ActualIdx and Name stay at their defaults until
        /// assigned.
        /// </summary>
        public Devsys(ADevice dev)
        {
            Dev = dev;
            BaseMode = false;
        }
    }
}
