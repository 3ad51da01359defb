/*
 * Checks asynchronously whether biometrics are available, runs an evaluation with a prompt
 * message, and reports the enabled biometric type.
 */
using System.Threading.Tasks;

namespace MivoTro.Interfaces
{
    public interface IBiometricsService
    {
        Task<bool> IsAvailable();
        Task Evaluate(string message);
        BiometricType BiometricEnabledType { get; }

    }
}
