/*
 * Describes a destruction of free bull stock: the shared movement data plus the outflow
 * technician, charge number, movement type and reason of loss. Unlike the prepaid variant, it has
 * no farm reference.
 */
using System;

namespace ZalnoRen.Domain
{
    public class MovementDestructionOfFreeBullStocks : MovementBase
    {
        /// <summary>
        /// The argument order differs from the base: portions comes before numberOfDeliveryOrder
        /// here, but is handed to the base after bookingType.
        /// </summary>
        public MovementDestructionOfFreeBullStocks(int movementId, User regularTechnician, User outFlowTechnician, Bull bull, string chargeNumber, int portions, string numberOfDeliveryOrder, int sequenceNumber, DateTime date, Codeset bookingType, Codeset movementType, Codeset reasonOfLoss, bool isSend)
            : base(movementId, regularTechnician, bull, numberOfDeliveryOrder, sequenceNumber, date, bookingType, portions, isSend)
        {
            OutflowStorageTechnician = outFlowTechnician;
            ChargeNumber = chargeNumber;
            MovementType = movementType;
            Portions = portions;
            ReasonOfLoss = reasonOfLoss;
        }

        /// <summary>
        /// Id stays 0 through the base constructor without id.
        /// </summary>
        public MovementDestructionOfFreeBullStocks(User regularTechnician, User outFlowTechnician, Bull bull, string chargeNumber, int portions, string numberOfDeliveryOrder, int sequenceNumber, DateTime date, Codeset bookingType, Codeset movementType, Codeset reasonOfLoss, bool isSend)
            : base(regularTechnician, bull, numberOfDeliveryOrder, sequenceNumber, date, bookingType, portions, isSend)
        {
            OutflowStorageTechnician = outFlowTechnician;
            ChargeNumber = chargeNumber;
            MovementType = movementType;
            Portions = portions;
            ReasonOfLoss = reasonOfLoss;
        }
        public string ChargeNumber { get; set; }
        public Codeset MovementType { get; set; }
        public User OutflowStorageTechnician { get; set; }
        public Codeset ReasonOfLoss { get; set; }
    }
}
