/*
 * Modal picker that hands a numeric code back through SelectedCode; preset buttons use their own
 * content as the code, the custom button parses the text box, and assigning DialogResult closes
 * the window.
 */
using System.Windows;
using System.Windows.Controls;
using WindowsApp.Localization;

namespace dalnoRio.Dialogs
{
	/// <summary>Interaction logic for SetCode.xaml</summary>
	public partial class SetCode : Window
	{
		public int SelectedCode = -1;

		public SetCode()
		{
			InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if (e.Source == custom)
			{
				int code;
				if (int.TryParse(Code.Text, out code))
				{
					// 240–247, 249 and 254 are refused; typing 245 shows the warning and leaves
					// the dialog open.
					if (code == 254 || code >= 240 && code <= 247 || code == 249) { MessageBox.Show(Strings.SET_CODE_NOT_ALLOWED_TEXT, Strings.SET_CODE_NOT_ALLOWED_SUBJECT, MessageBoxButton.OK, MessageBoxImage.Warning); return; }

					SelectedCode = code;
					DialogResult = true;
				}
			}
			else
			{
				int code;
				if (int.TryParse((e.Source as Button).Content.ToString(), out code))
				{
					SelectedCode = code;
					DialogResult = true;
				}
			}
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
