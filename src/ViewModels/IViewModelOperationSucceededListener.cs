/*
 * Async callback that tells a listener a named view model operation succeeded, passing a message
 * and arguments.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace MivoTro.ViewModels
{
    public interface IViewModelOperationSucceededListener
    {
        Task OnViewModelOperationSucceeded(string operationName, string operationMessage,
            params object[] operationArguments);
    }
}
