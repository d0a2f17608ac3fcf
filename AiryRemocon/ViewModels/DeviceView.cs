/*
 * Adapts one ADevice for WPF data binding. Properties such as Power, State, BaseMode and Outing
 * read and write the wrapped device, and their setters raise change notifications for both the
 * value and its display string. The constructor wires the commands, subscribes to the device's
 * update callback and builds one DevsysView per system. updateCb later replays the notifications
 * on the main window's dispatcher. The settings and timer dialogs edit a view built over
 * Dev.Duplicate(), and the edits are copied back only when the dialog returns true. The schedule
 * is a bit grid in Dev.Schedule: the Sel properties read it, SetSchedule and SetDefSchedule write
 * it, and all of them use the byte layout computed in getScheduleSel and setScheduleSel.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using AiryRemocon.Models;
using AiryRemocon.Views;

namespace AiryRemocon.ViewModels
{
    /// <summary>
    /// Wraps a single device. The dialogs create extra instances over duplicated devices, and each
    /// instance subscribes to the callback of the device it was given.
    /// </summary>
    public class DeviceView : ViewBase
    {
        /// <summary>
        /// Window whose Dispatcher carries updateCb's notifications to the UI thread. It is null
        /// when the constructor's main argument is omitted, as for DevSetting's copy, and updateCb
        /// needs it to be non-null when the device reports an update.
        /// </summary>
        Window mainWin;

        /// <summary>
        /// Device whose fields back almost every property here. The constructor subscribes to its
        /// UpdateValCb, and SetName writes its name through the Name setter.
        /// </summary>
        public ADevice Dev { get; set; }
        /// <summary>
        /// Holds one view per system, sized to Dev.SysNum and filled in the constructor. It stays
        /// null when SysNum is 0, and the loops over it in the State setter, SetName and updateCb
        /// are all bounded by SysNum.
        /// </summary>
        public DevsysView[] SysView { get; set; }
 
        /// <summary>
        /// Inverse of the fail flag last passed to updateCb, and true after construction. The
        /// setter raises no notification itself; updateCb raises NoFail on the dispatcher after
        /// writing it.
        /// </summary>
        public bool NoFail { get; set; }
        /// <summary>
        /// Error text from the last updateCb call, null after construction. StateStr appends it
        /// only when the state is DEVICE_STATE_FAIL and the text is non-null.
        /// </summary>
        public string FailCode { get; set; }

        // プロパティ
        public uint Eoj { get { return Dev.Enl.Eoj; } set { Dev.Enl.Eoj = value; NotifyPropertyChanged("Eoj");  NotifyPropertyChanged("EojStr"); } }
        /// <summary>
        /// Six-digit uppercase hex form of Eoj, zero-padded. Example: 0x0A1B2C gives 0A1B2C. The
        /// Eoj setter also raises EojStr, so the text follows every write.
        /// </summary>
        public string EojStr { get { return Dev.Enl.Eoj.ToString("X6"); } }
        /// <summary>
        /// Reads and writes Dev.Enl without a null check, so Enl must already exist whenever this
        /// is bound. Name is the one property here that does check Enl.
        /// </summary>
        public string Ip { get { return Dev.Enl.Ip; } set { Dev.Enl.Ip = value; NotifyPropertyChanged("Ip"); NotifyPropertyChanged("IpStr"); } }
        /// <summary>
        /// Non-aircon devices with an Enl are labelled by Enl.GetDevName(). Aircon devices and
        /// devices with no Enl show Dev.Name. The setter always stores into Dev.Name, so for a
        /// non-aircon device a new name is kept but the getter keeps returning the Enl label.
        /// </summary>
        public string Name { get { if (Dev.Enl != null) {
                                        if (Dev.Enl.IsAircon()) {
                                            return Dev.Name;
                                        } else {
                                            return Dev.Enl.GetDevName();
                                        }
                                }
                                return Dev.Name;
                            }
                             set { Dev.Name = value; NotifyPropertyChanged("Name"); }
                            }
        /// <summary>
        /// Read-only pass-through of Enl.Production. Nothing here raises a notification for it, so
        /// bindings read it once.
        /// </summary>
        public string Serial { get { return Dev.Enl.Production; } }

        /// <summary>
        /// Created in the constructor. Its string parameter is parsed and assigned to Power.
        /// </summary>
        public ICommand SetPower { get; set; }
        /// <summary>
        /// The setter also raises PowerStr, because that text is derived from the same Dev.Power
        /// value.
        /// </summary>
        public int Power { get { return Dev.Power; } set { Dev.Power = value; NotifyPropertyChanged("Power"); NotifyPropertyChanged("PowerStr"); } }
        /// <summary>
        /// Dev.Power indexes PowerName directly, so only 0 and 1 are valid. Any other value throws
        /// IndexOutOfRangeException when a binding reads the text.
        /// </summary>
        public string PowerStr { get { return PowerName[Dev.Power ]; } }
        /// <summary>
        /// Index 0 is shown as OFF and index 1 as ON.
        /// </summary>
        string[] PowerName = new string[] { "OFF", "ON" };

        /// <summary>
        /// Created in the constructor. Its parameter is parsed and goes through the State setter
        /// below, so system views are updated too.
        /// </summary>
        public ICommand SetState { get; set; }
        /// <summary>
        /// The new state goes to SetColor for this view and then for each of the Dev.SysNum system
        /// views before any notification is raised. Bindings that re-read State and StateStr
        /// therefore see all views already updated for the new state.
        /// </summary>
        public int State { get { return Dev.State; } set { Dev.State = value; SetColor(value);
                                                            for(int i = 0; i < Dev.SysNum; i++) SysView[i].SetColor(value);
                                                            NotifyPropertyChanged("State"); NotifyPropertyChanged("StateStr");} }
        /// <summary>
        /// Picks the label in three steps. A fail state with a code gives the off-label, a space
        /// and the code. Otherwise, Power equal to DEVICE_POWER_ON selects StateOnName, and
        /// anything else selects StateOffName. Both tables have eight entries, so State must lie in
        /// 0..7. Example: State 3 reads 暖房運転中 with power on and 暖房 with power off.
        /// </summary>
        public string StateStr { get { if (Dev.State == ADevice.DEVICE_STATE_FAIL && FailCode != null) return StateOffName[Dev.State] + ' ' + FailCode;
                                       if (Dev.Power == ADevice.DEVICE_POWER_ON) return StateOnName[Dev.State];
                                       return StateOffName[Dev.State]; }
                               }
        /// <summary>
        /// Labels used when the device is not on, indexed by State. Index 0 is the placeholder -.
        /// </summary>
        string[] StateOffName = new string[] { "-", "異常", "運転中", "暖房", "冷房", "除湿(弱)", "除湿(中)", "除湿(強)" };
        /// <summary>
        /// Same order and length as StateOffName, so a single State index selects matching entries
        /// in both tables. Any new state must be added to both arrays at the same position.
        /// </summary>
        string[] StateOnName =  new string[] { "-", "異常", "運転中", "暖房運転中", "冷房運転中", "除湿(弱)運転中", "除湿(中)運転中", "除湿(強)運転中" };

		/// <summary>
		/// Created in the constructor. Its parameter is parsed and assigned to BaseMode.
		/// </summary>
		public ICommand SetBaseMode { get; set; }
        /// <summary>
        /// The setter also raises BaseModeStr, because that text is indexed by the same value.
        /// </summary>
        public int BaseMode { get { return Dev.BaseMode; } set { Dev.BaseMode = value; NotifyPropertyChanged("BaseMode"); NotifyPropertyChanged("BaseModeStr");} }
        /// <summary>
        /// BaseModeName has two entries, so Dev.BaseMode must be 0 or 1 when this is read.
        /// </summary>
        public string BaseModeStr { get { return BaseModeName[Dev.BaseMode]; } }
        /// <summary>
        /// Index 0 labels the individual mode and index 1 the recommended mode.
        /// </summary>
        string[] BaseModeName = new string[] { "個別運転", "推奨運転" };
        /// <summary>
        /// True when any of the first three systems reports BaseMode. It reads Sys[0] to Sys[2]
        /// directly, regardless of SysNum, so those three entries must be non-null. A fourth system
        /// is never consulted.
        /// </summary>
        public bool BaseModeEnable { get { return Dev.Sys[0].BaseMode || Dev.Sys[1].BaseMode || Dev.Sys[2].BaseMode; } }
        /// <summary>
        /// Returns DisableFontBrush when no system allows base mode and NormalFontBrush otherwise.
        /// Neither brush is declared in this class.
        /// </summary>
        public SolidColorBrush BaseModeFontBrush { get { if (!BaseModeEnable) { return DisableFontBrush; } return NormalFontBrush; } }

        /// <summary>
        /// Created in the constructor. Its parameter is parsed and assigned to Outing.
        /// </summary>
        public ICommand SetOuting { get; set; }
        /// <summary>
        /// The setter also raises OutingStr so the displayed label follows the stored value.
        /// </summary>
        public int Outing { get { return Dev.Outing; } set { Dev.Outing = value; NotifyPropertyChanged("Outing"); NotifyPropertyChanged("OutingStr"); } }
        /// <summary>
        /// Dev.Outing indexes a two-entry table, so only 0 and 1 are valid here.
        /// </summary>
        public string OutingStr { get { return OutingName[Dev.Outing]; } }
        string[] OutingName = new string[] { "OFF", "ON" };

        /// <summary>
        /// CVisivility and NCVisivility are exact opposites driven by Enl.IsAircon(), so of each
        /// pair of elements bound to them exactly one is shown. EVisivility follows Dev.Is1801
        /// independently of both.
        /// </summary>
        public Visibility CVisivility  { get { if (Dev.Enl.IsAircon()) return Visibility.Visible; return Visibility.Collapsed; } }
        public Visibility NCVisivility { get { if (Dev.Enl.IsAircon()) return Visibility.Collapsed; return Visibility.Visible; } }
        public Visibility EVisivility  { get { if (Dev.Is1801) return Visibility.Visible; return Visibility.Collapsed; } }

        /// <summary>
        /// The setter also raises OutTempStr, whose text depends on this value.
        /// </summary>
        public int OutTemp { get { return Dev.OutTemp; } set { Dev.OutTemp = value; NotifyPropertyChanged("OutTemp"); NotifyPropertyChanged("OutTempStr"); } }
        /// <summary>
        /// Shows - while the device is in DEVICE_STATE_DISABLE or when BitConv.IsValidS8 rejects
        /// the stored value. Otherwise it shows the number followed by ℃. Example: OutTemp 25 in an
        /// enabled state gives 25℃.
        /// </summary>
        public string OutTempStr { get { if (Dev.State != ADevice.DEVICE_STATE_DISABLE && BitConv.IsValidS8(Dev.OutTemp)) { return Dev.OutTemp.ToString() + "℃"; } return "-"; } }

        /// <summary>
        /// Takes display names for systems a to c from the fixed positions 0 to 2 of Dev.Sys, not
        /// from ActualIdx. It falls back to - when the checked entry is null.
        /// </summary>
        public string SysaName { get { if (Dev.Sys[0] != null) return Dev.Sys[0].Name; return "-"; } }
        public string SysbName { get { if (Dev.Sys[0] != null) return Dev.Sys[1].Name; return "-"; } }
        public string SyscName { get { if (Dev.Sys[0] != null) return Dev.Sys[2].Name; return "-"; } }
        /// <summary>
        /// The fourth name is shown only for Is1801 devices. The &amp;&amp; short-circuit keeps
        /// Sys[3] from being read unless Is1801 is true.
        /// </summary>
        public string SysdName { get { if (Dev.Is1801 && Dev.Sys[3] != null) return Dev.Sys[3].Name; return "-"; } }

        /// <summary>
        /// Passes straight through to Dev.ConfName without any notification. SetName reads it to
        /// assign the device name and the system names.
        /// </summary>
        public ConfigName ConfName { get { return Dev.ConfName; } set { Dev.ConfName = value; } }

        /// <summary>
        /// A new value is kept only when the system at that position in Dev.Sys has a non-negative
        /// ActualIdx. Otherwise the previous selection stays and nothing is raised. The value
        /// indexes Dev.Sys before the check, so it must already be a valid position.
        /// </summary>
        public int SysSel { get { return sysSel; }
                            set { if (0 <= Dev.Sys[value].ActualIdx ) { sysSel = value; NotifyPropertyChanged("SysSel"); } }
                          }
        /// <summary>
        /// Starts at -1, so SetSchedule and SetDefSchedule return at once until a usable system has
        /// been selected.
        /// </summary>
        int sysSel = -1;

        /// <summary>
        /// These three commands open the device dialog, open the timer dialog and apply a default
        /// timer pattern. All are built in the constructor with this view as their target.
        /// </summary>
        public ICommand DevSettingCmd { get; set; }
        public ICommand TimerSettingCmd { get; set; }
        public ICommand DefTimerSettingCmd { get; set; }
        /// <summary>
        /// Cleared by TimerSetting just before its dialog opens. SetSchedule sets it when the
        /// selected system's TimerMode is SYSTEM_TIMER_RECOM. No change notification is raised for
        /// it.
        /// </summary>
        public bool TimerSettingNotify { get; set; }

        /// <summary>
        /// Sel{s}_{n} is the cell for display position s and slot n of 48. It returns OnBrush when
        /// that slot's bit is set in the block chosen by getActualIdx(s), and BaseBrush otherwise.
        /// These names must keep this exact form, because SetSchedule and SetDefSchedule build them
        /// as strings for NotifyPropertyChanged.
        /// </summary>
        public SolidColorBrush Sel0_0 { get { if (getScheduleSel(getActualIdx(0),0)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_1 { get { if (getScheduleSel(getActualIdx(0),1)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_2 { get { if (getScheduleSel(getActualIdx(0),2)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_3 { get { if (getScheduleSel(getActualIdx(0),3)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_4 { get { if (getScheduleSel(getActualIdx(0),4)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_5 { get { if (getScheduleSel(getActualIdx(0),5)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_6 { get { if (getScheduleSel(getActualIdx(0),6)) return OnBrush; return BaseBrush; } }
        /// <summary>
        /// Slot 8 is the first slot stored in the second byte of the half: 8 / 8 = 1 and 8 % 8 = 0,
        /// so bit 0 of that byte.
        /// </summary>
        public SolidColorBrush Sel0_7 { get { if (getScheduleSel(getActualIdx(0),7)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_8 { get { if (getScheduleSel(getActualIdx(0),8)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_9 { get { if (getScheduleSel(getActualIdx(0),9)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_10 { get { if (getScheduleSel(getActualIdx(0),10)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_11 { get { if (getScheduleSel(getActualIdx(0),11)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_12 { get { if (getScheduleSel(getActualIdx(0),12)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_13 { get { if (getScheduleSel(getActualIdx(0),13)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_14 { get { if (getScheduleSel(getActualIdx(0),14)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_15 { get { if (getScheduleSel(getActualIdx(0),15)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_16 { get { if (getScheduleSel(getActualIdx(0),16)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_17 { get { if (getScheduleSel(getActualIdx(0),17)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_18 { get { if (getScheduleSel(getActualIdx(0),18)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_19 { get { if (getScheduleSel(getActualIdx(0),19)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_20 { get { if (getScheduleSel(getActualIdx(0),20)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_21 { get { if (getScheduleSel(getActualIdx(0),21)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_22 { get { if (getScheduleSel(getActualIdx(0),22)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_23 { get { if (getScheduleSel(getActualIdx(0),23)) return OnBrush; return BaseBrush; } }
        /// <summary>
        /// Slot 24 starts the fourth byte of the half: 24 / 8 = 3 and bit 0.
        /// </summary>
        public SolidColorBrush Sel0_24 { get { if (getScheduleSel(getActualIdx(0),24)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_25 { get { if (getScheduleSel(getActualIdx(0),25)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_26 { get { if (getScheduleSel(getActualIdx(0),26)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_27 { get { if (getScheduleSel(getActualIdx(0),27)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_28 { get { if (getScheduleSel(getActualIdx(0),28)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_29 { get { if (getScheduleSel(getActualIdx(0),29)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_30 { get { if (getScheduleSel(getActualIdx(0),30)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_31 { get { if (getScheduleSel(getActualIdx(0),31)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_32 { get { if (getScheduleSel(getActualIdx(0),32)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_33 { get { if (getScheduleSel(getActualIdx(0),33)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_34 { get { if (getScheduleSel(getActualIdx(0),34)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_35 { get { if (getScheduleSel(getActualIdx(0),35)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_36 { get { if (getScheduleSel(getActualIdx(0),36)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_37 { get { if (getScheduleSel(getActualIdx(0),37)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_38 { get { if (getScheduleSel(getActualIdx(0),38)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_39 { get { if (getScheduleSel(getActualIdx(0),39)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_40 { get { if (getScheduleSel(getActualIdx(0),40)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_41 { get { if (getScheduleSel(getActualIdx(0),41)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_42 { get { if (getScheduleSel(getActualIdx(0),42)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_43 { get { if (getScheduleSel(getActualIdx(0),43)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_44 { get { if (getScheduleSel(getActualIdx(0),44)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_45 { get { if (getScheduleSel(getActualIdx(0),45)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel0_46 { get { if (getScheduleSel(getActualIdx(0),46)) return OnBrush; return BaseBrush; } }
        /// <summary>
        /// The last slot, 47, maps to byte 5 and bit 7, so the 48 slots fill exactly the first six
        /// bytes of each 18-byte half.
        /// </summary>
        public SolidColorBrush Sel0_47 { get { if (getScheduleSel(getActualIdx(0),47)) return OnBrush; return BaseBrush; } }

        /// <summary>
        /// The second display position follows the same rule. For an instance whose Dev.SysNum is
        /// 1, getActualIdx(1) returns -1, so every cell here reads BaseBrush.
        /// </summary>
        public SolidColorBrush Sel1_0 { get { if (getScheduleSel(getActualIdx(1),0)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_1 { get { if (getScheduleSel(getActualIdx(1),1)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_2 { get { if (getScheduleSel(getActualIdx(1),2)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_3 { get { if (getScheduleSel(getActualIdx(1),3)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_4 { get { if (getScheduleSel(getActualIdx(1),4)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_5 { get { if (getScheduleSel(getActualIdx(1),5)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_6 { get { if (getScheduleSel(getActualIdx(1),6)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_7 { get { if (getScheduleSel(getActualIdx(1),7)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_8 { get { if (getScheduleSel(getActualIdx(1),8)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_9 { get { if (getScheduleSel(getActualIdx(1),9)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_10 { get { if (getScheduleSel(getActualIdx(1),10)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_11 { get { if (getScheduleSel(getActualIdx(1),11)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_12 { get { if (getScheduleSel(getActualIdx(1),12)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_13 { get { if (getScheduleSel(getActualIdx(1),13)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_14 { get { if (getScheduleSel(getActualIdx(1),14)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_15 { get { if (getScheduleSel(getActualIdx(1),15)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_16 { get { if (getScheduleSel(getActualIdx(1),16)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_17 { get { if (getScheduleSel(getActualIdx(1),17)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_18 { get { if (getScheduleSel(getActualIdx(1),18)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_19 { get { if (getScheduleSel(getActualIdx(1),19)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_20 { get { if (getScheduleSel(getActualIdx(1),20)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_21 { get { if (getScheduleSel(getActualIdx(1),21)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_22 { get { if (getScheduleSel(getActualIdx(1),22)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_23 { get { if (getScheduleSel(getActualIdx(1),23)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_24 { get { if (getScheduleSel(getActualIdx(1),24)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_25 { get { if (getScheduleSel(getActualIdx(1),25)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_26 { get { if (getScheduleSel(getActualIdx(1),26)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_27 { get { if (getScheduleSel(getActualIdx(1),27)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_28 { get { if (getScheduleSel(getActualIdx(1),28)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_29 { get { if (getScheduleSel(getActualIdx(1),29)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_30 { get { if (getScheduleSel(getActualIdx(1),30)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_31 { get { if (getScheduleSel(getActualIdx(1),31)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_32 { get { if (getScheduleSel(getActualIdx(1),32)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_33 { get { if (getScheduleSel(getActualIdx(1),33)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_34 { get { if (getScheduleSel(getActualIdx(1),34)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_35 { get { if (getScheduleSel(getActualIdx(1),35)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_36 { get { if (getScheduleSel(getActualIdx(1),36)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_37 { get { if (getScheduleSel(getActualIdx(1),37)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_38 { get { if (getScheduleSel(getActualIdx(1),38)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_39 { get { if (getScheduleSel(getActualIdx(1),39)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_40 { get { if (getScheduleSel(getActualIdx(1),40)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_41 { get { if (getScheduleSel(getActualIdx(1),41)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_42 { get { if (getScheduleSel(getActualIdx(1),42)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_43 { get { if (getScheduleSel(getActualIdx(1),43)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_44 { get { if (getScheduleSel(getActualIdx(1),44)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_45 { get { if (getScheduleSel(getActualIdx(1),45)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_46 { get { if (getScheduleSel(getActualIdx(1),46)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel1_47 { get { if (getScheduleSel(getActualIdx(1),47)) return OnBrush; return BaseBrush; } }
 
        /// <summary>
        /// The third display position. With Dev.SysNum of 2, getActualIdx(2) returns -1 and every
        /// cell in this block shows BaseBrush.
        /// </summary>
        public SolidColorBrush Sel2_0 { get { if (getScheduleSel(getActualIdx(2), 0)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_1 { get { if (getScheduleSel(getActualIdx(2), 1)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_2 { get { if (getScheduleSel(getActualIdx(2), 2)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_3 { get { if (getScheduleSel(getActualIdx(2), 3)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_4 { get { if (getScheduleSel(getActualIdx(2), 4)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_5 { get { if (getScheduleSel(getActualIdx(2), 5)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_6 { get { if (getScheduleSel(getActualIdx(2), 6)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_7 { get { if (getScheduleSel(getActualIdx(2), 7)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_8 { get { if (getScheduleSel(getActualIdx(2), 8)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_9 { get { if (getScheduleSel(getActualIdx(2), 9)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_10 { get { if (getScheduleSel(getActualIdx(2), 10)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_11 { get { if (getScheduleSel(getActualIdx(2), 11)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_12 { get { if (getScheduleSel(getActualIdx(2), 12)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_13 { get { if (getScheduleSel(getActualIdx(2), 13)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_14 { get { if (getScheduleSel(getActualIdx(2), 14)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_15 { get { if (getScheduleSel(getActualIdx(2), 15)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_16 { get { if (getScheduleSel(getActualIdx(2), 16)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_17 { get { if (getScheduleSel(getActualIdx(2), 17)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_18 { get { if (getScheduleSel(getActualIdx(2), 18)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_19 { get { if (getScheduleSel(getActualIdx(2), 19)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_20 { get { if (getScheduleSel(getActualIdx(2), 20)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_21 { get { if (getScheduleSel(getActualIdx(2), 21)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_22 { get { if (getScheduleSel(getActualIdx(2), 22)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_23 { get { if (getScheduleSel(getActualIdx(2), 23)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_24 { get { if (getScheduleSel(getActualIdx(2), 24)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_25 { get { if (getScheduleSel(getActualIdx(2), 25)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_26 { get { if (getScheduleSel(getActualIdx(2), 26)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_27 { get { if (getScheduleSel(getActualIdx(2), 27)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_28 { get { if (getScheduleSel(getActualIdx(2), 28)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_29 { get { if (getScheduleSel(getActualIdx(2), 29)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_30 { get { if (getScheduleSel(getActualIdx(2), 30)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_31 { get { if (getScheduleSel(getActualIdx(2), 31)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_32 { get { if (getScheduleSel(getActualIdx(2), 32)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_33 { get { if (getScheduleSel(getActualIdx(2), 33)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_34 { get { if (getScheduleSel(getActualIdx(2), 34)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_35 { get { if (getScheduleSel(getActualIdx(2), 35)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_36 { get { if (getScheduleSel(getActualIdx(2), 36)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_37 { get { if (getScheduleSel(getActualIdx(2), 37)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_38 { get { if (getScheduleSel(getActualIdx(2), 38)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_39 { get { if (getScheduleSel(getActualIdx(2), 39)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_40 { get { if (getScheduleSel(getActualIdx(2), 40)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_41 { get { if (getScheduleSel(getActualIdx(2), 41)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_42 { get { if (getScheduleSel(getActualIdx(2), 42)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_43 { get { if (getScheduleSel(getActualIdx(2), 43)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_44 { get { if (getScheduleSel(getActualIdx(2), 44)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_45 { get { if (getScheduleSel(getActualIdx(2), 45)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_46 { get { if (getScheduleSel(getActualIdx(2), 46)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel2_47 { get { if (getScheduleSel(getActualIdx(2), 47)) return OnBrush; return BaseBrush; } }

        /// <summary>
        /// The fourth display position. These cells can show OnBrush only when Dev.SysNum is 4 and
        /// Sys[3] has a non-negative ActualIdx.
        /// </summary>
        public SolidColorBrush Sel3_0 { get { if (getScheduleSel(getActualIdx(3), 0)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_1 { get { if (getScheduleSel(getActualIdx(3), 1)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_2 { get { if (getScheduleSel(getActualIdx(3), 2)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_3 { get { if (getScheduleSel(getActualIdx(3), 3)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_4 { get { if (getScheduleSel(getActualIdx(3), 4)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_5 { get { if (getScheduleSel(getActualIdx(3), 5)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_6 { get { if (getScheduleSel(getActualIdx(3), 6)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_7 { get { if (getScheduleSel(getActualIdx(3), 7)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_8 { get { if (getScheduleSel(getActualIdx(3), 8)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_9 { get { if (getScheduleSel(getActualIdx(3), 9)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_10 { get { if (getScheduleSel(getActualIdx(3), 10)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_11 { get { if (getScheduleSel(getActualIdx(3), 11)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_12 { get { if (getScheduleSel(getActualIdx(3), 12)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_13 { get { if (getScheduleSel(getActualIdx(3), 13)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_14 { get { if (getScheduleSel(getActualIdx(3), 14)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_15 { get { if (getScheduleSel(getActualIdx(3), 15)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_16 { get { if (getScheduleSel(getActualIdx(3), 16)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_17 { get { if (getScheduleSel(getActualIdx(3), 17)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_18 { get { if (getScheduleSel(getActualIdx(3), 18)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_19 { get { if (getScheduleSel(getActualIdx(3), 19)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_20 { get { if (getScheduleSel(getActualIdx(3), 20)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_21 { get { if (getScheduleSel(getActualIdx(3), 21)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_22 { get { if (getScheduleSel(getActualIdx(3), 22)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_23 { get { if (getScheduleSel(getActualIdx(3), 23)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_24 { get { if (getScheduleSel(getActualIdx(3), 24)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_25 { get { if (getScheduleSel(getActualIdx(3), 25)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_26 { get { if (getScheduleSel(getActualIdx(3), 26)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_27 { get { if (getScheduleSel(getActualIdx(3), 27)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_28 { get { if (getScheduleSel(getActualIdx(3), 28)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_29 { get { if (getScheduleSel(getActualIdx(3), 29)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_30 { get { if (getScheduleSel(getActualIdx(3), 30)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_31 { get { if (getScheduleSel(getActualIdx(3), 31)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_32 { get { if (getScheduleSel(getActualIdx(3), 32)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_33 { get { if (getScheduleSel(getActualIdx(3), 33)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_34 { get { if (getScheduleSel(getActualIdx(3), 34)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_35 { get { if (getScheduleSel(getActualIdx(3), 35)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_36 { get { if (getScheduleSel(getActualIdx(3), 36)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_37 { get { if (getScheduleSel(getActualIdx(3), 37)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_38 { get { if (getScheduleSel(getActualIdx(3), 38)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_39 { get { if (getScheduleSel(getActualIdx(3), 39)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_40 { get { if (getScheduleSel(getActualIdx(3), 40)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_41 { get { if (getScheduleSel(getActualIdx(3), 41)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_42 { get { if (getScheduleSel(getActualIdx(3), 42)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_43 { get { if (getScheduleSel(getActualIdx(3), 43)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_44 { get { if (getScheduleSel(getActualIdx(3), 44)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_45 { get { if (getScheduleSel(getActualIdx(3), 45)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_46 { get { if (getScheduleSel(getActualIdx(3), 46)) return OnBrush; return BaseBrush; } }
        public SolidColorBrush Sel3_47 { get { if (getScheduleSel(getActualIdx(3), 47)) return OnBrush; return BaseBrush; } }

        /// <summary>
        /// Creates the commands first and then binds the device. main may be omitted, but updateCb
        /// uses mainWin whenever this device reports an update. SetColor receives the initial state
        /// before the system views exist, so here only this view gets it; each DevsysView receives
        /// this instance in its own constructor.
        /// </summary>
        public DeviceView(ADevice dev, Window main = null)
        {
            SetPower = new DelegateCommand(this, SetPowerExecute, null);
            SetState = new DelegateCommand(this, SetStateExecute, null);
            SetBaseMode = new DelegateCommand(this, SetBaseExecute, null);
            SetOuting = new DelegateCommand(this, SetOutingExecute, null);
            DevSettingCmd = new DelegateCommand(this, DevSettingExecute, null);
            TimerSettingCmd = new DelegateCommand(this, TimerSettingExecute, null);
            DefTimerSettingCmd = new DelegateCommand(this, DefTimerSettingExecute, null);

            Dev = dev;
            NoFail = true;
            FailCode = null;

            this.mainWin = main;

            // Hooks updateCb so changes reported by the device reach the bindings. Every
            // DeviceView built over a device adds its own handler to that device.
            dev.UpdateValCb += updateCb;

            SetColor(Dev.State);
            // Each DevsysView gets the Dev.Sys entry at the same position plus a back reference to
            // this view.
            if (0 < Dev.SysNum) {
                SysView = new DevsysView[Dev.SysNum];
                for (int i = 0; i < Dev.SysNum; i++) {
                    SysView[i] = new DevsysView(Dev.Sys[i], this);
                }
            }

            // Runs last, because it writes names into the SysView entries created just above.
            SetName();
        }

        /// <summary>
        /// Edits a duplicate of the device in a modal dialog, so cancelling leaves Dev untouched.
        /// Only a true dialog result passes the edited copy to Dev.DevSetting. The copy's view is
        /// built without a main window.
        /// </summary>
        public void DevSetting()
        {
            DeviceView dv = new DeviceView(Dev.Duplicate());
            DevSetting ds = new DevSetting() { DataContext = dv };
            // ShowDialog returns bool?, and both null and false are treated as cancel by the check
            // below.
            Nullable<bool> result = ds.ShowDialog();
            if (result == true) {
                Dev.DevSetting(dv.Dev);
            }
        }

        /// <summary>
        /// Follows the same copy, edit and apply steps as DevSetting. Here the copy's view receives
        /// mainWin, and accepted changes go through Dev.TimerSetting rather than Dev.DevSetting.
        /// </summary>
        public void TimerSetting()
        {
            DeviceView dv = new DeviceView(Dev.Duplicate(), mainWin);
            TimerSetting ts = new TimerSetting() { DataContext = dv };
            // Cleared on this instance before the dialog opens. Schedule edits made in the dialog
            // run SetSchedule on the copy's view, not on this one.
            TimerSettingNotify = false;
            Nullable<bool> result = ts.ShowDialog();
            if (result == true) {
                Dev.TimerSetting(dv.Dev);
            }
        }

        /// <summary>
        /// Copies the configured device name into Name, which writes Dev.Name and notifies. Then it
        /// names each system view from ConfName by its ActualIdx: 0 gets SysaName, 1 SysbName, 2
        /// SyscName and 3 SysdName. A view whose ActualIdx falls outside 0..3 keeps its current
        /// name.
        /// </summary>
        public void SetName()
        {
            Name = ConfName.Name;

            for (int i = 0; i < Dev.SysNum; i++) {
                if (SysView[i].Sys.ActualIdx == 0) SysView[i].Name = ConfName.SysaName;
                if (SysView[i].Sys.ActualIdx == 1) SysView[i].Name = ConfName.SysbName;
                if (SysView[i].Sys.ActualIdx == 2) SysView[i].Name = ConfName.SyscName;
                if (SysView[i].Sys.ActualIdx == 3) SysView[i].Name = ConfName.SysdName;
            }
        }

        /// <summary>
        /// Sets or clears slots start through end inclusive for the selected system, notifying each
        /// matching Sel property. Example: start 2, end 5, sel true sets bits 2 to 5 of the half's
        /// first byte and raises Sel{sysSel}_2 through Sel{sysSel}_5. Callers keep the range within
        /// 0..47 so each notified name matches a bound cell.
        /// </summary>
        public void SetSchedule(int start, int end, bool sel)
        {
            if (sysSel < 0) return;
            // sysSel is a position in Dev.Sys, while the bit block is chosen by ActualIdx. The
            // notified names use sysSel because the Sel properties do the position-to-ActualIdx
            // mapping themselves.
            int actIdx = Dev.Sys[sysSel].ActualIdx;
            if (0 <= actIdx) {
                for (int i = start; i <= end; i++) {
                    setScheduleSel(actIdx, i, sel);
                    NotifyPropertyChanged($"Sel{sysSel}_{i}");
                }
                // The flag is raised once, after the whole range has been written, and only for
                // systems whose TimerMode is SYSTEM_TIMER_RECOM.
                if (Dev.Sys[sysSel]?.TimerMode == Devsys.SYSTEM_TIMER_RECOM)
                    TimerSettingNotify = true;
            }
        }

        /// <summary>
        /// Copies a six-byte default pattern from Config.DefTimer into the selected system's
        /// current half of Dev.Schedule. The source and destination offsets both add 0 for
        /// DEVICE_STATE_HEAT and 18 for any other state, so heat and non-heat patterns stay
        /// separate.
        /// </summary>
        public void SetDefSchedule(int no)
        {
            if (sysSel < 0) return;
            int actIdx = Dev.Sys[sysSel].ActualIdx;

            if (0 <= actIdx) {
                // Example: no 2 in a non-heat state gives defPos 2 * 6 + 18 = 30. With actIdx 1
                // the target is 1 * 36 + 18 = 54, so bytes 30..35 land in 54..59, which covers all
                // 48 slots of that half.
                int defPos = no * 6 + ((Dev.State == ADevice.DEVICE_STATE_HEAT) ? 0 : 18);
                int schedPos = actIdx * 36 + ((Dev.State == ADevice.DEVICE_STATE_HEAT) ? 0 : 18);
                // Array.Copy throws ArgumentException when either six-byte range runs past the end
                // of its array. no and actIdx must therefore address an existing pattern and an
                // existing block.
                Array.Copy(Config.DefTimer, defPos, Dev.Schedule, schedPos, 6);
                // Every cell of the selected system is re-notified, because any of its bits may
                // have changed in the copy.
                for (int i = 0; i <= 48; i ++) {
                    NotifyPropertyChanged($"Sel{sysSel}_{i}");
                }
            }
        }

        /// <summary>
        /// Device callback. It records the fail flag and code at once, then queues all
        /// notifications on mainWin's dispatcher with BeginInvoke. The callback returns without
        /// waiting for the UI, and the notifications run on the dispatcher's thread even if the
        /// callback arrives on another thread.
        /// </summary>
        void updateCb(bool fail, string err = null)
        {
            // Both fields are written on the calling thread, before the queued notifications make
            // bindings read them.
            NoFail = !fail;
            FailCode = err;

            mainWin.Dispatcher.BeginInvoke(new Action(() => {

                NotifyPropertyChanged("NoFail");

                NotifyPropertyChanged("Power");
                NotifyPropertyChanged("PowerStr");

                NotifyPropertyChanged("State");
                NotifyPropertyChanged("StateStr");

                NotifyPropertyChanged("BaseMode");
                NotifyPropertyChanged("BaseModeStr");

                NotifyPropertyChanged("OutTemp");
                NotifyPropertyChanged("OutTempStr");

                NotifyPropertyChanged("Outing");
                NotifyPropertyChanged("OutingStr");

                // SetColor runs before HeaderBrush and BackBrush are raised, so bindings re-read
                // them after it has applied the current state.
                SetColor(Dev.State);
                NotifyPropertyChanged("HeaderBrush");
                NotifyPropertyChanged("BackBrush");

                // Only system views whose ActualIdx is non-negative are refreshed. The other views
                // are left as they are.
                for (int i = 0; i < Dev.SysNum; i++) {
                    if (0 <= Dev.Sys[i].ActualIdx) {
                        SysView[i].UpdateCb();
                    }
                }
            }));
        }

        /// <summary>
        /// Each ActualIdx owns 36 bytes, split into an 18-byte half at offset 0 for
        /// DEVICE_STATE_HEAT and one at offset 18 for any other state. Slot no sits in byte no / 8,
        /// bit no % 8. Example: idx 1, non-heat, no 13 gives byte 36 + 18 + 1 = 55 and mask 1
        /// &lt;&lt; 5 = 0x20. A negative idx reads as unset.
        /// </summary>
        bool getScheduleSel(int idx, int no)
        {
            if (idx < 0) return false;
            int schedPos = idx * 36 + ((Dev.State == ADevice.DEVICE_STATE_HEAT) ? 0 : 18) + no / 8;
            return (Dev.Schedule[schedPos] & (1 << (no % 8))) != 0;
        }

        /// <summary>
        /// Uses the same position formula as getScheduleSel, so the two must change together.
        /// Setting ORs the bit in. Clearing ANDs with the complement, which for no 13 is the mask
        /// 0xDF, leaving the other seven bits of the byte untouched.
        /// </summary>
        void setScheduleSel(int idx, int no, bool sel)
        {
            if (idx < 0) return;
            int schedPos = idx * 36 + ((Dev.State == ADevice.DEVICE_STATE_HEAT) ? 0 : 18) + no / 8;
            if (sel) {
                Dev.Schedule[schedPos] |= (byte)(1 << (no % 8));
            } else {
                Dev.Schedule[schedPos] &= (byte)(~(1 << (no % 8)));
            }
        }

        /// <summary>
        /// Maps a display position to its ActualIdx. Positions outside 0..SysNum-1 return -1, so
        /// the Sel properties for absent systems stay at BaseBrush.
        /// </summary>
        int getActualIdx(int sysIdx)
        {
            int idx = -1;
            if (sysIdx >= 0 && sysIdx < Dev.SysNum) {
                idx = Dev.Sys[sysIdx].ActualIdx;
            }
            return idx;
        }

        /// <summary>
        /// Command handlers receive the view as ViewBase and cast it back to DeviceView. int.Parse
        /// throws FormatException when the parameter is not an integer. The parsed value goes to
        /// the setter without a range check.
        /// </summary>
        void SetPowerExecute(ViewBase mv, string param)
        {
            ((DeviceView)mv).Power = int.Parse(param);
        }
       /// <summary>
       /// The parsed state passes through the State setter, so SetColor also runs for every system
       /// view.
       /// </summary>
       void SetStateExecute(ViewBase mv, string param)
        {
            ((DeviceView)mv).State = int.Parse(param);
        }
       /// <summary>
       /// The parsed value must be 0 or 1 for BaseModeStr to be readable afterwards.
       /// </summary>
       void SetBaseExecute(ViewBase mv, string param)
        {
            ((DeviceView)mv).BaseMode = int.Parse(param);
        }
        /// <summary>
        /// The parsed value must be 0 or 1 for OutingStr to be readable afterwards.
        /// </summary>
        void SetOutingExecute(ViewBase mv, string param)
        {
            ((DeviceView)mv).Outing = int.Parse(param);
        }
        /// <summary>
        /// Opens the device dialog. The device is changed only if the dialog returns true.
        /// </summary>
        void DevSettingExecute(ViewBase mv, string param)
        {
            ((DeviceView)mv).DevSetting();
        }
        /// <summary>
        /// Opens the timer dialog. The schedule is applied only if the dialog returns true.
        /// </summary>
        void TimerSettingExecute(ViewBase mv, string param)
        {
            ((DeviceView)mv).TimerSetting();
        }
        /// <summary>
        /// The parsed parameter selects which six-byte pattern in Config.DefTimer SetDefSchedule
        /// copies. Nothing is copied while no system is selected.
        /// </summary>
        void DefTimerSettingExecute(ViewBase mv, string param)
        {
            ((DeviceView)mv).SetDefSchedule(int.Parse(param));
        }
    }
}
