/*
 * Scores one booking for cancellation risk with a fixed additive rule set. Score first normalises
 * a BookingSnapshot's codes, then adds or subtracts points per signal from a base of 18 and
 * collects up to four reason lines. It computes a separate evidence strength from how many rules
 * fired decisively, and finally assigns level, colour and follow-up advice from the risk band.
 * ScoreResult carries the outcome and flattens it for CSV export, and ScenarioFactory gives three
 * fixed sample bookings. Every step works on a fresh normalised copy, so callers' snapshots are
 * never changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace HotelRiskAssistantSoftware
{
    /// <summary>
    /// Field defaults only hold for objects built in code; ToSnapshots sets every field from the
    /// sheet, and Normalize replaces blank codes.
    /// </summary>
    internal sealed class BookingSnapshot
    {
        public string BookingId = "ROW";
        public double LeadTime;
        public double Adr;
        public double StayNights;
        public double PreviousCancellations;
        public double BookingChanges;
        public double SpecialRequests;
        public double ParkingSpaces;
        public string DepositType = "no_deposit";
        public string MarketSegment = "online_ta";
        public string CustomerType = "transient";
    }

    /// <summary>
    /// Filled by Score; Level, DisplayColor and Recommendation are set afterwards by
    /// ApplyRiskLabel.
    /// </summary>
    internal sealed class ScoreResult
    {
        public BookingSnapshot Snapshot;
        public double Risk;
        public string Level;
        public Color DisplayColor;
        public double EvidenceValue;
        public string EvidenceLabel;
        public string EvidenceText;
        public string Recommendation;
        public List<string> Factors = new List<string>();

        /// <summary>
        /// Numbers use invariant culture so decimals export with a dot, and risk and evidence are
        /// rounded with Math.Round's default to-even rule (44.5 becomes 44).
        /// </summary>
        public Dictionary<string, string> ToCsvRecord()
        {
            return new Dictionary<string, string>
            {
                { "booking_id", Snapshot.BookingId },
                { "risk_percent", Math.Round(Risk).ToString(CultureInfo.InvariantCulture) },
                { "risk_level", Level },
                { "evidence_strength_percent", Math.Round(EvidenceValue).ToString(CultureInfo.InvariantCulture) },
                { "lead_time", Snapshot.LeadTime.ToString(CultureInfo.InvariantCulture) },
                { "adr", Snapshot.Adr.ToString(CultureInfo.InvariantCulture) },
                { "stay_nights", Snapshot.StayNights.ToString(CultureInfo.InvariantCulture) },
                { "previous_cancellations", Snapshot.PreviousCancellations.ToString(CultureInfo.InvariantCulture) },
                { "booking_changes", Snapshot.BookingChanges.ToString(CultureInfo.InvariantCulture) },
                { "special_requests", Snapshot.SpecialRequests.ToString(CultureInfo.InvariantCulture) },
                { "parking_spaces", Snapshot.ParkingSpaces.ToString(CultureInfo.InvariantCulture) },
                { "deposit_type", Snapshot.DepositType },
                { "market_segment", Snapshot.MarketSegment },
                { "customer_type", Snapshot.CustomerType },
                { "risk_factors", string.Join(" | ", Factors.ToArray()) },
                { "recommendation", Recommendation }
            };
        }
    }

    /// <summary>
    /// Their values match the three rows of the standard template, so they score 95, 45 and 5 like
    /// the self-test rows.
    /// </summary>
    internal static class ScenarioFactory
    {
        public static BookingSnapshot High()
        {
            return new BookingSnapshot
            {
                BookingId = "BK-HIGH",
                LeadTime = 190,
                Adr = 260,
                StayNights = 8,
                PreviousCancellations = 1,
                BookingChanges = 0,
                SpecialRequests = 0,
                ParkingSpaces = 0,
                DepositType = "no_deposit",
                MarketSegment = "groups",
                CustomerType = "transient"
            };
        }

        public static BookingSnapshot Medium()
        {
            return new BookingSnapshot
            {
                BookingId = "BK-MEDIUM",
                LeadTime = 68,
                Adr = 155,
                StayNights = 3,
                PreviousCancellations = 0,
                BookingChanges = 1,
                SpecialRequests = 1,
                ParkingSpaces = 0,
                DepositType = "refundable",
                MarketSegment = "online_ta",
                CustomerType = "transient_party"
            };
        }

        public static BookingSnapshot Low()
        {
            return new BookingSnapshot
            {
                BookingId = "BK-LOW",
                LeadTime = 5,
                Adr = 118,
                StayNights = 2,
                PreviousCancellations = 0,
                BookingChanges = 2,
                SpecialRequests = 3,
                ParkingSpaces = 1,
                DepositType = "refundable",
                MarketSegment = "direct",
                CustomerType = "contract"
            };
        }
    }

    internal static class RiskEngine
    {
        /// <summary>
        /// Risk is the base of 18 plus the signed weights below, clamped to 5–95, and reasons are
        /// kept in rule order. Worked example for BK-HIGH: 18+28+18+12+8+4+8+8+14+6 = 124, which is
        /// clamped to 95.
        /// </summary>
        public static ScoreResult Score(BookingSnapshot input)
        {
            // All string comparisons below rely on the codes Normalize produces (for example "No
            // Deposit" becomes no_deposit).
            var snapshot = Normalize(input);
            double risk = 18;
            var factors = new List<string>();

            // Only one lead-time band applies; 8–30 days adds nothing and gives no reason.
            if (snapshot.LeadTime > 90)
            {
                risk += 28;
                factors.Add("提前预订超过 90 天，客人计划变动概率更高。");
            }
            else if (snapshot.LeadTime > 30)
            {
                risk += 15;
                factors.Add("提前预订超过 30 天，需要在入住前做二次确认。");
            }
            else if (snapshot.LeadTime <= 7)
            {
                risk -= 8;
                factors.Add("临近入住订单通常计划更稳定。");
            }

            if (snapshot.PreviousCancellations > 0)
            {
                // Each past cancellation adds 18, capped at 34, so one gives 18 and two or more
                // give 34.
                risk += Math.Min(snapshot.PreviousCancellations * 18, 34);
                factors.Add("存在历史取消记录，是强风险信号。");
            }

            // Any deposit code that is not no_deposit or non_refund, such as refundable, falls to
            // the last branch, so this block always adds a reason.
            if (snapshot.DepositType == "no_deposit")
            {
                risk += 12;
                factors.Add("无押金订单缺少履约约束。");
            }
            else if (snapshot.DepositType == "non_refund")
            {
                risk += 18;
                factors.Add("公开数据中不可退款押金取消率异常高，建议复核渠道和订单状态。");
            }
            else
            {
                risk += 4;
                factors.Add("可退款押金仍需要关注确认状态。");
            }

            // Exactly one special request is neutral; none raises risk and two or more lower it.
            if (snapshot.SpecialRequests == 0)
            {
                risk += 8;
                factors.Add("没有特殊请求，客人与酒店的互动深度较低。");
            }
            else if (snapshot.SpecialRequests >= 2)
            {
                risk -= 9;
                factors.Add("多个特殊请求代表较明确的入住意图。");
            }

            if (snapshot.ParkingSpaces > 0)
            {
                risk -= 6;
                factors.Add("停车需求通常说明行程安排更具体。");
            }

            // Booking changes and the low-ADR and customer-type rules below move the score without
            // adding a reason line.
            if (snapshot.BookingChanges == 0)
            {
                risk += 4;
            }
            else if (snapshot.BookingChanges >= 2)
            {
                risk -= 6;
                factors.Add("已发生多次修改，说明客人与酒店保持沟通。");
            }

            // Rates between 80 and 220 exclusive are neutral.
            if (snapshot.Adr >= 220)
            {
                risk += 8;
                factors.Add("高 ADR 订单对价格敏感和替代选择更敏感。");
            }
            else if (snapshot.Adr <= 80)
            {
                risk += 4;
            }

            if (snapshot.StayNights >= 7)
            {
                risk += 8;
                factors.Add("长住订单金额更高，取消对库存影响更大。");
            }

            // Segments other than these four, passed through as tokens by Normalize, add nothing.
            if (snapshot.MarketSegment == "groups")
            {
                risk += 14;
                factors.Add("团队订单受外部协调影响较大。");
            }
            else if (snapshot.MarketSegment == "online_ta")
            {
                risk += 8;
                factors.Add("OTA 客源选择多，容易比价或改订。");
            }
            else if (snapshot.MarketSegment == "direct")
            {
                risk -= 5;
                factors.Add("直订客人与酒店联系更直接。");
            }
            else if (snapshot.MarketSegment == "corporate")
            {
                risk -= 8;
                factors.Add("企业客源通常更稳定。");
            }

            // transient_party and other customer types are neutral.
            if (snapshot.CustomerType == "transient")
            {
                risk += 6;
            }
            else if (snapshot.CustomerType == "contract")
            {
                risk -= 6;
            }

            // Clamping happens after all weights, so heavy signals beyond the ceiling are lost;
            // for example 124 and 100 both show as 95.
            double bounded = Clamp(risk, 5, 95);
            if (factors.Count == 0)
            {
                factors.Add("当前订单没有明显高风险信号，维持标准入住确认流程。");
            }
            // Only the first four reasons survive, and they follow rule order, so lead time,
            // history and deposit crowd out later rules such as segment.
            if (factors.Count > 4)
            {
                factors = factors.Take(4).ToList();
            }

            // Evidence is computed from the same normalised snapshot but independently of the risk
            // total.
            var evidence = Evidence(snapshot);
            var result = new ScoreResult
            {
                Snapshot = snapshot,
                Risk = bounded,
                EvidenceValue = evidence.Item1,
                EvidenceLabel = evidence.Item2,
                EvidenceText = evidence.Item3,
                Factors = factors
            };
            // Must run after Risk is set, because the band is chosen from the clamped value.
            ApplyRiskLabel(result);
            return result;
        }

        /// <summary>
        /// Bands: 68 and above is high, 38 to below 68 is medium, below 38 is low; for example 45
        /// is medium.
        /// </summary>
        private static void ApplyRiskLabel(ScoreResult result)
        {
            if (result.Risk >= 68)
            {
                result.Level = "高风险";
                result.DisplayColor = Color.FromArgb(181, 68, 54);
                result.Recommendation = "建议在入住前 7-10 天进行人工确认，要求补充到店时间或部分担保；旺季可加入候补房策略，避免房间被高风险订单长期占用。";
            }
            else if (result.Risk >= 38)
            {
                result.Level = "中风险";
                result.DisplayColor = Color.FromArgb(179, 119, 34);
                result.Recommendation = "建议发送入住确认提醒，提供一次免费改期或升级选项，同时在每日 pick-up 表中跟踪这类订单的变化。";
            }
            else
            {
                result.Level = "低风险";
                result.DisplayColor = Color.FromArgb(31, 117, 90);
                result.Recommendation = "维持标准确认流程即可，可以优先做早餐、接送或房型升级等增值服务触达。";
            }
        }

        /// <summary>
        /// Scores how many rules gave a clear signal, not which way: extremes on both sides add,
        /// such as zero or two-plus requests. Base 38 is clamped to 35–92; 76 and above is strong,
        /// 58 and above is medium. BK-MEDIUM gives 38+9+6+8 = 61, which is medium.
        /// </summary>
        private static Tuple<double, string, string> Evidence(BookingSnapshot snapshot)
        {
            double evidence = 38;
            if (snapshot.LeadTime > 90) evidence += 14;
            else if (snapshot.LeadTime > 30) evidence += 9;
            else if (snapshot.LeadTime <= 7) evidence += 8;
            if (snapshot.PreviousCancellations > 0) evidence += 16;
            if (snapshot.DepositType == "non_refund") evidence += 18;
            else if (snapshot.DepositType == "no_deposit") evidence += 10;
            else if (snapshot.DepositType == "refundable") evidence += 6;
            // Mirrors the non-neutral branches of the special-request rule in Score; one request
            // adds nothing here.
            if (snapshot.SpecialRequests == 0 || snapshot.SpecialRequests >= 2) evidence += 9;
            if (snapshot.ParkingSpaces > 0) evidence += 6;
            if (snapshot.BookingChanges == 0 || snapshot.BookingChanges >= 2) evidence += 5;
            if (snapshot.Adr >= 220 || snapshot.Adr <= 80) evidence += 5;
            if (snapshot.StayNights >= 7) evidence += 6;
            // Only the four segments that Score weights count as evidence, and likewise only the
            // two weighted customer types.
            if (new[] { "groups", "online_ta", "direct", "corporate" }.Contains(snapshot.MarketSegment)) evidence += 8;
            if (new[] { "transient", "contract" }.Contains(snapshot.CustomerType)) evidence += 5;
            evidence = Clamp(evidence, 35, 92);
            if (evidence >= 76) return Tuple.Create(evidence, "高", "多个强信号同时出现，适合优先进入人工复核清单。");
            if (evidence >= 58) return Tuple.Create(evidence, "中", "已有可解释信号，仍应结合渠道备注和到店前沟通判断。");
            return Tuple.Create(evidence, "低", "当前可解释信号较少，建议先按标准确认流程处理。");
        }

        /// <summary>
        /// Returns a new object, so the caller's snapshot keeps its raw values.
        /// </summary>
        public static BookingSnapshot Normalize(BookingSnapshot input)
        {
            return new BookingSnapshot
            {
                BookingId = string.IsNullOrWhiteSpace(input.BookingId) ? "ROW" : input.BookingId,
                LeadTime = input.LeadTime,
                Adr = input.Adr,
                StayNights = Math.Max(1, input.StayNights),
                PreviousCancellations = input.PreviousCancellations,
                BookingChanges = input.BookingChanges,
                SpecialRequests = input.SpecialRequests,
                ParkingSpaces = input.ParkingSpaces,
                DepositType = NormalizeDepositType(input.DepositType),
                MarketSegment = NormalizeMarketSegment(input.MarketSegment),
                CustomerType = NormalizeCustomerType(input.CustomerType)
            };
        }

        /// <summary>
        /// Unknown codes are returned unchanged as their own label.
        /// </summary>
        public static string MarketSegmentLabel(string value)
        {
            if (value == "online_ta") return "Online TA";
            if (value == "direct") return "Direct";
            if (value == "corporate") return "Corporate";
            if (value == "groups") return "Groups";
            return value;
        }

        /// <summary>
        /// Uses Math.Round's default to-even rounding and current-culture formatting, for example
        /// 67.5 becomes "68%".
        /// </summary>
        public static string Percent(double value)
        {
            return string.Format("{0}%", Math.Round(value));
        }

        private static double Clamp(double value, double min, double max)
        {
            return Math.Min(Math.Max(value, min), max);
        }

        /// <summary>
        /// Lower-cases and turns dashes, slashes and spaces into underscores, so "Transient-Party"
        /// becomes transient_party.
        /// </summary>
        private static string Token(string value)
        {
            return (value ?? "").Trim().ToLowerInvariant().Replace("-", "_").Replace("/", "_").Replace(" ", "_");
        }

        /// <summary>
        /// Anything not recognised, including blank, maps to no_deposit.
        /// </summary>
        private static string NormalizeDepositType(string value)
        {
            var token = Token(value);
            if (token == "non_refund" || token == "non_refundable" || token == "nonrefund") return "non_refund";
            if (token == "refundable" || token == "refund") return "refundable";
            return "no_deposit";
        }

        /// <summary>
        /// Checks run in order and use substring matches, so a token containing "group" is groups
        /// even if it also contains another keyword.
        /// </summary>
        private static string NormalizeMarketSegment(string value)
        {
            var token = Token(value);
            if (token.Contains("group")) return "groups";
            if (token.Contains("corporate")) return "corporate";
            if (token.Contains("direct")) return "direct";
            // A whole "ta" or "ota" word, or "travel_agent", becomes online_ta unless it is
            // offline, so "Online TA" is online_ta while "Complementary" and "Offline TA/TO" pass
            // through.
            var words = token.Split('_');
            if (!words.Contains("offline") && (words.Contains("ta") || words.Contains("ota") || token.Contains("travel_agent"))) return "online_ta";
            return string.IsNullOrWhiteSpace(token) ? "online_ta" : token;
        }

        /// <summary>
        /// Unrecognised non-blank types pass through as tokens; blank becomes transient.
        /// </summary>
        private static string NormalizeCustomerType(string value)
        {
            var token = Token(value);
            if (token.Contains("contract")) return "contract";
            if (token.Contains("party")) return "transient_party";
            return string.IsNullOrWhiteSpace(token) ? "transient" : token;
        }
    }
}
