/*
 * Base class for the view models. It implements INotifyPropertyChanged, holds the colours and
 * brushes shared by the screens, and reads its font sizes from Config when each instance is
 * created. SetColor maps a device state code to header and background colours. Its plain property
 * setters raise no notifications, so derived classes announce changes themselves.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using AiryRemocon.Models;

namespace AiryRemocon.ViewModels
{
    //--------------------------
    // ViewBase
    //--------------------------
#pragma warning disable CS0067
    [Serializable]
    public class ViewBase : INotifyPropertyChanged
    {

        /// <summary>
        /// プロパティ変更通知
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        //--------------------------
        // Color
        //--------------------------
        private Color onColor;
        private SolidColorBrush onBrush;

        /// <summary>
        /// These colour and brush pairs are independent properties. Setting a colour does not
        /// rebuild its brush, so code that changes one must set the other.
        /// </summary>
        public Color OnColor { get => onColor; set => onColor = value; }
        public SolidColorBrush OnBrush { get => onBrush; set => onBrush = value; }

        //--------------------------
        // Color
        //--------------------------
        private Color okColor;
        private SolidColorBrush okBrush;

        public Color OkColor { get => okColor; set => okColor = value; }
        public SolidColorBrush OkBrush { get => okBrush; set => okBrush = value; }

        //--------------------------
        // Color
        //--------------------------
        private Color headerColor;
        private SolidColorBrush headerBrush;

        public Color HeaderColor { get => headerColor; set => headerColor = value; }
        /// <summary>
        /// HeaderColor and BackColor are not set in the constructor, so HeaderBrush and BackBrush
        /// stay null until SetColor runs.
        /// </summary>
        public SolidColorBrush HeaderBrush { get => headerBrush; set => headerBrush = value; }


        //--------------------------
        // Color
        //--------------------------
        private Color backColor;
        private SolidColorBrush backBrush;

        public Color BackColor { get => backColor; set => backColor = value; }
        public SolidColorBrush BackBrush { get => backBrush; set => backBrush = value; }

        //--------------------------
        // Color
        //--------------------------
        private Color baseColor;
        private SolidColorBrush baseBrush;

        public Color BaseColor { get => baseColor; set => baseColor = value; }
        public SolidColorBrush BaseBrush { get => baseBrush; set => baseBrush = value; }


        //--------------------------------------
        // FontSize
        //--------------------------------------
        private int fontSize = Config.FontSize;
        /// <summary>
        /// Both values are copied from Config when the instance is created, so later changes to
        /// Config do not reach existing views.
        /// </summary>
        private int headerFontSize = Config.HeaderFontSize;

        //フォントサイズ
        public int FontSize { get => fontSize; set => fontSize = value; }
        //ヘッダ用フォントサイズ
        public int HeaderFontSize { get => headerFontSize; set => headerFontSize = value; }

        //フォント色
        public SolidColorBrush NormalFontBrush { get; set; }
        public SolidColorBrush DisableFontBrush { get; set; }

        //--------------------------
        // コンストラクタ
        //--------------------------
        public ViewBase()
        {
            // Each brush is built from its colour right after that colour is set.
            BaseColor = Color.FromRgb(255, 255, 255);
            BaseBrush = new SolidColorBrush(BaseColor);


            OnColor = Color.FromRgb(0x7A, 0xc8, 0x54);
            OnBrush = new SolidColorBrush(OnColor);


            OkColor = Color.FromRgb(0x34, 0xA0, 0xBC);
            OkBrush = new SolidColorBrush(OkColor);

            // Derived views choose between these two brushes to grey out labels that do not apply.
            NormalFontBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            DisableFontBrush = new SolidColorBrush(Color.FromRgb(0xA0, 0xA0, 0xA0));
        }


        //--------------------------
        // エクスチェンジイベント
        //--------------------------
        public void NotifyPropertyChanged(string info)
        {
            // Without subscribers the event is null, and this check skips raising it.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }


        //--------------------------
        // GetIndex - convert string to int
        //--------------------------
        public int GetIndex(string[] table, string val)
        {
            // Returns the position of the first entry equal to val. For example, table {"a","b"}
            // with "b" gives 1.
            int i = 0;
            foreach(var aval in table)
            {
                if (aval.Equals(val))
                    return i;
                i++;
            }
            // A value that is not found also yields 0, the same result as a match on the first
            // entry.
            return 0;
        }

        //--------------------------
        // SetColor - set color by state
        //--------------------------
        public void SetColor(int state)
        {
            // States 0x04 to 0x07 share one pair of colours. State 0x00 and any unknown code fall
            // through to the default pair.
            switch (state)
            {
                case 0x02:       //送風   Gray
                    HeaderColor = Color.FromRgb(0xD3, 0xD3, 0xD3);
                    BackColor = Color.FromRgb(0xF5, 0xF5, 0xF5);
                    break;
                case 0x01:      // 停止中  Red
                    HeaderColor = Color.FromRgb(0xFF, 0x00, 0x00);
                    BackColor = Color.FromRgb(0xFE, 0xFE, 0xFE);
                    break;
                case 0x03:      // 暖房中  Orange
                    HeaderColor = Color.FromRgb(0xFE, 0xCE, 0x5A);
                    BackColor = Color.FromRgb(0xF3, 0xED, 0xD5);
                    break;
                case 0x04:      // 冷房中 Blue
                    HeaderColor = Color.FromRgb(0x9A, 0xCC, 0xFD);
                    BackColor = Color.FromRgb(0xE5, 0xF3, 0xFE);
                    break;
                case 0x05:      // 除湿中 Blue
                    HeaderColor = Color.FromRgb(0x9A, 0xCC, 0xFD);
                    BackColor = Color.FromRgb(0xE5, 0xF3, 0xFE);
                    break;
                case 0x06:      // ながら除湿 Blue
                    HeaderColor = Color.FromRgb(0x9A, 0xCC, 0xFD);
                    BackColor = Color.FromRgb(0xE5, 0xF3, 0xFE);
                    break;
                case 0x07:      // 冷房除湿中 Blue
                    HeaderColor = Color.FromRgb(0x9A, 0xCC, 0xFD);
                    BackColor = Color.FromRgb(0xE5, 0xF3, 0xFE);
                    break;
                case 0x00:      // 未接続
                default:
                    HeaderColor = Color.FromRgb(0xF5, 0xF5, 0xF5);
                    BackColor = Color.FromRgb(0xFE, 0xFE, 0xFE);
                    break;
            }
            // New brush objects replace the old ones rather than being modified, so bound controls
            // only change after HeaderBrush and BackBrush are notified, as UpdateCb does.
            HeaderBrush = new SolidColorBrush(HeaderColor);
            BackBrush = new SolidColorBrush(BackColor);
        }


    }
#pragma warning restore CS0067
}
