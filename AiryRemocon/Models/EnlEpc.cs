/*
 * Models one property inside a frame: a property code and its data bytes, with the data length
 * derived from those bytes. GetData serialises the property as code, length, then data, and Length
 * returns the size of that output.
 */
using System;
using System.Linq;

namespace AiryRemocon.Models
{
    [Serializable()]
    public class EnlEpc
    {
        //------------------------------------------
        // プロパティ
        //------------------------------------------
        public byte Epc;
        /// <summary>
        /// A null Edt marks a property with no data, as used in Get requests.
        /// </summary>
        public byte[] Edt;
        /// <summary>
        /// Returns 0 for null data; for example 3 data bytes give 3.
        /// </summary>
        public int Pdc { get { return (Edt == null) ? 0 : Edt.Length; } }

        //------------------------------------------
        // 生成
        //------------------------------------------
        public EnlEpc()
        {
            this.Epc = 0;
        }

        public EnlEpc(byte epc, byte[] data = null)
        {
            this.Epc = epc;
            this.Edt = data;
        }

        //------------------------------------------
        // ENL長さ
        //------------------------------------------
        public int Length()
        {
            // Two header bytes for code and length, plus the data; 3 data bytes give 5.
            int len = 2;
            if ( this.Edt != null )
            {
                len += this.Edt.Length;
            }
            return len;
        }

        //------------------------------------------
        // バイナリ化
        //------------------------------------------
        public byte[] GetData()
        {
            byte[] data;

            // Serialises as code, then length, then data; for example Edt {1,2,3} gives {Epc, 3,
            // 1, 2, 3}.
            data = new byte[] {
                this.Epc, (byte)this.Pdc
            };
            if (this.Edt != null)
            {
                data = data.Concat(this.Edt).ToArray();
            }

            return data;
        }
    }
}
