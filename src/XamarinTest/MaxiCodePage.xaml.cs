/*
 * Builds a MaxiCode demo page entirely in code: an editor for the input text, a picker for the
 * output mode, a font-rendered label, a hidden image and an Apply button. Pressing Apply encodes
 * the editor's current text with the shared MaxiCode instance and shows the result in the label or
 * the image, hiding the other. The picker's selected index alone picks the branch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MidaDex.NetStandard.MaxiCode.FontEncoder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XamarinTest
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class MaxiCodePage : ContentPage
	{
        private MaxiCode mx;
        private Label mxcode;
        private Editor editor;
        private Image image;
        /// <summary>
        /// Only the keys are used, as picker items; the int values are never read, since apply
        /// compares the picker's SelectedIndex instead.
        /// </summary>
        private Dictionary<string, int> outputMode;
        private Picker picker;

        public MaxiCodePage()
        {
            mx = new MaxiCode();
            mxcode = new Label();
            editor = new Editor();
            image = new Image();
            outputMode = new Dictionary<string, int>() { { "MidaDex Maxicode Font", 0 }, { "BMP Image ", 1 } };
            picker = new Picker { Title = "Output mode", VerticalOptions = LayoutOptions.CenterAndExpand };

            StackLayout stacklayout = new StackLayout { Padding = new Thickness(5, 5) };
            Content = stacklayout;

            editor.Text = "MidaDex .Net Standard 2";
            stacklayout.Children.Add(editor);
            foreach (string k in outputMode.Keys)
            {
                picker.Items.Add(k);
            }
            // Starting at index 0 makes Apply produce the font output until the user picks another
            // item.
            picker.SelectedIndex = 0;
            stacklayout.Children.Add(picker);
            // iOS takes the font's family name, Android an asset file name plus "#family", and
            // other platforms a path under Assets plus "#family".
            mxcode.FontFamily = Device.RuntimePlatform == Device.iOS ? "MidaDex Maxicode" :
                    Device.RuntimePlatform == Device.Android ? "MidaDexMaxicode.ttf#MidaDex Maxicode" : "Assets/MidaDexMaxicode.ttf#MidaDex Maxicode";
            mxcode.TextColor = Color.Black;
            mxcode.VerticalOptions = LayoutOptions.Center;
            mxcode.HorizontalOptions = LayoutOptions.Center;
            mxcode.FontSize = Device.RuntimePlatform == Device.iOS ? 18 : Device.RuntimePlatform == Device.Android ? Device.GetNamedSize(NamedSize.Medium, mxcode) : Device.GetNamedSize(NamedSize.Large, mxcode);

            stacklayout.Children.Add(mxcode);

            image.BackgroundColor = Color.White;
            image.VerticalOptions = LayoutOptions.Center;
            image.HorizontalOptions = LayoutOptions.Center;
            // Stays hidden until Apply runs in image mode, so the page first shows only the label.
            image.IsVisible = false;
            stacklayout.Children.Add(image);

            Button btn = new Button { Text = "Apply", VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Center };
            btn.Clicked += apply;
            stacklayout.Children.Add(btn);
        }

        private void apply(object sender, EventArgs e)
        {
            if (picker.SelectedIndex == 0)
            {
                mxcode.IsVisible = true;
                image.IsVisible = false;
                // Font family and size are set again on every Apply, and the Android and default
                // sizes here differ from the constructor's, so the label can resize after the
                // first press.
                mxcode.FontFamily = Device.RuntimePlatform == Device.iOS ? "MidaDex Maxicode" :
                      Device.RuntimePlatform == Device.Android ? "MidaDexMaxicode.ttf#MidaDex Maxicode" : "Assets/MidaDexMaxicode.ttf#MidaDex Maxicode";
                mxcode.FontSize = Device.RuntimePlatform == Device.iOS ? 18 : Device.RuntimePlatform == Device.Android ? Device.GetNamedSize(NamedSize.Default, mxcode) : Device.GetNamedSize(NamedSize.Medium, mxcode);

                mxcode.Text = mx.EncodeMaxiCode(editor.Text, true, EncodingModes.Mode2, null);
            }
            else
            {
                image.IsVisible = true;
                mxcode.IsVisible = false;
                // FromStream takes a factory, so encoding runs whenever the image asks for its
                // stream, each time on a new MemoryStream over freshly encoded bytes.
                image.Source = ImageSource.FromStream(() => { return new MemoryStream(mx.EncodeMaxiCode(editor.Text, true, EncodingModes.Mode2, OutputMode.Image, 16)); });
            }
        }
    }

}
