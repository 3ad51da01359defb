/*
 * Shows an alert with accept and cancel labels and returns the chosen answer as a boolean.
 */
using System.Threading.Tasks;

namespace MivoTro.Interfaces
{
    public interface IAlertBoolPrompter
    {
        Task<bool> PromptAlert(string title, string message, string accept, string cancel);
    }
}
