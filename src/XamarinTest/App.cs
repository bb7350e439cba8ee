using Xamarin.Forms;

namespace XamarinTest
{
	/// <summary>
	/// The application that each platform loads: its main page holds the three pages as tabs.
	/// </summary>
	public class App : Application
	{
		public App()
		{
			MainPage = new TabbedPage {
				Children = {
					new DotCodeLayout { Title = "DotCode" },
					new MaxiCodePage { Title = "MaxiCode" },
					new FontPageXaml { Title = "Fonts" }
				}
			};
		}
	}
}
