/*
 * Exposes shared Style objects as static fields, each fetched by key from the running
 * application's resource dictionary and cast to Style. Every lookup happens during the class's
 * static initialization, so Application.Current must exist with its resources already loaded
 * before any field is first read. A failure during that initialization surfaces as a
 * TypeInitializationException, and the type stays unusable afterwards.
 */
using Xamarin.Forms;

namespace MivoTro
{
    /// <summary>
    /// This class contains styles which are meant to be reused across our app.  Styles are defined in App.xaml
    /// and are looked up here by their resource key.
    /// </summary>
    public static class Sage
    {
        /// <summary>
        /// Each lookup uses the ResourceDictionary indexer, which throws for an absent key, and the
        /// cast throws if the stored resource is not a Style; either error fails the whole type, so
        /// every key listed here must resolve, not just the one being read.
        /// </summary>
        public static Style ButtonStyle = (Style)Application.Current.Resources["SageButtonStyle"];
        public static Style GroupingLabelLayoutStyle = (Style)Application.Current.Resources["SageGroupingLabelLayoutStyle"];
        public static Style GroupingLabelStyle = (Style)Application.Current.Resources["SageGroupingLabelStyle"];
        public static Style HeadingLabelStyle = (Style)Application.Current.Resources["SageHeadingLabelStyle"];
        public static Style ContentHeadingLabelStyle = (Style)Application.Current.Resources["SageContentHeadingLabelStyle"];
        public static Style ControlLabelStyle = (Style)Application.Current.Resources["SageControlLabelStyle"];
        public static Style MenuLabelStyle = (Style)Application.Current.Resources["SageMenuLabelStyle"];
        public static Style ControlSmallLabelStyle = (Style)Application.Current.Resources["SageControlSmallLabelStyle"];
        public static Style ControlLargeLabelStyle = (Style)Application.Current.Resources["SageControlLargeLabelStyle"];
        public static Style ControlSmallWarningLabelStyle = (Style)Application.Current.Resources["SageControlSmallWarningLabelStyle"];
        public static Style ControlSmallContentLabelStyle = (Style)Application.Current.Resources["SageControlSmallContentLabelStyle"];
        public static Style ControlPreferenceScreenContentLabelStyle = (Style)Application.Current.Resources["SageControlPreferenceScreenContentLabelStyle"];
        public static Style ControlContentLabelStyle = (Style)Application.Current.Resources["SageControlContentLabelStyle"];
        public static Style ControlWhiteContentLabelStyle = (Style)Application.Current.Resources["SageControlWhiteContentLabelStyle"];
        public static Style ItemViewCellLabelStyle = (Style)Application.Current.Resources["SageItemViewCellLabelStyle"];
        public static Style ItemDescriptionViewCellLabelStyle = (Style)Application.Current.Resources["SageItemDescriptionViewCellLabelStyle"];
        /// <summary>
        /// A field holds the Style it found when the class was initialized; replacing that key in
        /// Application.Current.Resources later leaves the field pointing at the earlier Style.
        /// </summary>
        public static Style TextStyle = (Style)Application.Current.Resources["SageTextStyle"];
        public static Style LightTextStyle = (Style)Application.Current.Resources["SageLightTextStyle"];
        public static Style TitleTextStyle = (Style)Application.Current.Resources["SageTitleTextStyle"];
        public static Style FloatingTextStyle = (Style)Application.Current.Resources["SageFloatingTextStyle"];
        public static Style ContentPageStyle = (Style)Application.Current.Resources["SageContentPageStyle"];
    }
}
