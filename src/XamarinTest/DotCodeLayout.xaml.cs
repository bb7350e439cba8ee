/*
 * Builds a page that turns typed text into a DotCode barcode, shown either as text in a barcode
 * font or as a BMP image. The constructor stacks an editor for the data, an editor for the ratio,
 * a picker of output modes, a label, a hidden image and an Apply button. Pressing Apply runs
 * apply, which reads the picker position and both editors, calls the encoder and shows either the
 * label or the image while hiding the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MidaDex.NetStandard.DotCode.FontEncoder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XamarinTest {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public class DotCodeLayout : ContentPage {

		private DotCode Code;

		private Label barcode;
		private Editor editor;
		private Label ratio;
		private Editor ratioEditor;
		private Image image;
		/// <summary>
		/// Maps picker captions to mode numbers, but apply reads picker.SelectedIndex and not these
		/// values, so the order in which the keys enter the picker decides the mode passed on.
		/// </summary>
		private Dictionary<string, int> outputMode;
		private Picker picker;

		public DotCodeLayout () {

			Code = new DotCode ();

			barcode = new Label ();
			editor = new Editor ();
			ratio = new Label ();
			ratioEditor = new Editor ();
			image = new Image ();
			outputMode = new Dictionary<string, int>() {
				{ "MidaDex2D font (Circle)", 0 },
				{ "MidaDex2D font (Squared)", 1 },
				{ "Courier New (Circle)", 2 },
				{ "Courier New (Squared)", 3 },
				{ "Courier New (Dot and circle)", 4 },
				{ "BMP Image ", 5 }
			};
			picker = new Picker { Title = "Output mode", VerticalOptions = LayoutOptions.StartAndExpand };

			var c = new StackLayout {
				Padding = new Thickness (5, 5)
			};

			Content = c;

			editor.Text = "~1234";
			c.Children.Add (editor);


			ratio.Text = "Ratio";
			c.Children.Add (ratio);


			ratioEditor.Text = "21";
			c.Children.Add (ratioEditor);


			foreach (var key in outputMode.Keys) {
				picker.Items.Add (key);
			}

			// Selecting the first entry makes the page start in the MidaDex2D circle mode.
			picker.SelectedIndex = 0;
			c.Children.Add (picker);

			// Each platform finds a bundled font differently: iOS by family name, Android by
			// file#family, and other platforms by an Assets path.
			barcode.FontFamily = Device.RuntimePlatform == Device.iOS ? "MidaDex2D" : 
				( Device.RuntimePlatform == Device.Android ? "MidaDex2D.ttf#MidaDex2D" :
					"Assets/MidaDex2D.ttf#MidaDex2D");
			barcode.TextColor = Color.Black;
			barcode.VerticalOptions = LayoutOptions.Center;
			barcode.HorizontalOptions = LayoutOptions.Center;
			barcode.FontSize = Device.RuntimePlatform == Device.iOS ? 18 : ( Device.RuntimePlatform == Device.Android ? Device.GetNamedSize (NamedSize.Medium, barcode) : Device.GetNamedSize (NamedSize.Large, barcode) );
			c.Children.Add (barcode);

			image.BackgroundColor = Color.White;
			image.VerticalOptions = LayoutOptions.Center;
			image.HorizontalOptions = LayoutOptions.Center;
			// The image stays hidden until a BMP output is chosen in apply.
			image.IsVisible = false;
			c.Children.Add (image);

			var button = new Button {
				Text = "Apply",
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Center,
			};

			button.Clicked += apply;

			c.Children.Add (button);
		}

		void apply(object sender, EventArgs e) {
			// Indices 0 and 1 are the MidaDex2D font modes, and the index itself is passed on as
			// the encoder's mode argument.
			if (picker.SelectedIndex >= 0 && picker.SelectedIndex <= 1) {

				barcode.IsVisible = true;
				image.IsVisible = false;
				barcode.FontFamily = Device.RuntimePlatform == Device.iOS ? "MidaDex2D" :
						(Device.RuntimePlatform == Device.Android ? "MidaDex2D.ttf#MidaDex2D" :
						"Assets/MidaDex2D.ttf#MidaDex2D");
				barcode.FontSize = Device.RuntimePlatform == Device.iOS ? 18 : (Device.RuntimePlatform == Device.Android ? Device.GetNamedSize (NamedSize.Default, barcode) : Device.GetNamedSize (NamedSize.Medium, barcode));
				// A ratio that does not parse is passed as 0, which the encoder replaces by its
				// default 21.
				barcode.Text = Code.EncodeDotCode (editor.Text, picker.SelectedIndex, true, EncodingModes.Auto, (Int32.TryParse (ratioEditor.Text, out int ratioValue) ? ratioValue : 0), 0, 0, "", 0, 1);					

			} else if (picker.SelectedIndex >= 2 && picker.SelectedIndex <= 4) {

				barcode.IsVisible = true;
				image.IsVisible = false;
				barcode.FontFamily = Device.RuntimePlatform == Device.iOS ? "Courier New" : 
					(Device.RuntimePlatform == Device.Android ? "Courier.ttf#Courier New" : 
					"Assets/Courier.ttf#Courier New");
				// The Courier modes use a fixed size of 10 on every platform.
				barcode.FontSize = 10;
				barcode.Text = Code.EncodeDotCode (editor.Text, picker.SelectedIndex, true, EncodingModes.Auto, (Int32.TryParse (ratioEditor.Text, out int ratioValue) ? ratioValue : 0), 0, 0, "", 0, 1);
			} else {

				// Reached for index 5 and also for -1, when no picker entry is selected.
				image.IsVisible = true;
				barcode.IsVisible = false;
				// The encoder's byte output is wrapped in a stream inside the factory, so encoding
				// happens when the image source opens the stream and reads the editors at that
				// time.
				image.Source = ImageSource.FromStream (() => {
					return new MemoryStream (Code.EncodeDotCode (editor.Text, true, EncodingModes.Auto, (Int32.TryParse (ratioEditor.Text, out int ratioValue) ? ratioValue : 0), 0, 0, 0, 1, 3));
				});

			} 
		}

	}

}
