/*
 * Turns analytic collection on or off, logs events with or without parameters, and logs plain
 * messages.
 */
using System;

namespace MivoTro.Interfaces
{
    public interface IAnalyticService
    {
        void SetAnalyticCollectionEnabled(bool enabled);

        /// <summary>
        /// Parameters are added by an action that receives an IParamBuilder.
        /// </summary>
        void LogEvent(string eventName, Action<IParamBuilder> eventParamBuilderAction);

        void LogEvent(string eventName);

        void Log(string message);
    }
}
