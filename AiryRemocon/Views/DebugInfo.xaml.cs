/*
 * Window that only loads its XAML; its content comes from the DataContext set by the window that
 * opens it.
 */
using AiryRemocon.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace AiryRemocon.Views
{
    /// <summary>
    /// DebugInfo.xaml の相互作用ロジック
    /// </summary>
    public partial class DebugInfo : Window
    {
        public DebugInfo()
        {
            InitializeComponent();
        }
    }
}
