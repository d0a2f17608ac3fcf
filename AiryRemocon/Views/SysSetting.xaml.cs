/*
 * System settings dialog whose only logic is OK, which sets DialogResult true so ShowDialog
 * reports acceptance, then closes.
 */
using AiryRemocon.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace AiryRemocon.Views
{
    /// <summary>
    /// SysSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class SysSetting : Window
    {
        public SysSetting()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
