/*
 * Holds one zone's name record: an Id, a display name and four system names, stored in a six-slot
 * array in the same order Config uses for the CSV columns.
 */
using System;

namespace AiryRemocon.Models
{
    [Serializable()]
    public class ConfigName
    {
        //--------------------------
        // プロパティ
        //--------------------------
        public int No { set; get; }
        /// <summary>
        /// Combines No and Id; for example No 2 with Id "A" gives "ゾーン2 A".
        /// </summary>
        public string NoName { get { return string.Format("ゾーン{0} {1}", No, Id); } }
        public string Id { get { return _name[0]; } set { _name[0] = value; } }
        public string Name { get { return _name[1]; } set { _name[1] = value; } }
        public string SysaName { get { return _name[2]; } set { _name[2] = value; } }
        public string SysbName { get { return _name[3]; } set { _name[3] = value; } }
        public string SyscName { get { return _name[4]; } set { _name[4] = value; } }
        public string SysdName { get { return _name[5]; } set { _name[5] = value; } }

        /// <summary>
        /// Every slot starts as an empty string, so the getters return null only after null is
        /// assigned.
        /// </summary>
        private string[] _name = new string[] { "", "", "", "", "", "" };
    }
}
