/*
 * Device settings dialog where OK closes with DialogResult true, while the help and manual
 * handlers open web pages through the shell.
 */
using AiryRemocon.ViewModels;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace AiryRemocon.Views
{
    /// <summary>
    /// DevSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class DevSetting : Window
    {
        public DevSetting()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the shell open the URL with its associated handler instead of
            // trying to run it as a program; any launch failure, such as no browser, is swallowed
            // so the dialog keeps working.
            try
            {
                Process.Start(new ProcessStartInfo("https://www.vendor.example/") { UseShellExecute = true });
            }
            catch (Exception noBrowser)
            {
            }
        }
        private void Manual_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://www.vendor.example/pub/homerc/support.html") { UseShellExecute = true });
            }
            catch (Exception noBrowser)
            {
            }
        }
    }
}
