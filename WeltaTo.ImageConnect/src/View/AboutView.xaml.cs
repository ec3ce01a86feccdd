/*
 * Code-behind for the About window; its button handler closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace WeltaTo.ImageConnect.View
{
	/// <summary>
	/// Interaction logic for AboutView.xaml
	/// </summary>
	public partial class AboutView : Window
	{
		public AboutView()
		{
			InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
