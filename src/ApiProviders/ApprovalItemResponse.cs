/*
 * Holds a success flag and message for an approval request's result.
 */
namespace MivoTro.ApiProviders
{
   public class ApprovalItemResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }

}
