/*
 * Represents one Enl frame, either built for sending or parsed from received bytes. The send
 * constructors fill the header and take a transaction ID from a counter shared by all instances;
 * callers add EnlEpc entries, and GetData writes a 12-byte header followed by each entry's bytes.
 * The receive constructor decodes that same layout, and Show renders either kind as one log line.
 */
using AiryRemocon.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AiryRemocon.Models
{
    [Serializable]
    public class EnlFrame
    {
        /// <summary>
        /// Shared by all frames. Interlocked keeps concurrent increments distinct, and the ushort
        /// cast wraps, so a counter value of 65536 gives Tid 0.
        /// </summary>
        private static int _tid;     // static

        public bool Send;            // true:送信, false:受信
        public int Stamp;            // 送受信のタイムスタンプ
        public string Ip;            // multicast時は null が入る
        public ushort Tid;           // 通信毎のユニークID
        public uint Seoj;            // EHDの情報
        public uint Deoj;            // EHDの情報
        public byte Esv;             // 〃
        public int Opc { get { return Epc.Count(); } }      // 〃 
        public List<EnlEpc> Epc = new List<EnlEpc>();       // 〃

        /// <summary>
        /// 一般的なパケット生成
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="deoj"></param>
        /// <param name="esv"></param>
        public EnlFrame(string ip, uint deoj, byte esv)
        {
            Send = true;
            Ip = ip;
            Tid = (ushort)Interlocked.Increment(ref _tid);
            Seoj = 0x05ff01;
            Deoj = deoj;
            Esv = esv;
        }

        /// <summary>
        /// 全体Enlが対象のパケット生成
        /// </summary>
        /// <param name="enl"></param>
        /// <param name="esv"></param>
        public EnlFrame(Enl enl, byte esv = Enl.ESV_Get)
        {
            // When enl.Enable is false, no field is set: the frame keeps Send false, Ip null, Tid
            // 0 and Esv 0, and no transaction ID is used up.
            if (enl.Enable)
            {
                Send = true;
                Ip = enl.Ip;
                Tid = (ushort)Interlocked.Increment(ref _tid);
                Seoj = 0x05ff01;
                Deoj = enl.Eoj;
                Esv = esv;
            }
        }

        /// <summary>
        /// 送信データ取得
        /// </summary>
        /// <returns></returns>
        public byte[] GetData()
        {
            byte[] send = new byte[12];
            send[0] = 0x10;                             // EDH1
            send[1] = 0x81;                             // EDH2
            send[2] = (byte)((Tid >> 8) & 0xff);        // TID(上位)
            send[3] = (byte)((Tid) & 0xff);             // TID(下位)
            send[4] = (byte)((Seoj >> 16) & 0xff);      // SEOJ(上位)
            send[5] = (byte)((Seoj >> 8) & 0xff);       // SEOJ(中位)
            send[6] = (byte)((Seoj) & 0xff);            // SEOJ(下位)
            send[7] = (byte)((Deoj >> 16) & 0xff);      // DEOJ(上位)
            send[8] = (byte)((Deoj >> 8) & 0xff);       // DEOJ(中位)
            send[9] = (byte)((Deoj) & 0xff);            // DEOJ(下位)
            send[10] = Esv;                             // ESV
            send[11] = (byte)(Epc.Count);               // OPC
            for (int i = 0; i < Epc.Count; i++)
            {
                // Entries are appended in list order after the header, and Concat builds a new
                // array on every pass.
                send = send.Concat(Epc[i].GetData()).ToArray();
            }
            return send;
        }

        /// <summary>
        /// 受信データ解析
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="frame"></param>
        public EnlFrame(string ip, byte[] frame)
        {
            Send = false;
            Ip = ip;
            Esv = 0x00;

            // Read16 cannot throw here because the length of 12 is checked first. A rejected frame
            // keeps Esv 0x00 and an empty Epc list, since Esv is only set at the end.
            if (frame == null || frame.Length < 12 || BitConv.Read16(frame) != Enl.HEADER)
            {
                return;     // ヘッダ不正はリトライ待ち
            }

            Tid = BitConv.Read16(frame, 2);
            Seoj = BitConv.Read24(frame, 4);
            Deoj = BitConv.Read24(frame, 7);
            int point = 12;
            while (point < frame.Length)
            {
                // EPC byte plus PDC byte plus PDC data bytes, e.g. PDC 2 gives 4.
                // A frame ending after an EPC byte with no PDC counts as 2 bytes, which the check
                // below finds too long.
                int data_len = 1 + 1 + ((point + 1 < frame.Length) ? frame[point + 1] : 0);
                if (frame.Length < (point + data_len))
                {
                    // A truncated entry ends parsing; entries already read stay in Epc, but Esv
                    // remains 0x00.
                    return;     // 長さ異常はリトライ待ち
                }
                // Copies the PDC data bytes that follow the EPC and PDC bytes; a PDC of 0 gives an
                // empty array.
                byte[] edt = new ArraySegment<byte>(frame, point + 2, frame[point + 1]).ToArray();
                Epc.Add(new EnlEpc(frame[point], edt));
                point += data_len;
            }

            Esv = frame[10];
        }

        /// <summary>
        /// 表示用文字列の生成
        /// </summary>
        /// <returns></returns>
        public string Show()
        {
            // "<=" marks a sent frame and "=>" a received one. A null Ip prints as "multicast",
            // and the object code shown is DEOJ for sent frames and SEOJ for received ones.
            string ret = string.Format("{0} {1}{2} {3} {4} {5}",
                Stamp,
                Send ? "<=" : "=>",
                Ip != null ? Ip : "multicast",
                Enl.GetEsvStr(Esv),
                Tid.ToString("x4"),
                Send ? Deoj.ToString("x6") : Seoj.ToString("x6")
            );
            for (int i = 0; i < Epc.Count; i++)
            {
                // Each entry prints as its EPC in lowercase hex, a colon, and its data in
                // uppercase hex, or nothing after the colon when PDC is 0.
                ret += string.Format(" {0}:{1}", Epc[i].Epc.ToString("x2"), 0 < Epc[i].Pdc ? BitConv.Dump(Epc[i].Edt) : "");
            }
            return ret;
        }
    }
}
