/*
 * Declares phone features: sending attachments by email or through share apps, and calling a
 * number; each returns a bool.
 */
namespace MivoTro.Services
{
    public interface IPhoneFeatureService
    {
        bool SendAttachmentViaEmail (Email email, params Attachment[] attachments);

        bool Call (string phoneNumber);

        bool SendAttachmentViaShareApps(MessageInfo message, params Attachment[] attachments);
    }
}
