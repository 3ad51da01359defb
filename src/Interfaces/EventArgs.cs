/*
 * Event data for document capture and selection: one type carries a captured image as an
 * IDocument, the other a selected document, each set once at construction.
 */
using System;
namespace MivoTro.Interfaces
{
    public class ImageCapturedEventArgs : EventArgs
    {
        public IDocument ImageDocument { get; private set; }

        public ImageCapturedEventArgs(IDocument imageDocument)
        {
            ImageDocument = imageDocument;
        }
    }

    public class DocumentSelectedEventArgs : EventArgs
    {
        public IDocument SelectedDocument { get; private set; }

        public DocumentSelectedEventArgs(IDocument document)
        {
            SelectedDocument = document;
        }
    }
}
