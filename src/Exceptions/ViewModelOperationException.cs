/*
 * Exception describing a failed view model operation: it keeps the operation's name, message and
 * arguments, and builds its Exception message from the view model type plus whichever of name and
 * message are present.
 */
using System;

namespace MivoTro.Exceptions
{
    public class ViewModelOperationException : Exception
    {
        public string OperationMessage { get; private set; }

        public string OperationName { get; private set; }

        public object[] OperationArguments { get; private set; }

        public ViewModelOperationException(Type viewModelType, string? operationName, string? operationMessage, object[] operationArguments)
            : base(GenerateMessage(viewModelType, operationName, operationMessage))
        {
            // The null-forgiving operator only silences nullable warnings; a null name or message
            // is still stored as null.
            OperationName = operationName!;
            OperationMessage = operationMessage!;
            OperationArguments = operationArguments;
        }

        /// <summary>
        /// For example, type OrderViewModel, name Save and message Failed give "View model
        /// [OrderViewModel] operation error [Save] : Failed"; a blank name or message is left out.
        /// </summary>
        static string GenerateMessage(Type viewModelType, string? operationName, string? operationMessage)
        {
            string message = $"View model [{viewModelType.Name}] operation error";
            if (!string.IsNullOrWhiteSpace(operationName))
            {
                message += $" [{operationName}]";
            }

            if (!string.IsNullOrWhiteSpace(operationMessage))
            {
                message += $" : {operationMessage}";
            }

            return message;
        }
    }
}
