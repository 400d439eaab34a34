/*
 * Field positions of a bull storage record; AmountOfFields, 6, counts the six positions before it.
 */
namespace ZalnoRen.Domain.Enums
{
    public enum BullStorageFields
    {
        BullNumber = 0,
        BullName = 1,
        ContainerNumberFree = 2,
        ShelfNumberFree = 3,
        ContainerNumberPrepaid = 4,
        ShelfNumberPrepaid = 5,
        AmountOfFields = 6
    }
}
