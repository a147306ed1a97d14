/*
 * Code-behind for the main window; the constructor just loads the XAML.
 */
using System.Windows;

namespace dalnoRio.Views
{
	/// <summary>Interaction logic for MainWindowView.xaml</summary>
	public partial class MainWindowView : Window
	{
		public MainWindowView()
		{
			InitializeComponent();
		}
	}
}
