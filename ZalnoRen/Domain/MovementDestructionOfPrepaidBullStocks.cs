/*
 * Describes a destruction of prepaid bull stock: the shared movement data plus the outflow farm
 * and technician, charge number, movement type and reason of loss. The two constructors differ
 * only in whether Id is passed to the base.
 */
using System;

namespace ZalnoRen.Domain
{
    public class MovementDestructionOfPrepaidBullStocks : MovementBase
    {
        /// <summary>
        /// Takes the outflow technician before the farm, and portions before the delivery order
        /// number, then reorders them for the base. Parameters of the same type can be swapped
        /// without a compile error.
        /// </summary>
        public MovementDestructionOfPrepaidBullStocks(int movementId, User regularTechnician, User outflowStorageTechnician, Farm outflowStorageFarm, Bull bull, string chargeNumber, int portions, string numberOfDeliveryOrder, int sequenceNumber, DateTime date, Codeset bookingType, Codeset movementType, Codeset reasonOfLoss, bool isSend)
            : base(movementId, regularTechnician, bull, numberOfDeliveryOrder, sequenceNumber, date, bookingType, portions, isSend)
        {
            ChargeNumber = chargeNumber;
            MovementType = movementType;
            Portions = portions;
            ReasonOfLoss = reasonOfLoss;
            OutflowStorageFarm = outflowStorageFarm;
            OutflowStorageTechnician = outflowStorageTechnician;
        }

        /// <summary>
        /// Id stays 0 through the base constructor without id.
        /// </summary>
        public MovementDestructionOfPrepaidBullStocks(User regularTechnician, User outflowStorageTechnician, Farm outflowStorageFarm, Bull bull, string chargeNumber, int portions, string numberOfDeliveryOrder, int sequenceNumber, DateTime date, Codeset bookingType, Codeset movementType, Codeset reasonOfLoss, bool isSend)
            : base(regularTechnician, bull, numberOfDeliveryOrder, sequenceNumber, date, bookingType, portions, isSend)
        {
            ChargeNumber = chargeNumber;
            MovementType = movementType;
            Portions = portions;
            ReasonOfLoss = reasonOfLoss;
            OutflowStorageFarm = outflowStorageFarm;
            OutflowStorageTechnician = outflowStorageTechnician;
        }

        public string ChargeNumber { get; set; }
        public Codeset MovementType { get; set; }
        public Farm OutflowStorageFarm { get; set; }
        public User OutflowStorageTechnician { get; set; }
        public Codeset ReasonOfLoss { get; set; }
    }
}
