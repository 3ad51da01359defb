/*
 * Lists device kinds. Members are numbered from 0, so IosTablet is the default value.
 */
namespace MivoTro.Enums
{
    public enum DeviceTypeEnum
    {
        IosTablet,
        IosPhone,
        Android,
        WindowsPhone
    }
}
