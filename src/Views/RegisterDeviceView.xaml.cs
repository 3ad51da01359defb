/*
 * Builds the page from its markup and flips the agreement checkbox each time the tap gesture
 * fires.
 */
using System;
using Xamarin.Forms;

namespace MivoTro.Views
{
	/// <summary>
	/// The Register device page.
	/// </summary>
	partial class RegisterDeviceView : BasePage
	{
		public RegisterDeviceView()
		{
			InitializeComponent();
		}

		void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
		    // Inverting the current state makes repeated taps alternate.
		    uxAgreePolicyCheckBox.Checked = !uxAgreePolicyCheckBox.Checked;	
		}

	}
}
