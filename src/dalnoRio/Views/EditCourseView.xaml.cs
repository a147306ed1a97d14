/*
 * Code-behind for the course editor; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace dalnoRio.Views
{
	/// <summary>Interaction logic for EditCourseView.xaml</summary>
	public partial class EditCourseView : UserControl
	{
		public EditCourseView()
		{
			InitializeComponent();
		}
	}
}
