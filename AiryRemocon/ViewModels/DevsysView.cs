/*
 * Exposes one Devsys model to WPF bindings. Each property reads or writes the model and raises
 * PropertyChanged for itself and for every display string or brush derived from it. The button
 * commands are DelegateCommands bound to this instance, and their handlers parse the string
 * parameter and go through the same setters. While Sys.State equals SYSTEM_STATE_DISABLE, most
 * display strings show "-". The owning device calls UpdateCb to refresh every binding and recolour
 * the view, and SysSetting edits a duplicate in a modal dialog before applying it.
 */
using System;
using AiryRemocon.Models;
using System.Windows.Media;
using System.Windows.Input;

namespace AiryRemocon.ViewModels
{
    public class DevsysView : ViewBase
    {
        //親
        public DeviceView DevView { get; set; }
        //モデル
        public Devsys Sys { get; set; }
        //部屋名
        public string Name
        {
            get
            {
                // A disabled system always shows "-", whatever its name.
                if (Sys.State != Devsys.SYSTEM_STATE_DISABLE)
                {
                    // ActualIdx 0 to 3 becomes a letter prefix. For example, ActualIdx 2 with
                    // Sys.Name "Living" gives "C.Living". Any other index gives "-".
                    if (Sys.ActualIdx == 0)
                        return "A." + Sys.Name;
                    else if (Sys.ActualIdx == 1)
                        return "B." + Sys.Name;
                    else if (Sys.ActualIdx == 2)
                        return "C." + Sys.Name;
                    else if (Sys.ActualIdx == 3)
                        return "D." + Sys.Name;
                    else
                        return "-";
                }
                else
                    return "-";
            }
            // The setter stores the bare name, without the letter prefix the getter adds.
            set
            {
                Sys.Name = value;
                //通知（必須）
                NotifyPropertyChanged("Name");
            }
        }

        //表記可能可否
        public bool BaseModeEnablle { get { return (!Sys.BaseMode || Sys.Dev.BaseMode == 0); } }
        //表記可能文字色
        public SolidColorBrush BaseModeFontBrush { get { return (BaseModeEnablle) ? NormalFontBrush : DisableFontBrush; } }




        //運転状態 
        private string[] StateName = { "-", "停止", "通常運転", "キープ" };
        //運転ハンドラ
        public ICommand SetState { get; set; }

        //運転状態 
        public int State
        {
            get => Sys.State;
            // Notifications are raised only on a real change. The displayed Name depends on the
            // disabled state, so it is refreshed along with the state string and brush.
            set
            {
                if (Sys.State != value)
                {
                    Sys.State = value;
                    //通知（必須）
                    NotifyPropertyChanged("State");
                    NotifyPropertyChanged("StateStr");
                    NotifyPropertyChanged("StateBrush");
                    NotifyPropertyChanged("Name");
                }
            }
        }
        //運転状態(str)
        public string StateStr { get => StateName[Sys.State]; }
        //運転状態(Brush)
        public SolidColorBrush StateBrush { get => (Sys.State == Devsys.SYSTEM_STATE_ON) ? HeaderBrush : BaseBrush; }

        //運転モード 
        private string[] TimerModeName = { "OFF", "入切", "おすすめ", "1 (一日中型)", "2 (夜型)", "3 (朝夜型)" };
        //運転モードハンドラ
        public ICommand SetTimerMode { get; set; }

        //運転モード
        public int TimerMode
        {
            get => Sys.TimerMode;
            // Only a changed value notifies. Sensor-mode availability depends on the timer mode
            // being SYSTEM_TIMER_RECOM, so those two properties are refreshed here as well.
            set
            {
                if (Sys.TimerMode != value)
                {
                    Sys.TimerMode = value;
                    //通知（必須）
                    NotifyPropertyChanged("TimerMode");
                    // TimerMode2 collapses every mode other than RECOM to OFF, so a radio button
                    // bound to it changes together with TimerMode.
                    NotifyPropertyChanged("TimerMode2");
                    NotifyPropertyChanged("TimerModeStr");
                    NotifyPropertyChanged("TimerBrush");
                    NotifyPropertyChanged("SensorModeEnable");
                    NotifyPropertyChanged("SensorModeFontBrush");
                }
            }
        }
        //運転モード Radio:おすすめ用
        public int TimerMode2 { get => (Sys.TimerMode != Devsys.SYSTEM_TIMER_RECOM) ? Devsys.SYSTEM_TIMER_OFF : Devsys.SYSTEM_TIMER_RECOM; set => TimerMode = value; }
        //運転情報(str)
        public string TimerModeStr { get => (Sys.State != Devsys.SYSTEM_STATE_DISABLE) ? TimerModeName[Sys.TimerMode] : "-"; }
        //運転情報(Brush)
        public SolidColorBrush TimerBrush {
            get {
                // The brush is OnBrush for the ON and RECOM timer modes and BaseBrush for every
                // other mode.
                var mode = TimerMode;
                if (mode == Devsys.SYSTEM_TIMER_ON || mode == Devsys.SYSTEM_TIMER_RECOM)
                    return OnBrush;
                else
                    return BaseBrush;
            }
        }




