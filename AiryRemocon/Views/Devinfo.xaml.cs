/*
 * User control for one device; MainWindow sets its DataContext and fills its panel with one
 * SysInfo per system.
 */
using AiryRemocon.Models;
using AiryRemocon.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace AiryRemocon.Views
{
    /// <summary>
    /// Devinfo.xaml の相互作用ロジック
    /// </summary>
    public partial class Devinfo : UserControl
    {
        public Devinfo()
        {
            InitializeComponent();
        }
    }
}
