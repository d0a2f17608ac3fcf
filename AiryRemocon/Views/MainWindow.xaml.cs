/*
 * Main window that makes a new HouseView its DataContext and, when Controller reports Initted,
 * queues a search followed by building one Devinfo per device, each holding one SysInfo per
 * system. Otherwise it shows a no-network message. Closing the window calls Term on the HouseView.
 */
using AiryRemocon.Models;
using AiryRemocon.ViewModels;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AiryRemocon.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        private HouseView HouseView { get; set; }

        public MainWindow()
        {
            this.InitializeComponent();
            HouseView = new HouseView(this);
            this.DataContext = HouseView;
            if (Controller.Initted)
            {
                // BeginInvoke queues this on the dispatcher, so it runs after the constructor has
                // called Show rather than blocking construction.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    HouseView.Search();
                    // Loop counts come from the House model while DataContexts come from DevView
                    // and SysView, so those arrays must be at least DevNum and SysNum long.
                    for (int count = 0; count < HouseView.House.DevNum; count++)
                    {
                        Devinfo info = new Devinfo();
                        info.DataContext = HouseView.DevView[count];
                        panel.Children.Add(info);
                        for(int sys = 0; sys < HouseView.House.Dev[count].SysNum; sys++)
                        {
                            SysInfo infoSys = new SysInfo();
                            infoSys.DataContext = HouseView.DevView[count].SysView[sys];
                            info.panel.Children.Add(infoSys);
                        }
                    }
                }));
            }
            else
            {
                MessageBox.Show("有効なネットワークが存在しません");
            }
            this.Show();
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

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closed runs only after construction, so HouseView is set here.
            HouseView.Term();
        }
    }
}
