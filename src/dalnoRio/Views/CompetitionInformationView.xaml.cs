/*
 * Code-behind for the event details form, doing nothing but loading its XAML.
 */
using System.Windows.Controls;

namespace dalnoRio.Views
{
	public partial class CompetitionInformationView : UserControl
	{
		public CompetitionInformationView()
		{
			InitializeComponent();
		}
	}
}
