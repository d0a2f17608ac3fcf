/*
 * Represents one ECHONET Lite object on a remote node, known by its address, node id and EOJ, and
 * also holds the protocol constants the controller uses. Creating an instance sends a Get for
 * location, maker code, product code and serial number. Controller passes replies to RecvCb, which
 * stores those values. RecvCb raises EnlAddCb the first time a location arrives, and EnlRecvCb
 * when any other property arrives. GetDevName and IsAircon classify an object by its class code
 * and ignore the instance byte.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace AiryRemocon.Models
{
    [Serializable()]
    public class Enl
    {
        //------------------------------------------
        // コールバック登録
        //------------------------------------------
        public delegate void AddCb(Enl enl);
        /// <summary>
        /// EnlAddCb is static, so one handler serves every instance; EnlRecvCb is set separately on
        /// each object.
        /// </summary>
        public delegate void ReceiveCb(Enl enl, List<EnlEpc> epc);
        public static AddCb EnlAddCb;
        public ReceiveCb EnlRecvCb;

        //------------------------------------------
        // プロパティ
        //------------------------------------------
        public bool Enable { set; get; }
        /// <summary>
        /// Controller uses Ip together with Eoj to route incoming frames to this object.
        /// </summary>
        public string Ip { set; get; }
        public string Id { set; get; }
        public uint Eoj { set; get; }
        public byte Location { set; get; }
        public uint Manufacture { set; get; }
        public string Product { set; get; }
        public string Production { set; get; }

        //------------------------------------------
        // 定数
        //------------------------------------------
        public const string IPV4_MULTICAST = "224.0.23.0";
        /// <summary>
        /// The same port is used for binding locally and for sending to nodes.
        /// </summary>
        public const int PORT = 3610;
        // EHD EHD
        public const UInt16 HEADER = 0x1081;
        /// <summary>
        /// Measured in seconds, the unit of Controller's stamps.
        /// </summary>
        public const int RECV_TIMEOUT = 20;

        /// <summary>
        /// Class constants have 00 as the instance byte, so they are compared against Eoj with the
        /// low byte masked off.
        /// </summary>
        public const uint EOJ_NODE = 0x0EF000;       // ノードプロファイル
        public const uint EOJ_CTRL = 0x05FF00;       // コントローラ
        public const uint EOJ_LVSMN = 0x028800;      // 低圧スマート電力量メータ
        public const uint EOJ_PV = 0x027900;         // 住宅用太陽光発電
        public const uint EOJ_BT = 0x027D00;         // 蓄電池
        public const uint EOJ_FUELBT = 0x027C00;     // 燃料電池
        public const uint EOJ_EV_CD = 0x027E00;      // 電気自動車充放電器
        public const uint EOJ_EV_C = 0x02A100;       // 電気自動車充電器
        public const uint EOJ_AIRCON = 0x013000;     // エアコン
        public const uint EOJ_LIGHT = 0x029000;      // 一般照明
        public const uint EOJ_EQ = 0x026B00;         // 電気温水器
        // ESV
        public const byte ESV_SetI = 0x60;          // プロパティ値書き込み要求（応答不要）
        public const byte ESV_SetI_SNA = 0x50;      // プロパティ値書き込み要求不可応答
        public const byte ESV_SetC = 0x61;          // プロパティ値書き込み要求（応答要）
        public const byte ESV_SetC_SNA = 0x51;      // プロパティ値書き込み要求不可応答
        public const byte ESV_Set_Res = 0x71;       // プロパティ値書き込み応答
        public const byte ESV_Get = 0x62;           // プロパティ値読み出し要求
        public const byte ESV_Get_Res = 0x72;       // プロパティ値読み出し応答
        public const byte ESV_Get_SNA = 0x52;       // プロパティ値読み出し不可応答
        public const byte ESV_INF = 0x73;           // プロパティ値通知
        // EPC
        public const byte EPC_NODE_MYNODE_INST_LIST_S = 0xD6;
        public const byte EPC_NODE_NODE_IDENTIFICATION_NUMBER = 0x83;
        public const byte EPC_SUPER_OPERATING_STATUS = 0x80;  // 動作状態
        public const byte EPC_SUPER_INSTALLATION_LOCATION = 0x81;  // 設置場所
        public const byte EPC_SUPER_SPECIFICATION_VERSION_INFORMATION = 0x82;  // 規格Version情報
        public const byte EPC_SUPER_NODE_IDENTIFICATION_NUMBER = 0x83;  // 識別番号
        public const byte EPC_SUPER_INSTANT_USED_ELECTRIC_ENERGY = 0x84;  // 瞬時消費電力
        public const byte EPC_SUPER_TOTAL_USED_ELECTRIC_ENERGY = 0x85;   // 積算消費電力値
        public const byte EPC_SUPER_MANUFACTURE_SPECIFIC_ERROR_CODE = 0x86;  // メーカー異常符号
        public const byte EPC_SUPER_CURRENT_LIMIT_SETTING = 0x87;  // 電流制限設定
        public const byte EPC_SUPER_FAIL_STATUS = 0x88;  // 故障状態
        public const byte EPC_SUPER_ERROR_DESCRIPTION = 0x89;
        public const byte EPC_SUPER_MANUFACTURE_CODE = 0x8A;  // メーカーコード
        public const byte EPC_SUPER_FACTORY_CODE = 0x8B;
        public const byte EPC_SUPER_PRODUCT_CODE = 0x8C;  // 商品型番
        public const byte EPC_SUPER_PRODUCTION_NUMBER = 0x8D;  // 製造番号
        public const byte EPC_SUPER_DATE_OF_PRODUCTION = 0x8E;  // 製造年月日
        public const byte EPC_SUPER_POWER_SAVING_OPERATION_SETTING = 0x8F;  // 節電動作設定
        public const byte EPC_SUPER_POSITION_INFO = 0x93;
        public const byte EPC_SUPER_REMOTE_CONTROL_SETTING = 0x93;  // リモコン設定
        public const byte EPC_SUPER_TIME_SETTING = 0x97;  // 現在時刻設定
        public const byte EPC_SUPER_DATE_SETTING = 0x98;
        public const byte EPC_SUPER_POWER_RESTRICTION_SETTING = 0x99;  // 電力制限設定
        public const byte EPC_SUPER_CUMULATIVE_OPERATION_TIME = 0x9A;  // 積算運転時間
        public const byte EPC_SUPER_SETM_PROPERTY_MAP = 0x9B;  // Set_Mプロパティマップ
        public const byte EPC_SUPER_GETM_PROPERTY_MAP = 0x9C;  // Get_Mプロパティマップ
        public const byte EPC_SUPER_STATUS_CHANGE_PROPERTY_MAP = 0x9D;  // 状変アナウンスプロパティマップ
        public const byte EPC_SUPER_SET_PROPERTY_MAP = 0x9E;  // Setプロパティマップ
        public const byte EPC_SUPER_GET_PROPERTY_MAP = 0x9F;  // Getプロパティマップ
        public const byte EPC_AIRCON_OPERATION_MODE = 0xB0;   // 運転モード設定
        public const byte EPC_AIRCON_RELATIVE = 0xB4;         // 相対湿度
        public const byte EPC_AIRCON_OUTERN_TEMP = 0xBE;      // 外気温度
        public const byte EPC_AIRCON_SYSTEM_COMMON = 0xF0;    // 運転状態
        public const byte EPC_AIRCON_SYSTEM = 0xF1;           // 運転設定状態
        public const byte EPC_AIRCON_INITIAL = 0xF2;          // 初期設定状態
        public const byte EPC_AIRCON_USER_INITIAL = 0xF3;     // ユーザー機能初期値設定
        public const byte EPC_AIRCON_TIMER1 = 0xF4;           // 「おすすめ」「パターン1」タイマー設定
        public const byte EPC_AIRCON_TIMER2 = 0xF5;           // 「パターン2」「パターン3」タイマー設定
        public const byte EPC_AIRCON_SENSOR_INFO = 0xF6;      // 「ねむり」センサー制御モード
        public const byte EPC_AIRCON_SENSOR_HISTORY = 0xF7;   // センサー制御モードによる補正時刻
        public const byte EPC_AIRCON_SYSTEM_HISTORY = 0xF8;
        public const byte EPC_AIRCON_AUTO_HISTORY = 0xF9;
        public const byte EPC_AIRCON_MISC_INFO = 0xFA;
        public const byte EPC_AIRCON_TEMP_SENSOR_HISTORY = 0xFB;
        public const byte EPC_AIRCON_OPERATION_HISTORY = 0xFC;
        public const byte EPC_AIRCON_TEMP_HISTORY = 0xFD;
        public const byte EPC_AIRCON_POWER_HISTORY = 0xFE;
        // メーカ
        public const UInt32 MANIFACTURE_VELRINEX = 0x000088;
        // 外気温不明
        public const int EPC_AIRCON_OUTERN_TEMP_DEFAULT = -56;

        //------------------------------------------
        // 生成
        //------------------------------------------
        public Enl(string ip, string id, UInt32 eoj)
        {
            // Enable stays false until the location reply arrives in RecvCb.
            Ip = ip;
            Id = id;
            Eoj = eoj;
            Enable = false;
            // The Get is sent immediately through Controller.SendFrame, so it is dropped if
            // Controller.Start has not set up the network.
            EnlFrame ef = new EnlFrame(Ip, Eoj, ESV_Get);
            ef.Epc.Add(new EnlEpc(EPC_SUPER_INSTALLATION_LOCATION));
            ef.Epc.Add(new EnlEpc(EPC_SUPER_MANUFACTURE_CODE));
            ef.Epc.Add(new EnlEpc(EPC_SUPER_PRODUCT_CODE));
            ef.Epc.Add(new EnlEpc(EPC_SUPER_PRODUCTION_NUMBER));
            Controller.SendFrame(ef);
        }

        //----------------------------------
        // デバイス種別名取得
        //----------------------------------
        public string GetDevName()
        {
            // Masks off the instance byte; for example 0x013001 becomes 0x013000 and gives エアコン,
            // while an unknown 0x05FF01 returns "05FF01".
            uint myEoj = Eoj & 0xFFFF_FF00;

            switch (myEoj)
            {
                case EOJ_LVSMN:
                    return "低圧スマート電力量メータ";
                case EOJ_PV:
                    return "住宅用太陽光発電";
                case EOJ_BT:
                    return "蓄電池";
                case EOJ_FUELBT:
                    return "燃料電池";
                case EOJ_EV_CD:
                    return "電気自動車充放電器";
                case EOJ_EV_C:
                    return "電気自動車充電器";
                case EOJ_AIRCON:
                    return "エアコン";
                case EOJ_LIGHT:
                    return "一般照明";
                case EOJ_EQ:
                    return "電気温水器";
                default:
                    return Eoj.ToString("X6");
            }
        }

        //----------------------------------
        // エアコンかどうか
        //----------------------------------
        public bool IsAircon()
        {
            // Any instance of the air conditioner class counts, whatever its low byte.
            uint myEoj = Eoj & 0xFFFF_FF00;
            return myEoj == EOJ_AIRCON;
        }

        //-----------------------------------------
        // ESV文字列化
        //-----------------------------------------
        static public string GetEsvStr(byte esv)
        {
            // Unknown codes fall back to two lowercase hex digits; for example 0x5E gives "5e".
            switch(esv)
            {
                case Enl.ESV_SetI:
                    return "SetI";
                case Enl.ESV_SetI_SNA:
                    return "SetI_SNA";
                case Enl.ESV_SetC:
                    return "SetC";
                case Enl.ESV_SetC_SNA:
                    return "SetC_SNA";
                case Enl.ESV_Set_Res:
                    return "Set_Res";
                case Enl.ESV_Get:
                    return "Get";
                case Enl.ESV_Get_Res:
                    return "Get_Res";
                case Enl.ESV_Get_SNA:
                    return "Get_SNA";
                case Enl.ESV_INF:
                    return "INF";
            }
            return esv.ToString("x2");
        }

        //-----------------------------------------
        // 受信コールバック
        //-----------------------------------------
        public void RecvCb(EnlFrame frame)
        {
            // Only read replies, refusals and notifications are processed; a SetC answer arrives
            // here already relabelled as INF by Controller.
            if ((frame.Esv == Enl.ESV_Get_Res) || (frame.Esv == Enl.ESV_Get_SNA) || (frame.Esv == Enl.ESV_INF))
            {
                bool isAddCb = false;
                bool isRecvCb = false;
                foreach (var epc in frame.Epc)
                {
                    // Properties with no data bytes are skipped.
                    if (epc.Pdc != 0)
                    {
                        switch (epc.Epc)
                        {
                            case Enl.EPC_SUPER_INSTALLATION_LOCATION:
                                // Only the first data byte is kept as the location.
                                Location = epc.Edt[0];
                                // Enable changes only once, so EnlAddCb fires for the first
                                // location reply and never again.
                                if(!Enable)
                                {
                                    Enable = true;
                                    isAddCb = true;
                                }
                                break;
                            case Enl.EPC_SUPER_MANUFACTURE_CODE:
                                Manufacture = BitConv.Read24(epc.Edt);
                                break;
                            case Enl.EPC_SUPER_PRODUCT_CODE:
                                Product = BitConv.ReadAscii(epc.Edt);
                                break;
                            case Enl.EPC_SUPER_PRODUCTION_NUMBER:
                                Production = BitConv.ReadAscii(epc.Edt);
                                // With DebugSerial on, an all-zero serial is replaced by the 12
                                // characters of Id that start at index 8.
                                if (Config.DebugSerial && (Production.Equals("000000000000")))
                                {
                                    Production = Id.Substring(8,12);
                                }
                                break;
                            // The error code and every property not handled above cause EnlRecvCb
                            // to be raised.
                            case Enl.EPC_SUPER_MANUFACTURE_SPECIFIC_ERROR_CODE:
                            default:
                                isRecvCb = true;
                                break;
                        }
                    }
                }                
                // Callbacks run after the loop, so each fires at most once per frame, and
                // EnlRecvCb receives the whole property list, including entries already handled.
                if (isAddCb && (EnlAddCb != null)) EnlAddCb.Invoke(this);
                if (isRecvCb && (EnlRecvCb != null)) EnlRecvCb.Invoke(this, frame.Epc);
            }
        }

        //------------------------------------------
        // 文字列化
        //------------------------------------------
        public string Show()
        {
            // Shows only address and EOJ until Enable is set, then adds location, maker and
            // product details, using "-" for missing text.
            string ret = Ip + " " + Eoj.ToString("x6");
            if (Enable)
            {
                ret += " " + Location.ToString("x2") + " " + Manufacture.ToString("x6") + " " +
                    (Product != null ? Product : "-") + " " + (Production != null ? Production : "-");
            }
            return ret;
        }
    }
}
