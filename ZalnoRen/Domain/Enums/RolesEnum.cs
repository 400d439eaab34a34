namespace ZalnoRen.Domain.Enums
{
    /// <summary>
    /// Roles under the names used by the validators.
    /// </summary>
    public static class RolesEnum
    {
        /// <summary>
        /// Technician (Besamungstechniker): the bull of the last valid insemination is suggested again.
        /// </summary>
        public const UserRole Arariver = UserRole.PROGRAMMART_TECHNIKER;
    }
}
