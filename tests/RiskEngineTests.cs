/*
 * The rules that scoring rests on beyond what the job tests reach: code normalising, the caps on
 * cancellations and reasons, and the edges of the risk and evidence bands.
 */
using Xunit;

namespace HotelRiskAssistantSoftware.Tests
{
    /// <summary>
    /// Calls RiskEngine directly, with bookings built around a neutral base.
    /// </summary>
    public class RiskEngineTests
    {
        [Fact]
        public void NormalizeMapsLooseCodesAndLeavesTheInputUnchanged()
        {
            // Spaces and the slash become underscores, and case is dropped. StayNights 0 is raised
            // to 1. The last assert shows Normalize returns a new snapshot and leaves its input
            // unchanged.
            var input = new BookingSnapshot { StayNights = 0, DepositType = "Non Refundable", MarketSegment = "Offline TA/TO", CustomerType = "Group" };
            var snapshot = RiskEngine.Normalize(input);
            Assert.Equal("non_refund", snapshot.DepositType);
            Assert.Equal("offline_ta_to", snapshot.MarketSegment);
            Assert.Equal("group", snapshot.CustomerType);
            Assert.Equal(1, snapshot.StayNights);
            Assert.Equal("Non Refundable", input.DepositType);

            // An unknown deposit falls back to no_deposit. An unknown segment is kept, but
            // lowercased. A blank customer type becomes transient.
            snapshot = RiskEngine.Normalize(new BookingSnapshot { DepositType = "Unknown", MarketSegment = "Aviation", CustomerType = " " });
            Assert.Equal("no_deposit", snapshot.DepositType);
            Assert.Equal("aviation", snapshot.MarketSegment);
            Assert.Equal("transient", snapshot.CustomerType);
            Assert.Equal("online_ta", RiskEngine.Normalize(new BookingSnapshot { MarketSegment = "Online TA" }).MarketSegment);
            // "Group Corporate" normalises to the code labelled "Groups". An unknown code is
            // labelled as itself.
            Assert.Equal("Groups", RiskEngine.MarketSegmentLabel(RiskEngine.Normalize(new BookingSnapshot { MarketSegment = "Group Corporate" }).MarketSegment));
            Assert.Equal("aviation", RiskEngine.MarketSegmentLabel("aviation"));
        }

        [Fact]
        public void PreviousCancellationsAreCappedAndOnlyTheFirstFourReasonsStay()
        {
            // Against the neutral 22, one cancellation gives 40 (+18) and three give only 56
            // (+34).
            Assert.Equal(40, RiskEngine.Score(Neutral(b => b.PreviousCancellations = 1)).Risk);
            Assert.Equal(56, RiskEngine.Score(Neutral(b => b.PreviousCancellations = 3)).Risk);

            // The high sample keeps four reasons, led by the lead-time rule, and the group reason
            // is not among them.
            var factors = RiskEngine.Score(ScenarioFactory.High()).Factors;
            Assert.Equal(4, factors.Count);
            Assert.StartsWith("提前预订超过 90 天", factors[0]);
            Assert.DoesNotContain("团队订单受外部协调影响较大。", factors);
        }

        /// <summary>
        /// Rows come in pairs on each side of a band edge. Risk 37 is low and 38 medium, 67 medium
        /// and 68 high, so each edge belongs to the upper band. Evidence turns the same way: 57 is
        /// low and 58 medium, 75 medium and 76 high.
        /// </summary>
        [Theory]
        [InlineData(40, "refundable", "aviation", 3, 1, 37, "低风险", 53, "低")]
        [InlineData(20, "refundable", "online_ta", 7, 1, 38, "中风险", 58, "中")]
        [InlineData(40, "non_refund", "online_ta", 7, 1, 67, "中风险", 79, "高")]
        [InlineData(100, "non_refund", "aviation", 3, 0, 68, "高风险", 75, "中")]
        [InlineData(5, "refundable", "aviation", 3, 0, 18, "低风险", 57, "低")]
        [InlineData(100, "non_refund", "aviation", 7, 1, 72, "高风险", 76, "高")]
        public void RiskBandsTurnAt38And68AndEvidenceBandsAt58And76(double leadTime, string deposit, string segment, double nights, double changes,
            double risk, string level, double evidence, string evidenceLabel)
        {
            var result = RiskEngine.Score(Neutral(b =>
            {
                b.LeadTime = leadTime;
                b.DepositType = deposit;
                b.MarketSegment = segment;
                b.StayNights = nights;
                b.BookingChanges = changes;
            }));
            Assert.Equal(risk, result.Risk);
            Assert.Equal(level, result.Level);
            Assert.Equal(evidence, result.EvidenceValue);
            Assert.Equal(evidenceLabel, result.EvidenceLabel);
        }

        /// <summary>
        /// A booking that fires no rule but the refundable deposit: risk 22, evidence 44.
        /// </summary>
        private static BookingSnapshot Neutral(System.Action<BookingSnapshot> change)
        {
            var booking = new BookingSnapshot
            {
                LeadTime = 20,
                Adr = 150,
                StayNights = 3,
                BookingChanges = 1,
                SpecialRequests = 1,
                DepositType = "refundable",
                MarketSegment = "aviation",
                CustomerType = "transient_party"
            };
            // The change runs after the defaults, so each test overrides only the fields it sets.
            change(booking);
            return booking;
        }
    }
}
