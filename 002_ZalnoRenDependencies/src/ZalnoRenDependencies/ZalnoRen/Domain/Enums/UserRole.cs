namespace ZalnoRen.Domain.Enums
{
    public enum UserRole
    {
        PROGRAMMART_TECHNIKER = 0,
        PROGRAMMART_TIERARZT = 1,
        PROGRAMMART_EBB = 2,
        NONE = 3
    }
}
