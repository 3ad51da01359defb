/*
 * Manages the landing page choice and navigation to that page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MivoTro.Interfaces
{
    public interface ILandingPageOptionInfo
    {
        string Text { get; }
    }

    public interface ILandingPageService
    {
        ILandingPageOptionInfo SelectedLandingPageOption { get; set; }

        IEnumerable<ILandingPageOptionInfo> GetSelectableLandingPageOptions();

        /// <summary>
        /// Both login methods take a session id. This one then goes to the landing page, while the
        /// next one instead takes an onLogedIn delegate to continue with.
        /// </summary>
        Task LoginSessionAndNavigateToLandingPageAsync(string sessionId);

        Task LoginSessionAndContinueWithAsync(string sessionId, Func<Task> onLogedIn);

        Task NavigateToLandingPageAsync();
    }
}