        //温度設定 
        //温度設定ハンドラ
        public ICommand SetSetTemp { get; set; }

        //温度設定値
        public int SetTemp
        {
            get => Sys.SetTemp;
            // Unlike State and TimerMode, this setter notifies even when the value is unchanged.
            // SetTempExecute's "+" and "-" steps also come through here.
            set
            {
                Sys.SetTemp = value;
                //通知（必須）
                NotifyPropertyChanged("SetTemp");
                NotifyPropertyChanged("SetTempStr");
            }
        }
        //温度設定値(str)
        public string SetTempStr
        {
            get
            {
                // The number is shown with "℃" only when the system is enabled and
                // BitConv.IsValidU8 accepts the stored value; otherwise "-" is shown.
                if (Sys.State != Devsys.SYSTEM_STATE_DISABLE && BitConv.IsValidU8(Sys.SetTemp))
                    return Sys.SetTemp.ToString() + "℃";
                else
                    return "-";
            }
        }




        //温度取得
        public int GetTemp
        {
            get => Sys.GetTemp;
            set
            {
                Sys.GetTemp = value;
                //通知（必須）
                NotifyPropertyChanged("GetTemp");
                NotifyPropertyChanged("GetTempStr");
            }
        }
        //温度取得(str)
        public string GetTempStr
        {
            get
            {
                // The measured temperature uses the signed check BitConv.IsValidS8, whereas the
                // set temperature uses IsValidU8.
                if (Sys.State != Devsys.SYSTEM_STATE_DISABLE && BitConv.IsValidS8(Sys.GetTemp))
                    return Sys.GetTemp.ToString() + "℃";
                else
                    return "-";
            }
        }

        //風量設定 
        private string[] FlowName = { "自動", "弱", "強" };
        //風量設定ハンドラ
        public ICommand SetFlow { get; set; }

        //風量設定
        public int Flow
        {
            get => Sys.Flow;
            set
            {
                Sys.Flow = value;
                //通知（必須）
                NotifyPropertyChanged("Flow");
                NotifyPropertyChanged("FlowStr");
            }
        }
        //風量設定(str)
        public string FlowStr
        {
            // Flow indexes FlowName directly, so 0, 1 and 2 give the three labels in array order.
            get
            {
                if (Sys.State != Devsys.SYSTEM_STATE_DISABLE)
                    return FlowName[Sys.Flow];
                else
                    return "-";
            }
        }



        //センサーモード 
        private string[] SensorModeName = { "OFF", "ON" };
        //センサーモードハンドラ
        public ICommand SetSensorMode { get; set; }

        //センサーモード OFF:0, ON:1
        public int SensorMode
        {
            get => Sys.SensorMode;
            set
            {
                Sys.SensorMode = value;
                //通知（必須）
                NotifyPropertyChanged("SensorMode");
                NotifyPropertyChanged("SensorModeStr");
            }
        }
        //センサーモード(str)
        public string SensorModeStr
        {
            get
            {
                // SensorMode 0 shows "OFF" and 1 shows "ON".
                if (Sys.State != Devsys.SYSTEM_STATE_DISABLE)
                    return SensorModeName[Sys.SensorMode];
                else
                    return "-";
            }
        }
        //センサーモード表記可能可否
        public bool SensorModeEnable { get => (Sys.TimerMode == Devsys.SYSTEM_TIMER_RECOM && !Sys.BaseMode); }
        //センサーモード表記可能文字色
        public SolidColorBrush SensorModeFontBrush { get { return (SensorModeEnable) ? NormalFontBrush : DisableFontBrush; } }



        //フロアコンセント設定 
        private string[] FloorModeName = { "切", "弱", "中", "強" };
        //フロアコンセント設定ハンドラ
        public ICommand SetFloorMode { get; set; }

        //フロアコンセント設定 切:0, 弱:1, 中:2, 強:3
        public int FloorMode
        {
            get => Sys.FloorMode;
            set
            {
                Sys.FloorMode = value;
                //通知（必須）
                NotifyPropertyChanged("FloorMode");
                NotifyPropertyChanged("FloorModeStr");
            }
        }
        //フロアコンセント設定(str)
        public string FloorModeStr
        {
            get
            {
                // FloorMode indexes the four FloorModeName labels, 0 through 3.
                if (Sys.State != Devsys.SYSTEM_STATE_DISABLE)
                    return FloorModeName[Sys.FloorMode];
                else
                    return "-";
            }
        }




        //ラベル（部屋名）短い縦サイズ
        public int LWidth { get => (Sys.Dev.SysNum == 4) ? 100 : 172; }
        //センサーモード 表示するか
        public System.Windows.Visibility EVisivility { get => (Sys.Dev.SysNum == 4) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }



        //部屋の設定
        public ICommand SettingCmd { get; set; }
        //タイマー設定
        public ICommand TimerSettingCmd { get; set; }

