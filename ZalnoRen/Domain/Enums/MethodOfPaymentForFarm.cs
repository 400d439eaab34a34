namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Three payment values, 0 to 2, for the KZ_ZAHLUNGSART farm property.
    /// </summary>
    public enum MethodOfPaymentForFarm
    {
        KZ_ZAHLUNGSART_ABBUCHUNG = 0,
        KZ_ZAHLUNGSART_RECHNUNG = 1,
        KZ_ZAHLUNGSART_PFLICHTBAR = 2
    }
}
