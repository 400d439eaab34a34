namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Values start at 1, so an unset ViewMode (0) matches no member; all three aliases equal
    /// CREATE.
    /// </summary>
    public enum ViewMode
    {
        CREATE = 1,
        READ = 2,
        UPDATE = 3,
        DELETE = 4,
        AddNew = CREATE,
        CreateNewEntry = CREATE,
        EditDataEntry = CREATE
    }
}
