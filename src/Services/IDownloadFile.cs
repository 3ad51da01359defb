/*
 * Declares browser-based file download, with an initialization step and a result-retrieved event.
 */
using System;

namespace MivoTro.Services
{
    public interface IDownloadFile
    {
        void Init();

        bool DownloadFileWithBrowser();

        event EventHandler<EventArgs> OnResultRetrieved;
    }
}
