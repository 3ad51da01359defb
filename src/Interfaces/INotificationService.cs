namespace MivoTro.Interfaces
{
    /// <summary>
    /// Service that provides facility to post a mobile device notification.
    /// </summary>
    /// <remarks>
    /// It is used when the user is out of the app spectrum. This implies that this service
    /// is mostly used when the app is minimized or in the background.
    /// </remarks>
    public interface INotificationService
    {
        /// <summary>
        /// Posts a device notification.
        /// </summary>
        /// <param name="id">Unique identifier of the notification.</param>
        /// <param name="title">Title of the notification.</param>
        /// <param name="message">Message of the notification.</param>
        void Post(int id, string title, string message);
    }
}
