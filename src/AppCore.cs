/*
 * Supplies the UI helpers for choosing and saving sample booking sheets. ComboItem pairs a shown
 * label with a code value, and TemplateCatalog turns that code into both a file name and the
 * matching CSV text. Any code it does not recognise falls back to the standard sheet.
 */
using System.Windows.Forms;

namespace HotelRiskAssistantSoftware
{
    /// <summary>
    /// Item for a drop-down list: the shown text comes from Label through ToString, and Value keeps
    /// the code that TemplateCatalog expects.
    /// </summary>
    internal sealed class ComboItem
    {
        public ComboItem(string label, string value)
        {
            Label = label;
            Value = value;
        }

        public string Label { get; private set; }
        public string Value { get; private set; }

        /// <summary>
        /// Windows Forms list controls with no DisplayMember show an item's ToString, so this is
        /// what the user sees.
        /// </summary>
        public override string ToString()
        {
            return Label;
        }
    }

    internal static class TemplateCatalog
    {
        /// <summary>
        /// Null, empty or unknown type strings all give the standard file name, which matches the
        /// fallback in GetTemplateCsv.
        /// </summary>
        public static string GetTemplateFileName(string type)
        {
            if (type == "simple") return "hotel-risk-template-simple.csv";
            if (type == "hotel_booking_demand") return "hotel-risk-template-hotel-booking-demand.csv";
            return "hotel-risk-template-standard.csv";
        }

        /// <summary>
        /// Each template is CRLF-separated with no trailing newline, and CsvTools.Parse accepts
        /// either ending.
        /// </summary>
        public static string GetTemplateCsv(string type)
        {
            if (type == "simple") return SimpleTemplate();
            if (type == "hotel_booking_demand") return HotelBookingDemandTemplate();
            return StandardTemplate();
        }

        private static string StandardTemplate()
        {
            return "booking_id,lead_time,adr,stay_nights,previous_cancellations,booking_changes,special_requests,parking_spaces,deposit_type,market_segment,customer_type\r\n" +
                "BK-001,190,260,8,1,0,0,0,no_deposit,groups,transient\r\n" +
                "BK-002,68,155,3,0,1,1,0,refundable,online_ta,transient_party\r\n" +
                "BK-003,5,118,2,0,2,3,1,refundable,direct,contract";
        }

        /// <summary>
        /// Omits previous_cancellations, booking_changes, parking_spaces and customer_type, so
        /// CsvTools.ToSnapshots reads those as 0 or empty and RiskEngine.Normalize then sets
        /// customer type to transient.
        /// </summary>
        private static string SimpleTemplate()
        {
            return "booking_id,lead_time,adr,stay_nights,deposit_type,market_segment,special_requests\r\n" +
                "ROOM-1001,120,220,5,no_deposit,groups,0\r\n" +
                "ROOM-1002,25,138,2,refundable,direct,2\r\n" +
                "ROOM-1003,75,168,3,refundable,online_ta,1";
        }

        /// <summary>
        /// Uses public-dataset style headers with no booking_id and split week/weekend nights, so
        /// ToSnapshots builds ids like ROW-1 and sums the two night columns (4 + 2 = 6 for the
        /// first row).
        /// </summary>
        private static string HotelBookingDemandTemplate()
        {
            return "hotel,is_canceled,lead_time,arrival_date_year,arrival_date_month,stays_in_week_nights,stays_in_weekend_nights,adults,children,market_segment,deposit_type,customer_type,adr,required_car_parking_spaces,total_of_special_requests\r\n" +
                "City Hotel,1,160,2026,July,4,2,2,0,Groups,No Deposit,Transient,240,0,0\r\n" +
                "Resort Hotel,0,14,2026,August,2,0,2,0,Direct,Refundable,Contract,118,1,3\r\n" +
                "City Hotel,0,68,2026,September,3,1,1,0,Online TA,Refundable,Transient-Party,155,0,1";
        }
    }
}
