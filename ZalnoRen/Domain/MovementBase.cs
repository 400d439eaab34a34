/*
 * Holds the data every stock movement shares: regular technician, bull, delivery order number,
 * sequence number, date, booking type, portions and a sent flag. There is no parameterless
 * constructor, so each derived movement must call one of the two constructors. These differ only
 * in whether Id is set.
 */
using System;

namespace ZalnoRen.Domain
{
    public class MovementBase
    {
        public MovementBase(int movementId, User regularTechnician, Bull bull, string numberOfDeliveryOrder, int sequenceNumber, DateTime date, Codeset bookingType, int portions, bool isSend)
        {
            Id = movementId;
            RegularTechnician = regularTechnician;
            Bull = bull;
            NumberOfDeliveryOrder = numberOfDeliveryOrder;
            SequenceNumber = sequenceNumber;
            Date = date;
            BookingType = bookingType;
            Portions = portions;
            IsSend = isSend;
        }

        /// <summary>
        /// Id stays 0.
        /// </summary>
        public MovementBase(User regularTechnician, Bull bull, string numberOfDeliveryOrder, int sequenceNumber, DateTime date, Codeset bookingType, int portions, bool isSend)
        {
            RegularTechnician = regularTechnician;
            Bull = bull;
            NumberOfDeliveryOrder = numberOfDeliveryOrder;
            SequenceNumber = sequenceNumber;
            Date = date;
            BookingType = bookingType;
            Portions = portions;
            IsSend = isSend;
        }
        public Codeset BookingType { get; set; }
        /// <summary>
        /// Holds the Bull object itself, not its number as Charge does.
        /// </summary>
        public Bull Bull { get; set; }
        public DateTime Date { get; set; }
        public int Id { get; set; }
        public bool IsSend { get; set; }
        public string NumberOfDeliveryOrder { get; set; }
        public int Portions { get; set; }
        public User RegularTechnician { get; set; }
        public int SequenceNumber { get; set; }
    }
}
