/*
 * Lets the user drag across a row of 48 slots, then opens a TimeSetting dialog for the selected
 * system and, if it is confirmed, applies the range through DeviceView.SetSchedule. Mouse down
 * stores the start slot that mouse up reads.
 */
using AiryRemocon.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace AiryRemocon.Views
{
    /// <summary>
    /// TimerSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class TimerSetting : Window
    {
        public TimerSetting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stays -1 when no system is selected or the press fell outside the row, which makes mouse
        /// up do nothing.
        /// </summary>
        int start = -1;

        private void Sel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(this);

            var end = getIdx(p);

            if ((0 <= start) && (0 <= end))
            {
                // Swapping makes a right-to-left drag give the same range.
                if(end < start)
                {
                    var temp = start;
                    start = end;
                    end = temp;
                }

                var win = new TimeSetting(start, end);
                win.DataContext = ((DeviceView)DataContext).SysView[((DeviceView)DataContext).SysSel];

                // Only an accepted dialog changes the schedule, and its Erase choice is passed
                // inverted.
                if (true == win.ShowDialog())
                {
                    ((DeviceView)DataContext).SetSchedule(win.Start, win.End, !win.Erase);
                }
            }
        }

        private void Sel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(this);

            if( 0 <= ((DeviceView)DataContext).SysSel )
            {
                start = getIdx(p);
            }
            else
            {
                start = -1;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Answering No closes without setting DialogResult, so the window counts as not
            // accepted.
            if( (((DeviceView)DataContext).TimerSettingNotify)
                && (MessageBoxResult.No == MessageBox.Show("運転スケジュールが更新されますがよろしいですか", "確認", MessageBoxButton.YesNo)))
            {
                Close();
            }
            else
            {
                DialogResult = true;
                Close();
            }
        }

        private int getIdx( Point p )
        {
            var t0 = Sel0.TranslatePoint(new Point(0, 0), this);
            var t47 = Sel47.TranslatePoint(new Point(0, 0), this);
            var p0 = t47.X - t0.X;
            var p1 = (p.X - t0.X);

            // Slot width is the Sel0-to-Sel47 gap over 47; with Sel0 at 10 and Sel47 at 480, x =
            // 35 gives 2.5, which becomes slot 2.
            var ans = p1 / (p0 / 47.0);

            if( ( ans< 0.0) || (48.0 <= ans))
            {
                return -1;
            }

            return (int)ans;
        }
    }
}
