/*
 * IInboxService specialised to InboxLeave entries, adding no members of its own.
 */
using MivoTro.Models;

namespace MivoTro.Interfaces
{
    public interface IInboxLeaveService : IInboxService<InboxLeave>
    {
    }
}
