/*
 * Adds select-content logging to IAnalyticService. The parameter builder action is optional and
 * defaults to null.
 */
using System;
namespace MivoTro.Interfaces
{
    public interface IFirebaseAnalyticService: IAnalyticService
    {
        void LogSelectContent(string contentType, string itemId, Action<IParamBuilder> customParamBuilderAction = null);
    }
}
