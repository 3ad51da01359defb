/*
 * Builds a page with a web view for the policy above a row of disagree and agree buttons. Every
 * dynamic property is bound by name to the page's BindingContext, so the view holds no logic of
 * its own.
 */
using MivoTro.Controls;
using Xamarin.Forms;

namespace MivoTro.Views
{
	public class PrivacyPolicyView : BasePage
	{
		public PrivacyPolicyView()
		{
			WebView policyView;
			StackLayout consentButtons;
			ExtendedButton disagreeButton;
			ExtendedButton agreeButton;

			// The locals are assigned inside the initializer so bindings can be set once the tree
			// exists.
			Content = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,

				Children =
				{
					(policyView = new WebView
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand
					}),
					(consentButtons = new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						Children =
						{
							(disagreeButton = new ExtendedButton
							{
								HorizontalOptions = LayoutOptions.FillAndExpand
							}),
							(agreeButton = new ExtendedButton
							{
								HorizontalOptions = LayoutOptions.FillAndExpand
							})
						}
					})
				}
			};

			policyView.SetBinding(WebView.SourceProperty, "PrivacyPolicySource");
			// The whole button row hides when UserConsentRequired is false, leaving only the
			// policy.
			consentButtons.SetBinding(VisualElement.IsVisibleProperty, "UserConsentRequired");
			disagreeButton.SetBinding(Button.CommandProperty, "DisagreeCommand");
			disagreeButton.SetBinding(Button.TextProperty, "DisagreeText");
			agreeButton.SetBinding(Button.CommandProperty, "AgreeCommand");
			agreeButton.SetBinding(Button.TextProperty, "AgreeText");
			// Agree can be visible yet disabled until AllowProceed becomes true.
			agreeButton.SetBinding(VisualElement.IsEnabledProperty, "AllowProceed");
		}
	}
}
