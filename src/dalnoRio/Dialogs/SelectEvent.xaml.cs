/*
 * Modal list of events that hands the chosen one back through SelectedEvent; OK with an event
 * chosen closes the window with a true DialogResult, Cancel with a false one.
 */
using System.Collections.Generic;
using System.Windows;
using dalnoRio.Model;

namespace dalnoRio.Dialogs
{
	/// <summary>Interaction logic for SelectEvent.xaml</summary>
	public partial class SelectEvent : Window
	{
		public Event SelectedEvent = null;

		public SelectEvent(IEnumerable<Event> events)
		{
			InitializeComponent();
			Events.ItemsSource = events;
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			SelectedEvent = Events.SelectedItem as Event;
			if (SelectedEvent != null)
			{
				DialogResult = true;
			}
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
