/*
 * Numeric access levels the server returns, converted by ConvertVipAccessRightToAccessRightFlags.
 */
namespace MivoTro.ApiProviders.Vip
{
    public partial class VipApiProvider
    {
        private enum VipAccessRight
        {
            NoAccess = 0,
            FullAccess = 1,
            ReadOnly = 2,
        }
    }
}
