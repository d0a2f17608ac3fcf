/*
 * Shows one system; on each Temp_Updated binding event it swaps the thermometer images by
 * temperature band and sizes the scale image to the clamped temperature.
 */
using AiryRemocon.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace AiryRemocon.Views
{
    /// <summary>
    /// SysInfo.xaml の相互作用ロジック
    /// </summary>
    public partial class SysInfo : UserControl
    {
        private const int SCALE_H = 30;
        private const int SCALE_M = 19;
        private const int HEIGHT_MAX = 65;
        private const int TEMP_MAX = 45;
        private const int TEMP_MIN = 5;

        public SysInfo()
        {
            InitializeComponent();
        }

        private void Temp_Updated(object sender, DataTransferEventArgs e)
        {
            var value = ((DevsysView)DataContext).Sys.GetTemp;
            string color;
            // 30 or above picks the "r" images, 19 or below "b", anything in between "g".
            if (SCALE_H <= value)
                color = "r";
            else if (value <= SCALE_M)
                color = "b";
            else
                color = "g";
            var uri = "pack://application:,,,/Resources/temp_" + color + ".png";
            var scaleUri = "pack://application:,,,/Resources/temp_" + color + "_scale.png";
            TempBase.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(uri));
            TempScale.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(scaleUri));
            if (value < TEMP_MIN) value = TEMP_MIN;
            if (TEMP_MAX < value) value = TEMP_MAX;
            // Temperature is clamped to 5..45 and mapped linearly onto 0..65 pixels; e.g. 25 gives
            // 20*65/40, about 32.
            var len = (value - TEMP_MIN) * HEIGHT_MAX / (TEMP_MAX - TEMP_MIN);
            TempScale.Height = len;
            var margin = TempScale.Margin;
            // The top margin grows as the bar shrinks, so its bottom edge stays 65 from the top.
            margin.Top = HEIGHT_MAX - len;
            TempScale.Margin = margin;
        }
    }
}
