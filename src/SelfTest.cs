/*
 * Runs the standard sample rows through parsing and scoring and returns 0 when the expected scores
 * and levels appear. Each failed check returns its own code from 10 to 13.
 */
using System;
using System.Linq;

namespace HotelRiskAssistantSoftware
{
    internal static class SelfTest
    {
        public static int Run()
        {
            const string csv = "booking_id,lead_time,adr,stay_nights,previous_cancellations,booking_changes,special_requests,parking_spaces,deposit_type,market_segment,customer_type\r\n" +
                "BK-001,190,260,8,1,0,0,0,no_deposit,groups,transient\r\n" +
                "BK-002,68,155,3,0,1,1,0,refundable,online_ta,transient_party\r\n" +
                "BK-003,5,118,2,0,2,3,1,refundable,direct,contract";
            // Results are sorted by risk so the expected order is 95, 45 and 5, matching BK-001,
            // BK-002 and BK-003.
            var results = CsvTools.ToSnapshots(CsvTools.Parse(csv)).Select(RiskEngine.Score).OrderByDescending(r => r.Risk).ToList();
            if (results.Count != 3) return 10;
            if (Math.Round(results[0].Risk) != 95 || results[0].Level != "高风险") return 11;
            if (Math.Round(results[1].Risk) != 45 || results[1].Level != "中风险") return 12;
            if (Math.Round(results[2].Risk) != 5 || results[2].Level != "低风险") return 13;
            return 0;
        }
    }
}
