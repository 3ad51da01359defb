/*
 * Plain data holder for a message title and content, used as Email.Message.
 */
namespace MivoTro.Services
{
    public class MessageInfo
    {
        public string Title { get; set; }
        public string Content { get; set; }
      
        public MessageInfo()
        {
        }
    }
}
