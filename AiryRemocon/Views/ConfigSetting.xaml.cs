/*
 * Settings dialog that adds one NameSetting row per device view of the given HouseView, or none if
 * DevView is null, binding each row to that device's ConfName and showing or hiding its LabelD and
 * TextD by EVisivility. OK closes with DialogResult true, Cancel closes leaving it unset, and a
 * third double-click opens DebugInfo.
 */
using AiryRemocon.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AiryRemocon.Views
{
    /// <summary>
    /// ConfigSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class ConfigSetting : Window
    {
        private int debugCount;
        public ConfigSetting(HouseView house)
        {
            InitializeComponent();
            if(house.DevView!=null)
            for (int count = 0; count < house.DevView.Length; count++)
            {
                NameSetting name = new NameSetting();
                name.DataContext = house.DevView[count].ConfName;
                name.LabelD.Visibility = house.DevView[count].EVisivility;
                name.TextD.Visibility = house.DevView[count].EVisivility;
                panel.Children.Add(name);
            }
        }
        private void CANCEL_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Debug_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The count is incremented before the test, so the third double-click opens the
            // dialog, which shares this window's DataContext, and resets the count to zero.
            if (3 <= (++debugCount))
            {
                debugCount = 0;
                DebugInfo info = new DebugInfo();
                info.DataContext = this.DataContext;
                info.ShowDialog();
            }
        }
    }
}
