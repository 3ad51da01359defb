/*
 * Leave is measured in hours or days. Hour is 0 and is therefore the default.
 */
namespace MivoTro.Enums
{
    public enum LeaveUnitType
    {
        Hour,
        Day
    }
}
