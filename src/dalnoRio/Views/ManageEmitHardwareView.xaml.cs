/*
 * Lists every attached timing device as one EmitDeviceDisplay row and shows the driver and
 * detection status. The constructor shows the driver warning if needed, sets the detection label
 * and builds the rows. It then subscribes to the service's detecting and device-list events and
 * fills the port list from the system's serial port names.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using dalnoRio.Hardware.Win;
using dalnoRio.Controls;
using System.Linq;
using System.IO.Ports;
using dalnoRio.Common;

namespace dalnoRio.Views
{
	public partial class ManageEmitHardwareView : UserControl
	{		
		public ManageEmitHardwareView()
		{
			this.InitializeComponent();

			if (!EmitDriverTester.IsEmitDriverInstalled())
			{
				this.Dispatcher.Invoke(new Action(() => {
					MissingDriver.Visibility = Visibility.Visible;
				}));
			}

			// Called once by hand with a null sender, so the label matches the current state
			// before any change event arrives.
			EmitHardwareService_IsDetectingChanged(null, new EventArgs());
			EmitHardwareService.IsDetectingChanged += EmitHardwareService_IsDetectingChanged;

			updateHardware();			
			EmitHardwareService.DetectedDevicesChanged += EmitHardwareService_DetectedDevicesChanged; 

			//detect com ports                      
			AvailableComPorts.ItemsSource = SerialPort.GetPortNames().Select(x => new ComboBoxItem() { Content = x }).ToArray();
		}

		private void EmitHardwareService_IsDetectingChanged(object sender, EventArgs e)
		{
			this.Dispatcher.Invoke(new Action(() => {					
				Detection.Visibility = EmitHardwareService.IsDetecting ? Visibility.Visible : Visibility.Collapsed;
			}));
		}

		void EmitHardwareService_DetectedDevicesChanged()
		{
			updateHardware();
		}


		void updateHardware()
		{
			// Every change rebuilds the whole list from scratch, creating a new display control
			// for each device. Invoke lets the events be raised from any thread.
			this.Dispatcher.Invoke(new Action(() => {				
				grid.Children.Clear();
				foreach (var device in EmitHardwareService.AttachedEmitDevices)
				{	
					grid.Children.Add(new EmitDeviceDisplay(device));
				}               
			}));			
		}
	}
}
