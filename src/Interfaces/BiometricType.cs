/*
 * The biometric kind in use. None, which is 0, is the default.
 */
namespace MivoTro.Interfaces
{
    public enum BiometricType
    {
        None,
        Fingerprint,
        FaceRecognition
    }
}
