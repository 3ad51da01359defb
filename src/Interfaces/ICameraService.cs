/*
 * Captures an image under a title. It declares two ways to learn the outcome: optional callbacks
 * passed to CaptureImage, and the ImageCaptured and Cancelled events.
 */
using System;

namespace MivoTro.Interfaces
{
    public interface ICameraService
    {
        void CaptureImage(string title,
            Action<IDocument> onCaptured = null,
            Action onCancelled = null);

        event EventHandler<ImageCapturedEventArgs> ImageCaptured;

        event EventHandler<EventArgs> Cancelled;
    }
}
