/*
 * Local download state of an attachment, including a failed-download state.
 */
namespace MivoTro.Models
{
    public enum AttachmentLocalStatus
    {
        None,
        Downloading,
        Downloaded,
        DownloadError
    }
}
