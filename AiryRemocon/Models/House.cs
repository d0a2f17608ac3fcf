/*
 * Keeps the array of ADevice units built from Enl reports. Constructing a House reads Config,
 * subscribes addCb to Enl.EnlAddCb and starts Controller on the configured LAN index. From then
 * on, each reported Enl that passes the filter in addCb is wrapped in an ADevice and appended, and
 * the array is re-sorted by Production under a lock. Term removes the subscription and stops
 * Controller.
 */
using AiryRemocon.Common;
using System;
using System.Linq;

namespace AiryRemocon.Models
{
    /// <summary>
    /// エアコンデバイス情報
    /// </summary>
    [Serializable]
    public class House
    {
        private ADevice[] _dev;              // A付きのエアコンデバイスリスト
        public ADevice[] Dev
        {
            get { return _dev; }
        }
        public int DevNum           // 見えているエアコン台数
        {
            // Returns 0 before the first unit is added, since _dev stays null until then.
            get { return _dev != null ? _dev.Length : 0; }
        }
        public string[] Products = new string[]     // 接続対象品番
        {
            "YC-4038SV", "YC-5638SV",
            "YC-4038SVN", "YC-5638SVN",
            "YC-4039SV", "YC-4039SVN", "YC-5639SV", "YC-5639SVN",
            "YC-4041SV", "YC-4041SVN", "YC-5641SV", "YC-5641SVN",
            "YC-4043SX", "YC-4043SNX", "YC-5643SX", "YC-5643SNX",
            "YCY-4043SNX", "YCY-5643SNX",
        };
        /// <summary>
        /// Static, so one lock serializes additions across all House instances.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// コンストラクタ（controllerもこのタイミング）
        /// </summary>
        public House()
        {
            Config.ReadConfig();
            Enl.EnlAddCb += addCb;
            Controller.Start(Config.LanIndex);
        }

        /// <summary>
        /// LanIndex変更する場合はTermが先
        /// </summary>
        public void Term()
        {
            // After this, reports no longer reach addCb, so the device array stops growing.
            Enl.EnlAddCb -= addCb;
            Controller.Term();
        }

        /// <summary>
        /// 手動サーチ
        /// </summary>
        public void Search()
        {
            Controller.Search(null);
        }

        /// <summary>
        /// 情報表示（ここではグラフ情報上げないでね）
        /// </summary>
        /// <returns></returns>
        public string GetDebugInfo()
        {
            string text = "";
            if (_dev != null)
            {
                foreach (ADevice dev in _dev)
                {
                    text += dev.GetDebugInfo() + "\n";
                }
            }
            return text;
        }

        // private method
        private void addCb(Enl enl)
        {
            // Product must equal one of the Products entries exactly; Where is lazy and is
            // evaluated by Count below.
            var conn = Products.Where(p => enl.Product.Equals(p));
            if (!enl.IsAircon() ||                      // エアコンではない、　Lorvolin社製ではない、　対象製品番号ではない
                enl.Manufacture != Enl.MANIFACTURE_VELRINEX ||   // 〃
                0 == conn.Count())                      // 〃 
            {
                return;
            }
            lock (_lock)
            {
                // Once MaxDev units are held, further reports are dropped without error.
                if (Config.MaxDev <= DevNum)
                {
                    return;     // 台数制限を超えていたら追加しない
                }

                // The unit is added to a new array, which replaces _dev only once it is sorted.
                ADevice[] dev = _dev;
                int newPos;
                if (dev == null)
                {
                    newPos = 0;
                    dev = new ADevice[newPos + 1];   // new
                }
                else
                {
                    newPos = dev.Length;
                    Array.Resize(ref dev, newPos + 1);   // 1つ要素増やす
                }
                dev[newPos] = new ADevice(enl);

                // Enl更新に伴う並び順の入れ替え
                for (int i = 0; i < dev.Length - 1; i++)
                {
                    // Bubble sort, ascending by Production with string.Compare: each pass moves
                    // the smallest remaining value down to index i, so "B","C","A" becomes
                    // "A","B","C".
                    for (int j = dev.Length - 1; i + 1 <= j; j--)
                    {
                        // Only a strictly smaller value swaps, so units with equal Production keep
                        // their arrival order.
                        if (0 > string.Compare(dev[j].Enl.Production, dev[j - 1].Enl.Production))
                        {
                            ADevice r = dev[j];
                            dev[j] = dev[j - 1];
                            dev[j - 1] = r;
                        }
                    }
                }
                _dev = dev;
            }
        }
    }
}
