namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Six loss reasons, 0 to 5, with KZ_GRUNDVERLUST_SONST as the last member at 5.
    /// </summary>
    public enum ReasonOfSampleLoss
    {
        KZ_GRUNDVERLUST_NICHTBULLIG = 0,
        KZ_GRUNDVERLUST_ZYSTEN = 1,
        KZ_GRUNDVERLUST_KRANK = 2,
        KZ_GRUNDVERLUST_GEPLATZT = 3,
        KZ_GRUNDVERLUST_KORR = 4,
        KZ_GRUNDVERLUST_SONST = 5
    }
}
