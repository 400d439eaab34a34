namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Five inseminator kinds, 0 to 4; an unset value reads as KZ_BESAMERART_TIERARZT.
    /// </summary>
    public enum InseminatorType
    {
        KZ_BESAMERART_TIERARZT = 0,
        KZ_BESAMERART_TECHANGESTELL = 1,
        KZ_BESAMERART_TECHFREI = 2,
        KZ_BESAMERART_EBB = 3,
        KZ_BESAMERART_EBBEIGEN = 4
    }
}
