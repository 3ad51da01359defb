/*
 * Plain data holder describing one file attachment by its path, MIME type and file name.
 */
namespace MivoTro.Services
{
    public class Attachment
    {
        public string FilePath { get; set; }
        public string MIMEType { get; set; }
        public string FileName { get; set; }
        public Attachment()
        {
        }
    }
}
