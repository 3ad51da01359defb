/*
 * Sets or removes a PDF password on the backend. Each call requires the authentication phrase and
 * returns a boolean result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MivoTro.Interfaces;

namespace MivoTro.ApiProviders
{
    public interface ISettingsApi
    {
        Task<Boolean> SetPdfPassword(CancellationToken cancellationToken, string authenticationPhrase, string password);

        Task<Boolean> RemovePdfPassword(CancellationToken cancellationToken, string authenticationPhrase);
    }
}
