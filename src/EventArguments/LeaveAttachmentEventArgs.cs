/*
 * Event data that hands one leave attachment to handlers, set once in the constructor.
 */
using System;
using MivoTro.Models;

namespace MivoTro.EventArguments
{
    public class LeaveAttachmentEventArgs : EventArgs
    {
        public LeaveAttachment Attachment { get; private set; }

        public LeaveAttachmentEventArgs(LeaveAttachment attachment)
        {
            Attachment = attachment;
        }
    }
}
