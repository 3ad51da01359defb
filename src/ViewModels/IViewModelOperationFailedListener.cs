/*
 * Async callback that tells a listener a named view model operation failed, passing a message and
 * arguments.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace MivoTro.ViewModels
{
    public interface IViewModelOperationFailedListener
    {
        Task OnViewModelOperationFailed(string operationName, string operationMessage,
            params object[] operationArguments);
    }
}
