/*
 * Builds a Xamarin.Forms page that shows the details of a cancelled leave request and lets an
 * approver add a comment and approve or reject it. Labels, the comment editor and both buttons are
 * tied by name to properties such as EmployeeDescription, InboxComments and ApproveCommand, so
 * they resolve against whatever binding context the page is given. Through its listener interface,
 * the page shows an alert when a view-model operation reports success.
 */
using Xamarin.Forms;
using System;
using MivoTro.Models;
using MivoTro.ViewModels;
using System.Threading.Tasks;
using MivoTro.Controls.ApolloStyle;
using MivoTro.Controls;

using Autofac;
using MivoTro.ExtensionMethods;
using static MivoTro.Sage;

namespace MivoTro.Views
{
	public class InboxCancelledLeaveDetailsView : BasePage, IViewModelOperationSucceededListener
	{
		/// <summary>
		/// The whole visual tree is built here. The info image and comment editor are held in
		/// locals because code after the tree is built still refers to them.
		/// </summary>
		public InboxCancelledLeaveDetailsView()
		{	
			// This image is placed in the title row of the details card and later gets its tap
			// handling.
			var infoImage = new Image
			{
				Source = ApolloImages.IconInfo,
				HeightRequest = ApolloImageSizes.SmallButtonIcon,
				WidthRequest = 40,
				Aspect = Aspect.AspectFit,
			};

			// The editor is kept as a variable so the iOS-only background colour can be set after
			// layout construction.
			var commentEditor = new Editor 
			{ 
				HeightRequest = 60,
				TextColor = ApolloColors.PrimaryBrightGreen,
				FontSize = ApolloFontSizes.Normal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			// Wrapping the stack in a scroll view lets the details, editor and buttons stay
			// reachable when they are taller than the screen.
			var scrollView = new ScrollView ();

			var scrollViewContent = new StackLayout  
			{
				Padding = new Thickness(5,5,5,5), 
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 10,
				Children = {
					new StackLayout
					{ 
						// The header row holds the employee icon beside a column of name, leave
						// type and date range.
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						Padding = 10,
						Spacing = 20,
						Children = {
							new Image
							{ 
								HeightRequest = 50, 
								WidthRequest = 50, 
								Aspect = Aspect.AspectFit, 
								Source = ApolloImages.IconEmployees,
								VerticalOptions = LayoutOptions.Center, 
							}, 
							new StackLayout 
							{							
								Children = {						
									new Label 
									{ 
										Style = ControlLargeLabelStyle, 
										FontAttributes = FontAttributes.Bold, 
										LineBreakMode = LineBreakMode.TailTruncation,
									}.Bind(Label.TextProperty, "EmployeeDescription"), 
			                        
									new Label 
									{ 
										Style = ControlLargeLabelStyle, 
										FontAttributes = FontAttributes.Bold,
										LineBreakMode = LineBreakMode.TailTruncation,
									}.Bind(Label.TextProperty, "LeaveType"), 
			                        
									new StackLayout { Orientation = StackOrientation.Horizontal, 
										Children = {
										new Image {
											// This small calendar icon sits to the left of the
											// bound date range text.
											WidthRequest = 15,
											HeightRequest = 15,
											Aspect = Aspect.AspectFit,
											Source = ApolloImages.IconCalendar, 
											VerticalOptions = LayoutOptions.Center,
											HorizontalOptions = LayoutOptions.Center,
										},
										new Label 
										{ 
											Style = TextStyle, 
											FontAttributes = FontAttributes.Bold,
											LineBreakMode = LineBreakMode.TailTruncation,
										}.Bind(Label.TextProperty, "DateRange") 
									}}, 
								},  
							}, 
						},
					},

					new StackLayout { 
						BackgroundColor = Color.White, 
						Padding = new Thickness(15, 15, 15, 15), 
						Spacing = 15,
						Children=
						{
							new StackLayout {
								// The title label fills and expands, which pushes the info image
								// to the right end of this row.
								Orientation = StackOrientation.Horizontal,
								Padding = 0,
								Children = {
									new Label
									{
										Text = "Cancelled Leave Details",
										Style = TitleTextStyle,
										HorizontalOptions = LayoutOptions.FillAndExpand,
									},
									infoImage,
								}},

							new CaptionText { Caption = "Reason", Reverse = true, }.Bind(CaptionText.TextProperty, "LeaveReason"),
							new CaptionText { Caption = "Comment", Reverse = true, }.Bind(CaptionText.TextProperty, "ApplicantComment"),

								new BoxView { HeightRequest=1, HorizontalOptions=LayoutOptions.FillAndExpand, 
									BackgroundColor=ApolloColors.PrimaryLightGray, 
									Margin=new Thickness (15,0) },

							    new StackLayout { 
							    	
									Orientation = StackOrientation.Horizontal,
							    	HorizontalOptions = LayoutOptions.Center,  
							    	Children={
										new Label {HorizontalOptions = LayoutOptions.Center, Text="To be added back: ", Style=TextStyle },
										new Label { 
											Style = TextStyle, 
											FontAttributes = FontAttributes.Bold, 
											TextColor = ApolloColors.SecondaryBlue
										}.Bind(Label.TextProperty, "UnitsTaken"),
										new Label { 
											Style = TextStyle, 
											FontAttributes = FontAttributes.Bold, 
										}.Bind(Label.TextProperty, "EntitlementUnit"),
								  }},
						},
					}, 

					new StackLayout { 
						BackgroundColor = Color.White, 
						Padding = new Thickness(15, 15, 15, 15), 
						Spacing = 15,
						Children = {
							new Label 
							{ 
								// This section holds the approver's own comment, bound to
								// InboxComments.
								Style = TitleTextStyle, 
								Text = "Approver's Comment" 
							}, 
							commentEditor.Bind(Editor.TextProperty, "InboxComments"),

						},  
					}, 
// BEGIN Buttons

					new StackLayout { Orientation = StackOrientation.Horizontal, 
						HorizontalOptions=LayoutOptions.FillAndExpand, 
						VerticalOptions=LayoutOptions.EndAndExpand, 
						Children = {
							new ExtendedButton
							{
								// The parent row uses EndAndExpand, so the buttons sit at the
								// bottom when the content is shorter than the screen. Both buttons
								// use FillAndExpand, so they share the width evenly.
								Text = "Approve", 
								Style = ButtonStyle, 
								HorizontalOptions=LayoutOptions.FillAndExpand, 
								VerticalOptions=LayoutOptions.End, 
							}.Bind (Button.CommandProperty, "ApproveCommand"), 
							new ExtendedButton { 
								Text = "Reject", 
								Style = ButtonStyle, 
								HorizontalOptions=LayoutOptions.FillAndExpand, 
								VerticalOptions=LayoutOptions.End, 
							}.Bind (Button.CommandProperty, "RejectCommand"), 
						},
					},
					// END Buttons
				},
			};
			// The content is assigned only after the full tree is built, so the page receives the
			// finished layout.
			scrollView.Content = scrollViewContent;

			Content = scrollView;

			// Only on iOS does the editor get a light gray background; other platforms keep the
			// default.
			if (Device.RuntimePlatform == Device.iOS) 
                commentEditor.BackgroundColor = ApolloColors.PrimaryLightGray;

			// The info image's tap is linked to the MoreInfoCommand name.
			infoImage.BouncyTapped("MoreInfoCommand");
		}

		/// <summary>
		/// The alert title falls back to "Success" when operationName is null or empty. For
		/// example, an operationName of "" with the message "Saved" shows the title "Success" and
		/// the body "Saved".
		/// </summary>
		public async Task OnViewModelOperationSucceeded(string operationName, string operationMessage, params object[] operationArguments)
		{
			await DisplayAlert(string.IsNullOrEmpty(operationName) ? "Success" : operationName, operationMessage, "OK");
		}
	}
}
