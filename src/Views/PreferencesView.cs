/*
 * Builds a settings page entirely in code: three white card grids for startup, security and about
 * sections are stacked inside a scroll view. The constructor keeps local references to the
 * controls that need data. These are assigned inline inside the collection initializers. Only
 * after the whole tree exists does it attach bindings and tap commands by property name. No
 * binding names a source object, so each one resolves against the BindingContext the page is
 * given. The page also reports succeeded view-model operations by showing an alert with the
 * supplied message.
 */
using MivoTro.Converters;


using MivoTro.Controls;
using MivoTro.Controls.ApolloStyle;

using MivoTro.ExtensionMethods;
using MivoTro.ViewModels;
using System;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace MivoTro.Views
{
	/// <summary>
	/// Acts as a success listener through OnViewModelOperationSucceeded below, in addition to being
	/// a page.
	/// </summary>
	public class PreferencesView : BasePage, IViewModelOperationSucceededListener
    {
        public PreferencesView()
        {
            // These locals are declared without values and filled by parenthesized assignment
            // expressions inside the grid initializers. The initializers finish before the binding
            // calls at the end of the constructor, so every reference is set by the time it is
            // used.
            SimpleChoiceBox landingPagePicker;
            CaptionText localPinText;
            Label localPinStatus;
            StackLayout localPinLayout;
            Image pdfIcon;
            StackLayout pdfPinLayout;
            Label appVersionLabel;
            Label hostVersionLabel;
            StackLayout termsOfUseLayout;
            StackLayout privacyPolicyLayout;

            // Each card uses two star columns weighted 0.1 and 0.9, so the icon column gets a
            // tenth of the width left after padding and the 15-unit column spacing. Children are
            // added with left, right, top and bottom cell indices. For example, 0, 2, 0, 1 makes
            // the title span both columns of row 0.
            var startUp = new Grid
			{
                Padding = new Thickness(15, 15, 15, 15),
                ColumnSpacing = 15,
                RowSpacing = 15,
                BackgroundColor = Color.White,
                RowDefinitions =
				{
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
				},
                ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) },

				},
				Children =
				{
					{new Label { Text="Startup",Style=Sage.TitleTextStyle }, 0, 2, 0, 1},
				    {new Image{Source=ApolloImages.IconPageSetting,WidthRequest=ApolloImageSizes.StandardIcon,HeightRequest=ApolloImageSizes.StandardIcon,Aspect=Aspect.AspectFit,VerticalOptions=LayoutOptions.Center},0,1,1,2},
                  
                    {new StackLayout{Padding=0,Spacing=0,Children={new Label {Text="Default Landing Page",Style =Sage.FloatingTextStyle,LineBreakMode=LineBreakMode.TailTruncation,VerticalTextAlignment=TextAlignment.End },
							(landingPagePicker = new SimpleChoiceBox { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, DisplayValueName = "Text", DialogTitle = "Select Landing Page", AutomationId="uxLandingPagePicker" })}},1,2,1,2}
				}
			};

            // Row 1 holds the local PIN entry and row 2 the PDF password entry. Both rows use Auto
            // height, so hiding row 2's icon and layout through the bindings below leaves that row
            // taking no height.
            var security = new Grid
			{
                Padding = new Thickness(15, 15, 15, 15),
                ColumnSpacing = 15,
                RowSpacing = 15,
                BackgroundColor = Color.White,

                RowDefinitions =
				{
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
				},
                ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) },

				},
				Children =
				{
					{new Label { Text="Security",Style=Sage.TitleTextStyle }, 0, 2, 0, 1},
				    {new Image{Source=ApolloImages.IconLock,WidthRequest=ApolloImageSizes.StandardIcon,HeightRequest=ApolloImageSizes.StandardIcon,Aspect=Aspect.AspectFit,VerticalOptions=LayoutOptions.Center},0,1,1,2},
                    {(localPinLayout = new StackLayout{Padding=0,VerticalOptions=LayoutOptions.Center,Orientation=StackOrientation.Horizontal,AutomationId="uxLocalPinStatusLayout",
                            Children={(localPinText = new CaptionText{Caption="Enable Local PIN",HorizontalOptions=LayoutOptions.StartAndExpand,AutomationId="uxLocalPinText"}),
                                (localPinStatus = new Label{Style= Sage.FloatingTextStyle,TextColor= ApolloColors.PrimaryBrightGreen,VerticalOptions=LayoutOptions.Center ,AutomationId="uxLocalPinStatus"}),
                                new Image{Source=ApolloImages.IconActionNext,WidthRequest=ApolloImageSizes.StandardIcon,HeightRequest=ApolloImageSizes.StandardIcon,Aspect=Aspect.AspectFit,VerticalOptions=LayoutOptions.Center
                                         }}}),1,2,1,2},
					{(pdfIcon = new Image{Source=ApolloImages.IconPdf,WidthRequest=ApolloImageSizes.StandardIcon,HeightRequest=ApolloImageSizes.StandardIcon,Aspect=Aspect.AspectFit,VerticalOptions=LayoutOptions.Center}),0,1,2,3},
					{(pdfPinLayout = new StackLayout{Padding=0,VerticalOptions=LayoutOptions.Center,Orientation=StackOrientation.Horizontal,AutomationId="uxPdfPinStatusLayout",
							Children={new CaptionText{Caption="Enable PDF Password",Text="Protect your PDF with password.", HorizontalOptions=LayoutOptions.StartAndExpand,AutomationId="uxPdfPinText"},
                               new Image{Source=ApolloImages.IconActionNext,WidthRequest=ApolloImageSizes.StandardIcon,HeightRequest=ApolloImageSizes.StandardIcon,Aspect=Aspect.AspectFit,VerticalOptions=LayoutOptions.Center,HorizontalOptions=LayoutOptions.End}}}),1,2,2,3}
				}
			};

            // Row 1 is a text block spanning both columns with no icon. Rows 2 and 3 each pair a
            // document icon with a tappable layout, in the same icon-plus-row pattern as the other
            // cards.
            var about = new Grid
			{
                Padding = new Thickness(15, 15, 15, 15),
                ColumnSpacing = 15,
                RowSpacing = 15,
                BackgroundColor = Color.White,

                RowDefinitions =
				{
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
				},
                ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) },

				},
				Children =
				{
					{new Label { Text="About",Style=Sage.TitleTextStyle }, 0, 2, 0, 1},
					{new StackLayout{Spacing=5,Children={
							new Label { Text="Sage Employee Self-Service" ,Style= Sage.TextStyle,VerticalTextAlignment = TextAlignment.End},
							new Label { Text="© 2016 The Sage Group plc or its licensors. All rights reserved." ,Style= Sage.FloatingTextStyle, VerticalTextAlignment = TextAlignment.End,LineBreakMode = LineBreakMode.WordWrap},
							(appVersionLabel = new Label{Style = Sage.FloatingTextStyle,VerticalTextAlignment =TextAlignment.End}),
							(hostVersionLabel = new Label{Style = Sage.FloatingTextStyle,VerticalTextAlignment =TextAlignment.End})
						}},0,2,1,2},
					{new Image{Source=ApolloImages.IconDocument,WidthRequest=ApolloImageSizes.StandardIcon,HeightRequest=ApolloImageSizes.StandardIcon,Aspect=Aspect.AspectFit,VerticalOptions=LayoutOptions.Center},0,1,2,3},
					{(termsOfUseLayout = new StackLayout{Padding=0,VerticalOptions=LayoutOptions.Center, Orientation=StackOrientation.Horizontal,AutomationId="uxTermsOfUseLayout",
							Children={new CaptionText{Caption="T&C's",Text="Read our terms and conditions.", HorizontalOptions=LayoutOptions.StartAndExpand},
                                new Image{Source=ApolloImages.IconActionNext,WidthRequest=ApolloImageSizes.StandardIcon,HeightRequest=ApolloImageSizes.StandardIcon,Aspect=Aspect.AspectFit,VerticalOptions=LayoutOptions.Center}}}),1,2,2,3},

					{new Image{Source=ApolloImages.IconDocument,WidthRequest=ApolloImageSizes.StandardIcon,HeightRequest=ApolloImageSizes.StandardIcon,Aspect=Aspect.AspectFit,VerticalOptions=LayoutOptions.Center},0,1,3,4},
					{(privacyPolicyLayout = new StackLayout{Padding=0,VerticalOptions=LayoutOptions.Center, Orientation=StackOrientation.Horizontal,AutomationId="uxPrivacyPolicyLayout",
								Children={new CaptionText{Caption="Privacy Policy",Text="Read our privacy policy.", HorizontalOptions=LayoutOptions.StartAndExpand},
                                new Image{Source=ApolloImages.IconActionNext,WidthRequest=ApolloImageSizes.StandardIcon,HeightRequest=ApolloImageSizes.StandardIcon,Aspect=Aspect.AspectFit,VerticalOptions=LayoutOptions.Center}}}),1,2,3,4}

				}
			};


            // The three cards are stacked in a fixed order with 10 units between them. The scroll
            // view keeps the page usable when the cards are taller than the screen.
            var settingView = new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand,
			  Content= new StackLayout
				{
					Children = {
						startUp,security,about
					},
					Padding =new Thickness (5,5,5,5),
					Spacing=10
				}
			};
			Content = settingView;

            // The converter turns the boolean into display text. True shows "On" and false shows
            // "Off" next to the local PIN caption.
            localPinStatus.SetBinding(Label.TextProperty, "IsLocalPinEnable", converter: new BooleanToObjectConverter<string> { TrueObject = "On", FalseObject = "Off" });
            // The caption's secondary text comes from the view model rather than being fixed,
            // unlike the other caption rows.
            localPinText.SetBinding(CaptionText.TextProperty, "LocalPinDescription");
            // The whole horizontal row, including its status label and arrow icon, is handed to
            // BouncyTapped with the command's property name, so the row is the tap target rather
            // than a single child.
            localPinLayout.BouncyTapped("LocalPinCommand");
            // The icon and the row below are bound to the same flag, so the icon and the PDF row
            // appear and disappear together instead of leaving an orphaned icon.
            pdfIcon.SetBinding(VisualElement.IsVisibleProperty, "IsPdfPasswordEnable");
            pdfPinLayout.SetBinding(VisualElement.IsVisibleProperty, "IsPdfPasswordEnable");
            pdfPinLayout.BouncyTapped("PdfPinCommand");
            // The picker shows each option's Text property, as set by DisplayValueName in its
            // initializer. The list comes from LandingPageOptions, and the chosen entry is bound
            // separately through SelectedLandingPage.
            landingPagePicker.SetBinding(SimpleChoiceBox.OptionSourceProperty, "LandingPageOptions");
            landingPagePicker.SetBinding(SimpleChoiceBox.SelectedOptionProperty, "SelectedLandingPage");
            // The two about-card rows only open commands and carry no bound text.
            privacyPolicyLayout.BouncyTapped("ViewPrivacyPolicyCommand");
            termsOfUseLayout.BouncyTapped("ViewTermsOfUseCommand");
            // The format wraps the bound value, so an AppVersion of 2.1 displays as "App Version :
            // 2.1".
            appVersionLabel.SetBinding(Label.TextProperty, "AppVersion", stringFormat: "App Version : {0}");
            hostVersionLabel.SetBinding(Label.TextProperty, "HostVersion", stringFormat: "Host Version : {0}");
            // HostVersion drives both the text and the visibility of this label. Visibility goes
            // through StringNullOrEmptyConverter, so whether the label shows depends on whether
            // HostVersion is null or empty.
            hostVersionLabel.SetBinding(VisualElement.IsVisibleProperty, "HostVersion", converter: new StringNullOrEmptyConverter(true));
        }

		
		/// <summary>
		/// Only operationMessage is used. operationName and operationArguments are ignored, so
		/// every succeeded operation produces the same "Success" alert with a single OK button, and
		/// the task completes when the user dismisses it.
		/// </summary>
		public async Task OnViewModelOperationSucceeded(string operationName, string operationMessage, params object[] operationArguments)
		{
			await DisplayAlert("Success", operationMessage, "OK");
		}
    }

}
