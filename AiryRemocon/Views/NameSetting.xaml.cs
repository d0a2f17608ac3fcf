/*
 * User control for one name-entry row; ConfigSetting sets its DataContext and the visibility of
 * LabelD and TextD.
 */
using System.Windows;
using System.Windows.Controls;

namespace AiryRemocon.Views
{
    /// <summary>
    /// NameSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class NameSetting : UserControl
    {
        public NameSetting()
        {
            InitializeComponent();
        }
    }
}
