namespace ZalnoRen.ImportCSV.charges
{
    /// <summary>
    /// Internal field order of a charge import record, implicitly numbered 0 to 3.
    /// </summary>
    internal enum ChargeFileFields
    {
        BullNumber,
        ChargeNumber,
        ContainerNumber,
        FarmNumber
    }
}
