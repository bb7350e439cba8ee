// Stand-in for the phone platform: no Xamarin.Forms platform (Android, iOS, UWP, GTK) runs on these
// machines. It sets Device.PlatformServices, creates App and does a user's part on one page; it
// renders nothing and encodes nothing, all output comes from the pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XamarinTest;

namespace XamarinHost
{
	/// <summary>
	/// XamarinHost TAB                      prints the labels of the page with that tab title
	/// XamarinHost TAB OUTPUT VALUE...      fills the page's editors in order with the values, picks
	///                                      output OUTPUT (picker index), taps Apply, then prints the
	///                                      visible label's text, or writes the visible image to
	///                                      TAB.bmp and prints its path and size
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: XamarinHost TAB [OUTPUT VALUE...]");
				return 2;
			}
			Console.Write(Run(args));
			return 0;
		}

		/// <summary>
		/// Starts App on this platform, does what the arguments ask on one tab and returns what is
		/// shown.
		/// </summary>
		public static string Run(string[] args)
		{
			Device.PlatformServices = new PlatformServices();
			DependencyService.Register<ISystemResourcesProvider, SystemResources>();
			App app = new App();
			ContentPage page = (ContentPage)((TabbedPage)app.MainPage).Children.First(p => p.Title == args[0]);
			Layout<View> layout = (Layout<View>)page.Content;
			if (args.Length == 1)
				return string.Concat(Labels(layout).Select(text => text + Environment.NewLine));

			layout.Children.OfType<Picker>().First().SelectedIndex = int.Parse(args[1]);
			List<Editor> editors = layout.Children.OfType<Editor>().ToList();
			for (int i = 2; i < args.Length && i - 2 < editors.Count; i++)
				editors[i - 2].Text = args[i];
			layout.Children.OfType<Button>().First().SendClicked();

			Image image = layout.Children.OfType<Image>().First();
			if (image.IsVisible)
			{
				string path = Path.GetFullPath(args[0] + ".bmp");
				using (Stream stream = ((StreamImageSource)image.Source).Stream(CancellationToken.None).Result)
				using (FileStream file = File.Create(path))
					stream.CopyTo(file);
				return path + ": " + new FileInfo(path).Length + " bytes" + Environment.NewLine;
			}
			return layout.Children.OfType<Label>().Last(label => label.IsVisible).Text;
		}

		/// <summary>
		/// The text of every label in the layout and the layouts within it, in order.
		/// </summary>
		static IEnumerable<string> Labels(Layout<View> layout)
		{
			foreach (View view in layout.Children)
			{
				if (view is Label label)
					yield return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(span => span.Text)) : label.Text;
				else if (view is Layout<View> inner)
					foreach (string text in Labels(inner))
						yield return text;
			}
		}
	}

	/// <summary>
	/// The platform services that the pages use: one thread, fixed named sizes, no timers and no
	/// network.
	/// </summary>
	class PlatformServices : IPlatformServices
	{
		public bool IsInvokeRequired => false;

		public string RuntimePlatform => "XamarinHost";

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => action();

		public Ticker CreateTicker() => new NoTicker();

		public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
				return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
		}

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 12;
				case NamedSize.Medium: return 16;
				case NamedSize.Large: return 20;
				default: return 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		public System.Threading.Tasks.Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("no network on this platform");

		public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no storage on this platform");

		public void OpenUriAction(Uri uri) => throw new NotSupportedException("no browser on this platform");

		public void StartTimer(TimeSpan interval, Func<bool> callback) { }

		public void QuitApplication() { }

		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
	}

	class NoTicker : Ticker
	{
		protected override void EnableTimer() { }

		protected override void DisableTimer() { }
	}

	class SystemResources : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}
}
