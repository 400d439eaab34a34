/*
 * User roles with values 0 to 3 plus 6 and 7, and many aliases; no member has the value 4 or 5.
 */
namespace ZalnoRen.Domain.Enums
{
    public enum UserRole
    {
        PROGRAMMART_TECHNIKER = 0,
        PROGRAMMART_TIERARZT = 1,
        PROGRAMMART_EBB = 2,
        NONE = 3,
        CentreWorker = 6,
        Manager = 7,
        // same roles under other names
        Technician = PROGRAMMART_TECHNIKER,
        /// <summary>
        /// Technician, TECHNICIAN and PROGRAMMART_BESAMER all equal 0; Veterinarian, Admin and
        /// ADMIN equal 1; EBBMember, Guest and BETRIEB equal 2.
        /// </summary>
        TECHNICIAN = PROGRAMMART_TECHNIKER,
        PROGRAMMART_BESAMER = PROGRAMMART_TECHNIKER,
        Veterinarian = PROGRAMMART_TIERARZT,
        Admin = PROGRAMMART_TIERARZT,
        EBBMember = PROGRAMMART_EBB,
        Guest = PROGRAMMART_EBB,
        BETRIEB = PROGRAMMART_EBB,
        None = NONE,
        ADMIN = Admin
    }
}
