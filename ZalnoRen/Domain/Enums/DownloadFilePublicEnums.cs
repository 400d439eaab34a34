namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Public download file names, implicitly numbered 0 to 5 in declaration order.
    /// </summary>
    public enum DownloadFilePublicEnums
    {
        Code2,
        Tech2,
        Bull2,
        ft2,
        DLGebuehr2,
        Zucht2
    }
}
