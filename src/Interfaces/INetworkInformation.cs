namespace MivoTro.Interfaces
{
    /// <summary>
    /// Exposes only getters and no change event, so callers must read a value again to see changes.
    /// </summary>
    public interface INetworkInformation
    {
        /// <summary>
        /// Gets a System.Boolean value that indicates whether or not a network connection is available.
        /// </summary>
        bool IsNetworkAvailable { get; }

        /// <summary>
        /// Gets a value indicating whether mobile data communication is enabled on the device.
        /// </summary>
        bool IsCellularDataEnabled { get; }

        /// <summary>
        /// Kept apart from IsCellularDataEnabled, so each flag has to be read on its own.
        /// </summary>
        bool IsCellularDataRoamingEnabled { get; }

        /// <summary>
        /// Gets a System.Boolean value that indicates whether the device has wireless capability enabled.
        /// </summary>
        bool IsWirelessEnabled { get; }

        /// <summary>
        /// Gets the name of the device's currently connected WLAN.
        /// </summary>
        string Ssid { get; }

        /// <summary>
        /// Gets my ip Address.
        /// </summary>
        string IPAddress { get; }
    }
}
