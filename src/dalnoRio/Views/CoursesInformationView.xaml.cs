/*
 * Code-behind for the course list view; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace dalnoRio.Views
{
	/// <summary>Interaction logic for CoursesInformationView.xaml</summary>
	public partial class CoursesInformationView : UserControl
	{
		public CoursesInformationView()
		{
			InitializeComponent();
		}
	}
}
