/*
 * Holds leave attachments keyed by DocumentId and notifies subscribers, held through weak event
 * sources, whenever an attachment is added or removed. Setting Attachments replaces the whole set.
 * Every current entry goes through RemoveAttachment, raising AttachmentRemoved, and then each new
 * one goes through AddAttachment, raising AttachmentAdded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoTro.EventArguments;
using MivoTro.Models;
using MivoTro.Utility;

namespace MivoTro.ViewModels
{
    public class AttachmentContainer
    {
        public event EventHandler<LeaveAttachmentEventArgs> AttachmentAdded
        {
            add { _attachmentAdded.Add(value); }
            remove { _attachmentAdded.Remove(value); }
        }

        public event EventHandler<LeaveAttachmentEventArgs> AttachmentRemoved
        {
            add { _attachmentRemoved.Add(value); }
            remove { _attachmentRemoved.Remove(value); }
        }

        public IEnumerable<LeaveAttachment> Attachments
        {
            get { return _attachmentsLut.Values; }
            set
            {
                // The new sequence is copied first, so passing the container's own Attachments
                // sequence still yields the old items after the dictionary is emptied.
                var attachments = value.ToList();
                // The ids are snapshotted because RemoveAttachment changes the dictionary, which
                // would break a live enumeration of its values.
                foreach (var att in _attachmentsLut.Values.ToList().Select(d => d.DocumentId))
                {
                    RemoveAttachment(att);
                }

                _attachmentsLut.Clear();

                foreach (var att in attachments)
                {
                    AddAttachment(att);
                }
            }
        }

        public void AddAttachment(LeaveAttachment attachment)
        {
            // A duplicate or null DocumentId makes Add throw, and in that case no event is raised.
            _attachmentsLut.Add(attachment.DocumentId, attachment);
            _attachmentAdded.RaiseEvent(this, new LeaveAttachmentEventArgs(attachment));
        }

        public void RemoveAttachment(string attachmentDocumentId)
        {
            // Unknown ids are ignored without raising an event.
            if (_attachmentsLut.ContainsKey(attachmentDocumentId))
            {
                var att = _attachmentsLut[attachmentDocumentId];
                _attachmentsLut.Remove(attachmentDocumentId);
                _attachmentRemoved.RaiseEvent(this, new LeaveAttachmentEventArgs(att));
            }
        }

        private Dictionary<string, LeaveAttachment> _attachmentsLut = new Dictionary<string, LeaveAttachment>();
        private WeakEvent<LeaveAttachmentEventArgs>.Source _attachmentAdded = new WeakEvent<LeaveAttachmentEventArgs>.Source();
        private WeakEvent<LeaveAttachmentEventArgs>.Source _attachmentRemoved = new WeakEvent<LeaveAttachmentEventArgs>.Source();
    }
}
