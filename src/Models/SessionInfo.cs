/*
 * SQLite row keyed by a string Id rather than an auto-increment number, holding per-session
 * settings such as landing page, local PIN, fingerprint enrolment and TncAgreed. The nested
 * BasicInfo repeats only the Id, provider, company and user name fields and carries no key
 * attribute.
 */
using sqlite = SQLite;

namespace MivoTro.Models
{
    public class SessionInfo
    {
        [sqlite.PrimaryKey]
        public string? Id { get; set; }

        public string? Provider { get; set; }

        public string? CompanyName { get; set; }

        public string? UserName { get; set; }

        public string? Data { get; set; }

        public string? PreferredLandingPage { get; set; }

        public string? LocalPin { get; set; }

        public bool FingerprintEnrolled { get; set; }

        public bool TncAgreed { get; set; }

        public class BasicInfo
        {
            public string? Id { get; set; }

            public string? Provider { get; set; }

            public string? CompanyName { get; set; }

            public string? UserName { get; set; }
        }
    }
}
