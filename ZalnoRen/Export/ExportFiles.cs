namespace ZalnoRen.Export
{
    /// <summary>
    /// Internal export file kinds, implicitly numbered 0 to 4.
    /// </summary>
    internal enum ExportFiles
    {
        BullStocks,
        InseminationsAndServices,
        StorageForFarms,
        StorageForBulls,
        Inventur
    }
}
