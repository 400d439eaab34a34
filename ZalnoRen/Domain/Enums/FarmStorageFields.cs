namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Field positions of a farm storage record; AmountOfFields, 4, counts the four fields above
    /// it.
    /// </summary>
    public enum FarmStorageFields
    {
        FarmNumber = 0,
        FarmName = 1,
        ContainerNumber = 2,
        ShelfNumber = 3,
        AmountOfFields = 4
    }
}
