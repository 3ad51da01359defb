/*
 * Creates, authenticates and restores sessions. RetrieveRegistrationInfo turns an authorization
 * string into the registration info that RegisterSession needs, along with a device id and a
 * device name. The resulting ISession is authenticated with a phrase and can be activated or
 * deactivated.
 */
using System.Net.Http;
using System.Threading.Tasks;
using MivoTro.Interfaces;
using MivoTro.Enums;
using MivoTro.Models;
using System.Threading;
namespace MivoTro.ApiProviders
{
    public interface ISessionModule
    {
        string Name { get; }

        ISessionRegistrationInfo RetrieveRegistrationInfo(string authorizationData);

        Task<ISession> RegisterSession(CancellationToken cancellationToken,
            ISessionRegistrationInfo registrationInfo,
            string deviceId,
            string deviceName);

        Task AuthenticateSession(CancellationToken cancellationToken,
            ISession session,
            string authenticatePhrase);

        void ActivateSession(ISession session);

        void DeactivateSession(ISession session);


        /// <summary>
        /// ConstructSession and GetSessionData convert between an ISession and a string, each in
        /// the opposite direction.
        /// </summary>
        ISession ConstructSession(string sessionData);

        string GetSessionData(ISession session);
    }
}