        //----------------------------------------------------
        // コンストラクタ
        //----------------------------------------------------
        public DevsysView(Devsys sys, DeviceView devView = null) : base()
        {
            // Every command captures this instance, so each handler casts its ViewBase argument
            // back to DevsysView before calling the setter.
            SetState = new DelegateCommand(this, SetStateExecute);
            SetTimerMode = new DelegateCommand(this, SetTimerModeExecute);
            SetSetTemp = new DelegateCommand(this, SetTempExecute);
            SetFlow = new DelegateCommand(this, SetFlowExecute);
            SetSensorMode = new DelegateCommand(this, SetSensorModeExecute);
            SetFloorMode = new DelegateCommand(this, SetFloorModeExecute);
            SettingCmd = new DelegateCommand(this, SettingExecute);
            TimerSettingCmd = new DelegateCommand(this, TimerSettingExecute);
            // The commands are created before Sys is assigned. They only touch Sys when executed,
            // not during construction.
            Sys = sys;
            DevView = devView;
        }

        //部屋の設定画面を開く
        public void SysSetting()
        {
            //部屋の番号が無効の時は無視
            if (Sys.ActualIdx < 0 || State == Devsys.SYSTEM_STATE_DISABLE)
                return;

            //部屋情報のコピー
            Devsys sys = Sys.Dev.Duplicate().Sys[Sys.Idx];
            // The dialog is bound to a new view over the Devsys at Sys.Idx taken from
            // Sys.Dev.Duplicate(). Only a true dialog result passes that copy on to
            // Sys.Dev.SysSetting; cancelling simply drops it.
            DevsysView sysView = new DevsysView(sys, this.DevView);

            //設定ウィンドウを開く
            Views.SysSetting win = new Views.SysSetting() { DataContext = sysView };
            //モーダルWindowの表示
            var result = win.ShowDialog();
            // ShowDialog returns a nullable bool, so closing the window without setting
            // DialogResult counts as cancel.
            if (result == true)
                Sys.Dev.SysSetting(sys);
        }

        //Call by Device - 表示更新
        public void UpdateCb()
        {
            //通知（必須）
            NotifyPropertyChanged("Name");
            NotifyPropertyChanged("State");
            NotifyPropertyChanged("StateStr");
            NotifyPropertyChanged("BaseModeEnablle");
            NotifyPropertyChanged("BaseModeFontBrush");
            NotifyPropertyChanged("TimerMode");
            NotifyPropertyChanged("TimerModeStr");
            NotifyPropertyChanged("TimerBrush");
            NotifyPropertyChanged("SetTemp");
            NotifyPropertyChanged("SetTempStr");
            NotifyPropertyChanged("GetTemp");
            NotifyPropertyChanged("GetTempStr");
            NotifyPropertyChanged("Flow");
            NotifyPropertyChanged("FlowStr");
            NotifyPropertyChanged("SensorMode");
            NotifyPropertyChanged("SensorModeStr");
            NotifyPropertyChanged("SensorModeEnable");
            NotifyPropertyChanged("SensorModeFontBrush");
            NotifyPropertyChanged("FloorMode");
            NotifyPropertyChanged("FloorModeStr");
            // SetColor replaces HeaderBrush and BackBrush with new instances from the device
            // state. It must run before the brush notifications that follow.
            SetColor(Sys.Dev.State);
            NotifyPropertyChanged("HeaderBrush");
            NotifyPropertyChanged("BackBrush");
            // StateBrush returns HeaderBrush when the state is SYSTEM_STATE_ON, so it is notified
            // after the new header brush exists.
            NotifyPropertyChanged("StateBrush");
        }

        /// <summary>
        /// int.Parse throws on a parameter that is not numeric. The parsed value goes to State
        /// without any range check.
        /// </summary>
        private void SetStateExecute(ViewBase mv, string param)
        {
            ((DevsysView)mv).State = int.Parse(param);
        }
        private void SetTimerModeExecute(ViewBase mv, string param)
        {
            ((DevsysView)mv).TimerMode = int.Parse(param);
        }
        private void SetTempExecute(ViewBase mv, string param)
        {
            // "+" and "-" step the value by one through the SetTemp setter; for example, 24
            // becomes 25 with "+". Any other parameter is parsed as the new value, with no bounds
            // applied.
            if (param.Equals("+"))
                ((DevsysView)mv).SetTemp++;
            else if (param.Equals("-"))
                ((DevsysView)mv).SetTemp--;
            else  //直接数値が来た時
                ((DevsysView)mv).SetTemp = int.Parse(param);
        }
        private void SetFlowExecute(ViewBase mv, string param)
        {
            ((DevsysView)mv).Flow = int.Parse(param);
        }
        private void SetSensorModeExecute(ViewBase mv, string param)
        {
            ((DevsysView)mv).SensorMode = int.Parse(param);
        }
        private void SetFloorModeExecute(ViewBase mv, string param)
        {
            ((DevsysView)mv).FloorMode = int.Parse(param);
        }
        //部屋の設定ハンドラ
        private void SettingExecute(ViewBase mv, string param)
        {
            ((DevsysView)mv).SysSetting();
        }
        //タイマー設定ハンドラ
        private void TimerSettingExecute(ViewBase mv, string param)
        {
            ((DevsysView)mv).DevView.TimerSetting();
        }
    }
}
