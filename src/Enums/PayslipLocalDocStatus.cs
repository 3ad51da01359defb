/*
 * Download states of a payslip document. None is 0 and is therefore the default.
 */
namespace MivoTro.Enums
{
    public enum PayslipLocalDocStatus
    {
        None,

        Downloading,

        Downloaded,

        DownloadError
    }
}
