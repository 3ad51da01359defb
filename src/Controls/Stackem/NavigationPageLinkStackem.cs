using System;
using Xamarin.Forms;
using MivoTro.Controls.ApolloStyle;

namespace MivoTro.Controls.Stackem
{
    /// <summary>
    /// Stackem for navigating to another page as a child page.
    /// </summary>
    public class NavigationPageLinkStackem : NavigationActionStackem
    {
        /// <summary>
        /// The type of the page linked to.
        /// </summary>
        public Type LinkedPageType { get; set; }

        public NavigationPageLinkStackem()
        {
            ActionIcon = ApolloImages.IconActionNext;
        }

        /// <summary>
        /// Handles the Clicked event for the control - navigates to the linked page type.
        /// </summary>
        protected override async void OnClicked()
        {
            // Clicked subscribers are raised before navigation begins.
            base.OnClicked();

            Type linked = LinkedPageType;
            // With no linked type, clicking only raises Clicked.
            if (linked != null)
            {
                // LinkedPageType must derive from Page and have a public parameterless
                // constructor; otherwise the cast or CreateInstance throws.
                Page pageToShow = (Page) Activator.CreateInstance(linked);
                await Navigation.PushAsync(pageToShow);
            }
        }
    }
}
