/*
 * Gathers the app's shared icon and image sources and the standard sizes to draw them at. Each is
 * a static readonly field built once when its class is first used, so every page refers to the
 * same ImageSource instances instead of repeating file names.
 */
using Xamarin.Forms;

namespace MivoTro.Controls.ApolloStyle
{
    /// <summary>
    /// Each field assigns a plain file name string, which Xamarin.Forms converts implicitly to a
    /// file-based ImageSource, so the named file must be available as a bundled image on each
    /// platform.
    /// </summary>
    public static class ApolloImages
    {
        /// <summary>
        /// Paired entries such as IconActionNew and IconActionNewWhite point at separate files, so
        /// changing one does not change the other.
        /// </summary>
        public static readonly ImageSource IconActionNew = "ic_action_new.png";
        public static readonly ImageSource IconActionNewWhite = "ic_action_new_white.png";
        public static readonly ImageSource IconActionNext = "ic_action_next_item.png";
        public static readonly ImageSource IconActionAccept = "ic_action_accept.png";
        public static readonly ImageSource IconActionAcceptWhite = "ic_white_check.png";
        public static readonly ImageSource IconNewAttachment = "ic_action_new_attachment.png";
        public static readonly ImageSource IconEmail = "ic_email.png";
        public static readonly ImageSource IconPhone = "ic_phone.png";
        public static readonly ImageSource IconPeople = "ic_people.png";
        /// <summary>
        /// IconDelete through IconDownload use green-named files, while IconDownloading uses a grey
        /// one, so the two download fields differ only by file.
        /// </summary>
        public static readonly ImageSource IconDelete = "delete_green.png";
        public static readonly ImageSource IconCancel = "cancel_green.png";
        public static readonly ImageSource IconView = "view_green.png";
        public static readonly ImageSource IconEdit = "edit_green.png";
        public static readonly ImageSource IconStatusError = "status_error.png"; 
        public static readonly ImageSource IconStatusWarning = "status_warning.png";
        public static readonly ImageSource IconDownload = "download_green.png";
        public static readonly ImageSource IconDownloading = "download_grey.png";
        public static readonly ImageSource IconPageSetting = "ic_doc_settings.png"; 
        public static readonly ImageSource IconDocument = "ic_doc_general.png";
        public static readonly ImageSource IconPdf = "ic_doc_pdf.png";
        public static readonly ImageSource IconLock = "ic_lock.png";
        public static readonly ImageSource IconLockChange = "ic_lock_change.png";
        public static readonly ImageSource IconServer = "ic_server.png";
        public static readonly ImageSource IconPermenantDelete = "ic_permanent_delete.png";
        public static readonly ImageSource IconChangeUser = "ic_change_user.png";
        public static readonly ImageSource IconDevice = "ic_devices.png";
        public static readonly ImageSource IconFingerprint = "ic_fingerprint.png";
        public static readonly ImageSource IconFingerprintGreen = "fingerprint_green.png";
        public static readonly ImageSource IconCalendar = "ic_calendar.png";
        public static readonly ImageSource IconMail = "ic_mail.png";
        public static readonly ImageSource IconCheck = "check.png";
        public static readonly ImageSource IconClose = "ic_close.png";
        public static readonly ImageSource IconEmployees = "ic_employees.png";
        public static readonly ImageSource IconComments = "ic_comments.png";
        public static readonly ImageSource IconInfo = "ic_info_green.png";
        public static readonly ImageSource IconMore = "ic_more.png";
        public static readonly ImageSource IconHelp = "ic_help.png";
        public static readonly ImageSource IconHelpGrey = "ic_help_grey.png";
        /// <summary>
        /// The AppIntro images keep their file names as they are, without the ic_ prefix that most
        /// icon files here carry.
        /// </summary>
        public static readonly ImageSource AppIntro1 = "AppIntro1.png"; 
        public static readonly ImageSource AppIntro2 = "AppIntro2.png"; 
        public static readonly ImageSource AppIntro3 = "AppIntro3.png"; 
        public static readonly ImageSource IconFaceId = "ic_faceid_transparent_grey.png";
        public static readonly ImageSource IconFaceIdGreen = "ic_faceid_green.png";
    }

    /// <summary>
    /// Sizes are doubles, the type Xamarin.Forms uses for width and height requests, and are
    /// readonly rather than const, so they are read at run time.
    /// </summary>
    public static class ApolloImageSizes
    {
        public static readonly double StandardIcon = 20.0;
        public static readonly double ButtonIcon = 35.0;
        public static readonly double SmallButtonIcon = 25.0;
    }
}
