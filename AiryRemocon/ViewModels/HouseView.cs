/*
 * Top-level view model for the main window, owning the House model and one DeviceView per
 * discovered device. Search discovers devices, waits for them to report, builds the views and then
 * starts a thread-pool timer that polls every device. Term stops the model and the timer.
 * NamerSetting opens the configuration dialog and either saves its edits or reloads the stored
 * configuration to discard them.
 */
using System;
using System.Collections.Generic;
using AiryRemocon.Models;
using System.Windows.Input;
using AiryRemocon.Views;
using System.Windows;
using System.Threading;
using System.Collections.ObjectModel;

namespace AiryRemocon.ViewModels
{
    public class HouseView : ViewBase
    {
        //---------------------------------------
        // OpenSetting
        //---------------------------------------
        public ICommand OpenSettingCmd { get; set; }
        //リンク
        public House House { get; set; }
        //リンク（次へのビュー）
        public DeviceView[] DevView { get; set; }

        //参照用(モデル：House.Dev.InTemp) - OutTemp
        public string OutTempStr
        {
            get
            {
                // Returns the OutTempStr of the first device whose OutTemp is above
                // Enl.EPC_AIRCON_OUTERN_TEMP_DEFAULT. If no device qualifies, or no search has
                // built the views, "-" is returned.
                if (DevView != null)
                {
                    for (int i = 0; i < DevView.Length; i++)
                    {
                        if (Enl.EPC_AIRCON_OUTERN_TEMP_DEFAULT < DevView[i].OutTemp)
                            return DevView[i].OutTempStr;
                    }
                }
                return "-";
            }
        }

        //---------------------------------------
        // ネットワーク設定
        //---------------------------------------
        public ObservableCollection<string> NetIfs { get; set; }
        /// <summary>
        /// This index is bound to the interface list and compared with Config.LanIndex when the
        /// dialog is accepted.
        /// </summary>
        public int NetIfIdx { get; set; }

        //---------------------------------------
        // おまじないコマンドラインモード
        //---------------------------------------
        public ICommand DebugCmd { get; set; }
        public string DebugInfo { get; set; }


        Window mainWin;

        //--------------------------------------------------
        // コンストラクタ
        //--------------------------------------------------
        public HouseView(Window main)
        {
            //---------------------------------------
            // HouseSetting
            //---------------------------------------
            OpenSettingCmd = new DelegateCommand(this, OpenSettingExecute);
            DebugCmd = new DelegateCommand(this, DebugExecute);
            House = new House();
            mainWin = main;

            //List<string> を ObservableCollection<string> にコピー
            List<string> iflist = Controller.GetNetIf();
            NetIfs = new ObservableCollection<string>();
            // With no interfaces, the list stays empty and NetIfIdx keeps its default of 0 instead
            // of taking Config.LanIndex.
            if (0 < iflist.Count)
            {
                foreach (string aif in iflist)
                    NetIfs.Add(aif);
                NetIfIdx = Config.LanIndex;
            }
        }

        System.Threading.Timer _timer;

        //-------------------------------------------
        // 機器検索
        //-------------------------------------------
        public void Search()
        {
            //名前未設定の機器があるか
            var nameFix = false;

            House.Search();
            System.Threading.Thread.Sleep(1000);   //EHPの返信を1秒以内(HA-N1BRE)

            //必要なEHPの情報を取得できるまで、ひとときを過ごす
            for (int i = 0; i < 50; i++)
            {
                // After the first second, the loop polls up to 50 times every 100 ms, adding at
                // most 5 more seconds, until every device reports Enabled. With no devices, flg
                // stays true and the loop ends after one pass.
                System.Threading.Thread.Sleep(100);
                var flg = true;
                for (int j = 0; j < House.DevNum; j++)
                    flg &= House.Dev[j].Enabled;
                if (flg == true)
                    break;
            }

            //検知した機器数だけ [DeviceView] を作る
            if (0 < House.DevNum)
            {
                // DevView is built only when at least one device was found, so it stays null
                // otherwise and every later use checks for that.
                DevView = new DeviceView[House.DevNum];
                for (int i = 0; i < House.DevNum; i++)
                {
                    DevView[i] = new DeviceView(House.Dev[i], mainWin);
                    // Devices are numbered from 1 in discovery order.
                    House.Dev[i].ConfName.No = i + 1;

                    if (DevView[i].Dev.NoName == true)
                        nameFix = true;
                }
            }
            if (nameFix == true)
                NamerSetting();


            // The timer is created stopped and then started to fire immediately and every
            // Config.Interval seconds; for example, an Interval of 5 gives 5000 ms.
            _timer = new System.Threading.Timer(timerCb, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            //指定した時間の経過後、指定した間隔で状態を更新するように設定
            _timer.Change(0, Config.Interval * 1000);
        }

        //-------------------------------------------
        // 終了
        //-------------------------------------------
        public void Term()
        {
            House.Term();
            // _timer is only created by Search, which does not run without a network.
            _timer?.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _timer?.Dispose();
        }

        //設定
        public void NamerSetting()
        {
            //得られた情報を表示
            DebugInfo = House.GetDebugInfo();
            // DebugInfo is filled before the dialog opens, so the dialog bound to this view shows
            // the current search results.
            ConfigSetting win = new ConfigSetting(this);
            win.DataContext = this;
            var result = win.ShowDialog();
            if (result == true)
            {
                if (DevView != null)
                {
                    // Names are written to the configuration first and then pushed to each
                    // DeviceView.
                    Config.WriteName();
                    foreach (DeviceView dev in DevView)
                        dev.SetName();
                }

                //LAN I/F 使い方 
                if (NetIfIdx != Config.LanIndex)
                {
                    // The configuration is saved only when the chosen interface index differs from
                    // the stored one.
                    Config.LanIndex = NetIfIdx;
                    Config.WriteConfig();
                }
            }
            else
            {
                // On cancel, the stored configuration is reread and each device reloads its name,
                // undoing any edits the dialog made.
                Config.ReadConfig();
                //DevViewは、一度Config.ReadNm()してからのが読む。
                if (DevView != null)
                {
                    foreach (DeviceView dev in DevView)
                    {
                        dev.Dev.ReadName();
                        dev.SetName();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It asks every device to update and then waits 2 seconds
        /// before refreshing the outside-temperature text.
        /// </summary>
        private void timerCb(Object state)
        {
            if (DevView != null)
            {
                foreach (DeviceView dev in DevView)
                    dev.Dev.UpdateInfo();

                Thread.Sleep(2000);
                // OutTempStr is computed, not stored, so this notification makes bindings read it
                // again from the devices.
                NotifyPropertyChanged("OutTempStr");
            }
        }

        //おまじないウィンドウを開く
        private void OpenSettingExecute(ViewBase mv, string param)
        {
            ((HouseView)mv).NamerSetting();
        }

        //おまじないを開始
        private void DebugExecute(ViewBase mv, string param)
        {
            ((HouseView)mv).DevView?[0].Dev.DebugFail();
        }

    }
}
