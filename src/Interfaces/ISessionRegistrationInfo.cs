/*
 * Read-only provider, company and user name, as taken when registering a session.
 */
namespace MivoTro.Interfaces
{
    public interface ISessionRegistrationInfo
    {
        string Provider { get; }

        string CompanyName { get; }

        string UserName { get; }
    }
}
