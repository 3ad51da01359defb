/*
 * Lets the user pick a document.
 */
using System;
using System.Threading.Tasks;

namespace MivoTro.Interfaces
{
    public interface IDocumentSelector
    {
        /// <summary>
        /// Besides a title, this method takes a requestor object and an ISelectionChooser. The
        /// optional callbacks and the DocumentSelected and Cancelled events give two ways to learn
        /// the outcome.
        /// </summary>
        Task SelectDocumentAsync(string title, object requestor,
            ISelectionChooser sourceChooser,
            Action<IDocument> onSelected = null,
            Action onCancelled = null);

        event EventHandler<DocumentSelectedEventArgs> DocumentSelected;

        event EventHandler<EventArgs> Cancelled;
    }
}
