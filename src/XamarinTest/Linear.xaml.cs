/*
 * Code-behind for a Xamarin.Forms page whose layout is declared in XAML.
 */
using Xamarin.Forms;

namespace XamarinTest
{
	public partial class FontPageXaml : ContentPage
	{
		public FontPageXaml()
		{
			// Loads the XAML-defined controls; they are unavailable before this call.
			InitializeComponent();
		}
	}
}
