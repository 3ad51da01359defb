using MivoTro.Enums;

namespace MivoTro.Interfaces
{
    /// <summary>
    /// Features that are specialized to a specific platform.
    /// </summary>
    public interface IPlatformCapabilities
    {
        /// <summary>
        /// Identifier of the device, separate from the readable text of GetDeviceDescription.
        /// </summary>
        string GetDeviceId();

        string GetDeviceDescription();

        /// <summary>
        /// Gets the current device type. It could be tabble, phone, unknown.
        /// </summary>
        /// <returns>The current device type.</returns>
        DeviceTypeEnum GetCurrentDeviceType();

        /// <summary>
        /// Set to true to prevent the locking of the device screen.
        /// </summary>
        /// <param name="enabled">If set to <c>true</c> enables prevention of locking.</param>
        void PreventLockScreen(bool enabled);

        /// <summary>
        /// Returns nothing, so the caller gets no report of whether dialling started.
        /// </summary>
        void DialNumber(string number);

        /// <summary>
        /// Returns nothing, as with DialNumber.
        /// </summary>
        void SendEmail(string emailAddress);

        /// <summary>
        /// Gets the major platform version.
        /// </summary>
        /// <returns>The major platform version.</returns>
        int GetPlatformMajorVersion();

        /// <summary>
        /// Gets the minor platform version.
        /// </summary>
        /// <returns>The minor platform version.</returns>
        int GetPlatformMinorVersion();

        /// <summary>
        /// Gets the patch platform version.
        /// </summary>
        /// <returns>The patch platform version.</returns>
        int GetPlatformPatchVersion();

        /// <summary>
        /// App version parts are bytes, so each is between 0 and 255. Platform version parts are
        /// int.
        /// </summary>
        byte GetAppMajorVersion();

        byte GetAppMinorVersion();

        byte GetAppPatchVersion();
    }
}
