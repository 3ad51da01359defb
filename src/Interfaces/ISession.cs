/*
 * A session's read-only identity data, its settable preferred landing page and its server
 * connection informant.
 */
namespace MivoTro.Interfaces
{
    public interface ISession
    {
        string Id { get; }
        string Provider { get; }
        string CompanyName { get; }
        string UserName { get; }
        string PreferredLandingPage { get; set; }

        IServerConnectionInformant ServerConnectionInformant { get; }
    }
}
