/*
 * Plain data holder for an email's to, cc and bcc address lists and its MessageInfo; the
 * constructor leaves every list and the message null.
 */
using System.Collections.Generic;
namespace MivoTro.Services
{
    public class Email
    {
        public List<string> ToAddress { get; set; }
        public List<string> CcAddress { get; set; }
        public List<string> BccAddress { get; set; }
        public MessageInfo Message { get; set; }
        public Email()
        {
        }
    }
}
