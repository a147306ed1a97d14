/*
 * Shows one timing device as a row of labels and buttons and keeps that row current. The
 * constructor asks the hardware service for the latest firmware known for the device's serial
 * number and colours the firmware label when the answer arrives. It then fills the row once and
 * starts a timer that refreshes it every 500 ms. Each refresh runs updateInfo on the UI thread:
 * port, name, firmware and image are rebuilt only when the name text changes, while time, drift,
 * battery and charging state are recomputed every time. The buttons pass sync, set-code and
 * clear-backup requests straight to the wrapped device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using dalnoRio.Common;
using dalnoRio.Dialogs;

namespace dalnoRio.Controls
{
public partial class EmitDeviceDisplay : UserControl {
    EmitDevice       m_device;
    System.Threading.Timer m_timer;
    /// <summary>
    /// Holds the firmware version returned by the service callback and stays null until that
    /// callback runs.
    /// </summary>
    string m_lastFirmwareForDevice = null;
    public EmitDeviceDisplay(EmitDevice device)
    {
            this.InitializeComponent();
            m_device = device;

            // The colour change goes through Dispatcher.Invoke, so it works whichever thread the
            // service calls back on. The label turns green-yellow when the device reports the same
            // firmware as the latest known version, and red otherwise.
            Hardware.Win.EmitHardwareService.LastFirmwareVersionForDevice(device.SerialNumber,
                (firmware) => {
                    m_lastFirmwareForDevice = firmware;
                    this.Dispatcher.Invoke(new Action(() => {
                        Firmware.Background = m_lastFirmwareForDevice == m_device.Firmware ?
                                                            Brushes.GreenYellow : Brushes.Red;
                    }));
                }
            );

            updateInfo();
            // A due time of 0 fires the first tick at once on a thread-pool thread, then every 500
            // ms after that. This timer is what keeps the row live after construction.
            m_timer = new System.Threading.Timer(updateTimer, null, 0, 500);
        }
        
        private void updateTimer(object state)
        {
            // Any exception from the marshalled update is discarded, so a failed tick leaves the
            // row as it was and the next tick tries again.
            try
            {
                this.Dispatcher.Invoke(new Action(() => { updateInfo(); }));
            } catch {
            }
        }
       
        private void updateInfo() 
        {            
            string nameText = m_device.HardwareType + "-" + m_device.SerialNumber + " (" + m_device.Code + ")";
            MessageNo.Content = m_device.MessageNo;
            // Port, firmware and image are set only inside this block. It runs when the name text
            // differs, as on the first call or after the device code changes, or when a device
            // of a known type still has no image.
            if ((string)Name.Content != nameText || (Image.Source == null && m_device.HardwareType != EmitDeviceType.UNKNOWN))
            {
                ComPort.Content = m_device.SerialPort.PortName;
                Name.Content = m_device.HardwareType + "-" + m_device.SerialNumber + " (" + m_device.Code + ")";                    
                Firmware.Content = m_device.Firmware;
                switch(m_device.HardwareType)
                {
                    case EmitDeviceType.ECB:
                        Image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/images/ecb.png", UriKind.Absolute));
                        Image.Visibility = Visibility.Visible;
                        break;
                    case EmitDeviceType.ECU:
                        Image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/images/ecu.png", UriKind.Absolute));
                        Image.Visibility = Visibility.Visible;
                        break;
                    case EmitDeviceType.eLink:
                        Image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/images/elink.png", UriKind.Absolute));
                        Image.Visibility = Visibility.Visible;
                        break;                        
                    case EmitDeviceType.eScan:
                        Image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/images/escan.png", UriKind.Absolute));
                        Image.Visibility = Visibility.Visible;
                        break;                        
                    case EmitDeviceType.ESD:
                        Image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/images/esd.png", UriKind.Absolute));
                        Image.Visibility = Visibility.Visible;
                        break;
                    case EmitDeviceType.ETS:
                        Image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/images/ets.png", UriKind.Absolute));
                        Image.Visibility = Visibility.Visible;
                        break;
                    case EmitDeviceType.UNKNOWN:
                        Image.Visibility = Visibility.Collapsed;
                        break;
                }
            }

            // A difference of more than a second either way counts. System 12:00:02.5 against
            // device 12:00:01 gives 1.5 s and is flagged, and so is a device clock 1.5 s ahead.
            bool isUnsynchronized = (Math.Abs((SystemTime.CurrentTime - m_device.CurrentDeviceTime).TotalSeconds) > 1.0);

            Time.Content = m_device.CurrentDeviceTime.ToString("HH:mm:ss") + (isUnsynchronized ? " (!)" : "") +
                            " [" + m_device.TimeDiff.ToDiffTimeString() + "]";
            Time.FontSize = isUnsynchronized ? 16 : 12;
            Time.FontWeight = isUnsynchronized ? FontWeights.ExtraBold : FontWeights.Normal;
            Time.Foreground = isUnsynchronized ? Brushes.Red : Brushes.Black;
            BatteryBorder.Visibility = m_device.HaveUnitHelthData ? Visibility.Visible : Visibility.Collapsed;

            SetCodeButton.Visibility = m_device.CanSetCode ? Visibility.Visible : Visibility.Collapsed;
            ShowStartlistButton.Visibility = m_device.HardwareType == EmitDeviceType.ESD ? Visibility.Visible : Visibility.Collapsed;
            // Rewrites the label and colour only when the percentage text changes. The bands work
            // out as: 25 is red, 30 and 50 are yellow, 70 and 85 are green-yellow, and 90 or above
            // is green.
            if ((string)BatteryLevel.Content != m_device.BatteryPercent+"%")
            {
                BatteryLevel.Content = m_device.BatteryPercent + "%";
                if (m_device.BatteryPercent < 30) BatteryBorder.Background = Brushes.Red;
                else if (m_device.BatteryPercent < 70) BatteryBorder.Background = Brushes.Yellow;
                else if (m_device.BatteryPercent < 90) BatteryBorder.Background = Brushes.GreenYellow;
                else BatteryBorder.Background = Brushes.Green;
            }

            if (m_device.IsCharging) Charging.Visibility = Visibility.Visible;
            else Charging.Visibility = Visibility.Collapsed;
        }

        public void syncTime(object sender, RoutedEventArgs e)
        {
            // This placeholder lasts only until the next timer tick, at most 500 ms later, when
            // updateInfo overwrites it.
            Time.Content = "Syncronizing!";
            m_device.SetTime();           
        }

        /// <summary>
        /// Both More and Less use this handler. The expanded panel's current visibility decides
        /// which way it toggles, and exactly one of the two buttons stays visible.
        /// </summary>
        private void ToggleMoreActions(object sender, RoutedEventArgs e)
        {
            if (MoreActionsExpanded.Visibility == Visibility.Visible)
            {
                MoreActionsExpanded.Visibility = Visibility.Collapsed;
                MoreActions.Visibility = Visibility.Visible;
                LessActions.Visibility = Visibility.Collapsed;                
            } else {
                MoreActionsExpanded.Visibility = Visibility.Visible;
                MoreActions.Visibility = Visibility.Collapsed;
                LessActions.Visibility = Visibility.Visible;
            }
        }

        private void ClearBackup(object sender, RoutedEventArgs e)
        {
            m_device.ClearBackup();
        }

        private void ShowStartlist(object sender, RoutedEventArgs e)
        {
            List<string[]> list = m_device.GetStartlist();
            MessageBox.Show(string.Join(Environment.NewLine, list.Select(x => string.Join(" ", x))));
        }

        private void SetCodeButton_Click(object sender, RoutedEventArgs e)
        {
            SetCode dlg = new SetCode();
            var res = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true sends the chosen code.
            // Cancelling or closing the dialog changes nothing.
            if (res.HasValue && res.Value)
            {
                m_device.SetCode(dlg.SelectedCode);
            }       
        }
    }
}
