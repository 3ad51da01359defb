/*
 * Sets or clears the PDF password on the server through a single endpoint: setting posts the
 * encrypted password and clearing posts null content. Both return the server's Success flag, or
 * false when the reply is null. The authenticationPhrase parameter is not sent by either method.
 */
using System.Threading;
using System.Threading.Tasks;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;

namespace MivoTro.ApiProviders.Vip
{
    public partial class VipApiProvider
    {
        private class VipSettingsApi : ISettingsApi
        {
            public delegate VipSettingsApi Factory(VipSession session);

            private readonly ISecurity _security;
            private readonly VipSession _session;

            public VipSettingsApi(ISecurity security, VipSession session)
            {
                _security = security;
                _session = session;
            }

            public async Task<bool> SetPdfPassword(CancellationToken cancellationToken, string authenticationPhrase, string password)
            {
                // The password is encrypted with the app's ISecurity before it is posted.
                var response = await _session.HttpPostAsync("api/mobile/createUpdateMobilePinENC", cancellationToken, _security.Encrypt(password)).GetResultAsync<DtoVipGeneralResponse>();

                if (response == null)
                    return false;

                return response.Success;
            }

            public async Task<bool> RemovePdfPassword(CancellationToken cancellationToken, string authenticationPhrase)
            {
                // Uses the content overload with null content, so the request to the same endpoint
                // carries no body.
                var response = await _session.HttpPostAsync("api/mobile/createUpdateMobilePinENC", null, cancellationToken).GetResultAsync<DtoVipGeneralResponse>();

                if (response == null)
                    return false;

                return response.Success;
            }
        }
    }
}
