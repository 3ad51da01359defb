using System.Threading;
using System.Threading.Tasks;

namespace MivoTro.Interfaces
{
    /// <summary>
    /// Both operations need the authentication phrase and a cancellation token. A false result
    /// means the PDF password was not changed.
    /// </summary>
    public interface ISettingService
    {
        /// <summary>
        /// Sets the pdf password.
        /// </summary>
        /// <returns><c>true</c>, if pdf password was set, <c>false</c> otherwise.</returns>
        Task<bool> SetPdfPassword(CancellationToken cancellationToken, string authenticationPhrase,
            string pdfPassword);

        /// <summary>
        /// Removes the pdf password.
        /// </summary>
        /// <returns><c>true</c>, if pdf password was removed, <c>false</c> otherwise.</returns>
        Task<bool> RemovePdfPassword(CancellationToken cancellationToken, string authenticationPhrase);
    }
}
