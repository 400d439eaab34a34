/*
 * Contract for stock movements. It saves generic movements and free or prepaid destruction
 * movements, and reads destruction movements by delivery order, farm or send state. It also lists
 * destruction movement types as codesets, returns all movements as a DataTable, marks all as sent,
 * and counts movements in a date range.
 */
using ZalnoRen.Domain;
using System.Collections.Generic;
using System.Data;

namespace ZalnoRen.Database.RepositoryInterfaces
{
    /// <summary>
    /// No access modifier is given, so this interface is internal to its assembly, unlike the
    /// public repository contracts beside it.
    /// </summary>
    interface IRepositoryMovements
    {
        bool SaveMovementOfAnyType(MovementOfAnyType movement);
        bool SaveDestructionMovementOfFreeBullStocks(MovementDestructionOfFreeBullStocks movement);
        bool SaveDestructionMovementOfPrepaidBullstocks(MovementDestructionOfPrepaidBullStocks movement);
        List<MovementDestructionOfFreeBullStocks> GetAllDestructionMovementOfFreeBullStocks(string numberOfDeliveryOrder);

        /// <summary>
        /// Overloaded with a farm-only version at
        /// GetAllDestructionMovementOfPrepaidBullStocks(Farm); this one also takes a delivery order
        /// number.
        /// </summary>
        List<MovementDestructionOfPrepaidBullStocks>
            GetAllDestructionMovementOfPrepaidBullStocks(string numberOfDeliveryOrder, Farm farm);
        List<Codeset> GetDestructionMovementTypes();
        List<MovementDestructionOfPrepaidBullStocks> GetAllDestructionMovementOfPrepaidBullStocks(Farm farm);
        List<MovementDestructionOfFreeBullStocks> GetAllDestructionMovementOfFreeBullStocks(bool notSend = false);
        /// <summary>
        /// The flag is an out parameter, so every implementation must assign it before returning.
        /// </summary>
        DataTable GetAllMovementsOfAnyType(out bool fileIsReafyForExport);
        void SetAllMovementsAsSend();
        /// <summary>
        /// Both bounds are nullable, so a caller may pass null for either; how null is treated is
        /// left to the implementation.
        /// </summary>
        int AmountOfMovementsInTimeIntervall(System.DateTime? dateMin, System.DateTime? dateMax);
    }
}
