using System;
using Newtonsoft.Json;

namespace MivoTro.ApiProviders.Vip
{
    public partial class VipApiProvider
    {
        /// <summary>
        /// Payload read from the QR code. The JsonProperty keys must match the code's contents and
        /// are also used when VipSession.GetData persists the session. Renaming properties is
        /// harmless, but changing a key breaks both reading codes and restoring stored sessions.
        /// </summary>
        private class VipQRCode
        {
            /// <summary>
            /// Gets or sets the name of the system.
            /// </summary>
            [JsonProperty("S")]
            public string SystemName { get; set; }

            /// <summary>
            /// Gets or sets the client identifier.
            /// </summary>
            [JsonProperty("CID")]
            public int ClientID { get; set; }

            /// <summary>
            /// Gets or sets the name of the client.
            /// </summary>
            [JsonProperty("CN")]
            public string ClientName { get; set; }

            /// <summary>
            /// Gets or sets the API URL including the protocol Domain Name and Port number as well as the virtual directory where we can find the API.
            /// </summary>
            [JsonProperty("U")]
            public string APIURL { get; set; }

            /// <summary>
            /// Gets or sets the registration URL.
            /// </summary>
            [JsonProperty("RU")]
            public string RegistrationURL { get; set; }

            /// <summary>
            /// Gets or sets the user identifier.
            /// </summary>
            [JsonProperty("UID")]
            public int UserID { get; set; }

            /// <summary>
            /// Gets or sets the name of the user.
            /// </summary>
            [JsonProperty("UN")]
            public string UserName { get; set; }

            /// <summary>
            /// Gets or sets the name of the entity.
            /// </summary>
            [JsonProperty("EN")]
            public string EntityName { get; set; }

            /// <summary>
            /// Part of VipSession.Id together with APIURL, ClientID and UserID.
            /// </summary>
            [JsonProperty("EID")]
            public int EmployeeID { get; set; }

            /// <summary>
            /// Gets or sets the expiry date.
            /// </summary>
            [JsonProperty("EXD")]
            public DateTime ExpiryDate { get; set; }
        }
    }
}
