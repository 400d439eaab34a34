/*
 * Describes a movement of any kind by carrying both sides of a transfer: outflow and inflow
 * technician and farm. It also carries a charge number, movement type, reason of loss and an
 * insemination dataset string. The base receives the shared data, and no field is checked, so
 * whatever the caller passes, null included, is stored. It covers the fields of both destruction
 * variants in one type.
 */
using System;

namespace ZalnoRen.Domain
{
    public class MovementOfAnyType : MovementBase
    {
        /// <summary>
        /// The four User and Farm parameters alternate outflow technician, outflow farm, inflow
        /// technician and inflow farm, so swapping two of the same type compiles. Portions is set
        /// only through the base here, whereas the destruction variants assign it again.
        /// </summary>
        public MovementOfAnyType(int movementId, User regularTechnician, User outflowStorageTechnician, Farm outFlowStorageFarm, User inflowStorageTechnician, Farm inflowStorageFarm, Bull bull, string chargeNumber, int portions, string numberOfDeliveryOrder, int sequenceNumber, DateTime date, Codeset bookingType, Codeset movementType, Codeset reasonOfLoss, string inseminationDataset, bool isSend)
            : base(movementId, regularTechnician, bull, numberOfDeliveryOrder, sequenceNumber, date, bookingType, portions, isSend)
        {
            OutflowStorageFarm = outFlowStorageFarm;
            OutflowStorageTechnician = outflowStorageTechnician;
            InflowStorageFarm = inflowStorageFarm;
            InflowStorageTechnician = inflowStorageTechnician;
            ChargeNumber = chargeNumber;
            MovementType = movementType;
            ReasonOfLoss = reasonOfLoss;
            InseminationDataset = inseminationDataset;
        }

        /// <summary>
        /// Id stays 0 through the base constructor without id.
        /// </summary>
        public MovementOfAnyType(User regularTechnician, User outflowStorageTechnician, Farm outFlowStorageFarm, User inflowStorageTechnician, Farm inflowStorageFarm, Bull bull, string chargeNumber, int portions, string numberOfDeliveryOrder, int sequenceNumber, DateTime date, Codeset bookingType, Codeset movementType, Codeset reasonOfLoss, string inseminationDataset, bool isSend)
            : base(regularTechnician, bull, numberOfDeliveryOrder, sequenceNumber, date, bookingType, portions, isSend)
        {
            OutflowStorageFarm = outFlowStorageFarm;
            OutflowStorageTechnician = outflowStorageTechnician;
            InflowStorageFarm = inflowStorageFarm;
            InflowStorageTechnician = inflowStorageTechnician;
            ChargeNumber = chargeNumber;
            MovementType = movementType;
            ReasonOfLoss = reasonOfLoss;
            InseminationDataset = inseminationDataset;
        }
        public string ChargeNumber { get; set; }
        public Farm InflowStorageFarm { get; set; }
        public User InflowStorageTechnician { get; set; }
        public string InseminationDataset { get; set; }
        public Codeset MovementType { get; set; }
        public Farm OutflowStorageFarm { get; set; }
        public User OutflowStorageTechnician { get; set; }
        public Codeset ReasonOfLoss { get; set; }
    }
}
