/*
 * The WPF application; its resources hold the bootstrapper, which starts everything else.
 */
using System.Windows;

namespace dalnoRio
{
	public partial class App : Application
	{
	}
}
