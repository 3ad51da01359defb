using System.Threading.Tasks;

namespace MivoTro.Interfaces
{
    /// <summary>
    /// Prompts user to choose from options.
    /// </summary>
    public interface ISelectionChooser
    {
        /// <summary>
        /// Prompts the user to select a single from the specified options.
        /// </summary>
        /// <remarks>
        /// Native features are triggered hence the need for async (await) implementation.
        /// </remarks>
        /// <param name="options">The options for the user to select from.</param>
        Task<string> SelectChoiceAsync(params string[] options);
    }
}
