/*
 * Holds the active session id. PersistStore and RetrieveStore save and load the store.
 */
namespace MivoTro.Interfaces
{
    public interface IConfigurationStore
    {
        void PersistStore();
        void RetrieveStore();

        string ActiveSessionId { get; set; }
    }
}
