/*
 * Shared data-transfer types: a set of string constants that name broadcast events, and a menu
 * entry record holding its text, icon, type, visibility and navigation option.
 */
using MivoTro.Enums;
using Xamarin.Forms;

namespace MivoTro.Dto
{
    public class EventBroadcastMessage
    {
        /// <summary>
        /// Each value comes from nameof, so the string equals the constant's own name, and renaming
        /// a constant also changes the key it carries.
        /// </summary>
        public const string StarterKitDownloadStarted = nameof(StarterKitDownloadStarted);

        public const string StarterKitDownloadEnded = nameof(StarterKitDownloadEnded);

        public const string StarterKitDownloadProgress = nameof(StarterKitDownloadProgress);

        public const string StarterKitDownloadCancelled = nameof(StarterKitDownloadCancelled);

        public const string UserLoggedIn = nameof(UserLoggedIn);

        public const string UserLoggedOut = nameof(UserLoggedOut);

        public const string EnteredView = nameof(EnteredView);

        public const string SessionChanged = nameof(SessionChanged);
    }

    public class MenuItem
    {
        public string? MenuId { get; set; }

        public string? Text { get; set; }

        public string? Description { get; set; }

        /// <summary>
        /// IconSource is a Xamarin.Forms ImageSource, which ties this data type to the UI library.
        /// </summary>
        public ImageSource? IconSource { get; set; }

        public MenuTypeEnum MenuType { get; set; }

        public MenuVisibilityFlags Visibility { get; set; }

        public MenuNavigationOptionEnum NavigationOption { get; set; }
    }
}
