/*
 * Contract for a database update step: one call changes the stored version and the other runs the
 * update, each returning a bool.
 */
namespace ZalnoRen.Database.Updates
{
    public interface IUpdateDatabase
    {
        bool ChangeVersionOfDatabase();
        bool Update();
    }
}
