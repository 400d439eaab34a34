namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Outcomes of opening, creating or upgrading the database, implicitly numbered from 0, so
    /// reordering the members changes their values.
    /// </summary>
    public enum DatabaseMessage
    {
        PathOfCurrentDatabaseIsMissing,
        CreatedNewDatabaseSuccessfull,
        CreatedNewDatabaseFailed,
        OpenExistingDatabaseFailed,
        UpgratedDatabaseSuccessfull,
        UpgrateDatabaseFailed,
        UnKnownError
    }
}
