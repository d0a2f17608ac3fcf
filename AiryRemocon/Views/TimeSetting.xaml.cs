using System.Windows;
using System.Windows.Controls;

namespace AiryRemocon.Views
{
    /// <summary>
    /// TimeSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class TimeSetting : Window
    {
        public bool Erase = false;
        public int Start = -1;
        public int End = -1;
        public TimeSetting(int start, int end)
        {
            InitializeComponent();
            this.Start = start;
            // End is stored inclusive but shown as the boundary after the last slot, so slot 47
            // shows as 24:00.
            this.End = end + 1;
            StartHour.SelectedIndex = start / 2;
            StartMin.SelectedIndex = start % 2;
            EndHour.SelectedIndex = End / 2;
            EndMin.SelectedIndex = End % 2;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            getIndex();
            this.DialogResult = true;
            this.Close();
        }

        private void Erase_Click(object sender, RoutedEventArgs e)
        {
            getIndex();
            // Erase still reports the chosen range, so the caller knows which slots to clear.
            this.Erase = true;
            this.DialogResult = true;
            this.Close();
        }

        private void getIndex()
        {
            this.Start = StartHour.SelectedIndex * 2 + StartMin.SelectedIndex;
            // Subtract one to turn the exclusive end boundary back into an inclusive slot number;
            // 10:00 gives slot 19.
            this.End = EndHour.SelectedIndex * 2 + EndMin.SelectedIndex - 1;
            // A reversed range is swapped: the end boundary becomes the first slot and the slot
            // before the start time the last one. An end equal to the start leaves no slot.
            if (this.End < this.Start)
            {
                int tmp = this.Start;
                this.Start = this.End + 1;
                this.End = tmp - 1;
            }
        }
    }
}
