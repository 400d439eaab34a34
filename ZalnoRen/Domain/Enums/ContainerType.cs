/*
 * Container kinds with fixed values; None is 2, so an unset field reads as RegularTechnician.
 */
namespace ZalnoRen.Domain.Enums
{
    public enum ContainerType
    {
        RegularTechnician = 0,
        Representative = 1,
        None = 2
    }
}
