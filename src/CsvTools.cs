/*
 * Turns raw CSV text into scored-ready bookings and scored results back into CSV. Parse splits
 * text into rows of cells with quote handling, ToSnapshots maps those rows to BookingSnapshot
 * fields by tolerant header names, and ToCsv writes result records. Raw codes are left as found
 * and normalised later by RiskEngine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace HotelRiskAssistantSoftware
{
    internal static class CsvTools
    {
        /// <summary>
        /// Single pass with one quote flag; rows with only blank cells are dropped, and null or
        /// empty text gives an empty list.
        /// </summary>
        public static List<List<string>> Parse(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            text = text ?? "";

            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                char next = i + 1 < text.Length ? text[i + 1] : '\0';
                if (ch == '"')
                {
                    // Inside quotes, a doubled quote is one literal quote and both characters are
                    // consumed.
                    if (quoted && next == '"')
                    {
                        cell.Append('"');
                        i++;
                    }
                    else
                    {
                        // A quote anywhere just toggles quoting and is not kept, so a"b"c reads as
                        // abc.
                        quoted = !quoted;
                    }
                    continue;
                }

                if (ch == ',' && !quoted)
                {
                    row.Add(cell.ToString());
                    cell.Length = 0;
                    continue;
                }

                // CRLF, lone CR and lone LF each end a row; inside quotes they stay in the cell.
                if ((ch == '\n' || ch == '\r') && !quoted)
                {
                    if (ch == '\r' && next == '\n') i++;
                    row.Add(cell.ToString());
                    if (row.Any(v => !string.IsNullOrWhiteSpace(v))) rows.Add(row);
                    row = new List<string>();
                    cell.Length = 0;
                    continue;
                }

                cell.Append(ch);
            }

            // Flushes the last row because the text may not end with a newline.
            row.Add(cell.ToString());
            if (row.Any(v => !string.IsNullOrWhiteSpace(v))) rows.Add(row);
            return rows;
        }

        /// <summary>
        /// Row 0 is the header; fewer than two rows gives no bookings.
        /// </summary>
        public static List<BookingSnapshot> ToSnapshots(List<List<string>> rows)
        {
            var results = new List<BookingSnapshot>();
            if (rows == null || rows.Count < 2) return results;
            // A byte-order mark is stripped from headers, then headers are tokenised the same way
            // as codes, so "Lead Time" matches lead_time.
            var headers = rows[0].Select(h => Token(h.TrimStart('\uFEFF'))).ToList();
            for (int r = 1; r < rows.Count; r++)
            {
                var map = new Dictionary<string, string>();
                for (int i = 0; i < headers.Count; i++)
                {
                    // Short rows are padded with empty strings and extra cells are ignored; a
                    // repeated header keeps the later column.
                    map[headers[i]] = i < rows[r].Count ? rows[r][i].Trim() : "";
                }
                double weekNights = Number(Value(map, "stays_in_week_nights"));
                double weekendNights = Number(Value(map, "stays_in_weekend_nights"));
                double stayNights = Number(Value(map, "stay_nights", "nights"));
                // If no positive stay column exists, week and weekend nights are summed, with at
                // least one night.
                if (stayNights <= 0) stayNights = Math.Max(1, weekNights + weekendNights);
                string bookingId = Value(map, "booking_id", "reservation_id", "id");
                results.Add(new BookingSnapshot
                {
                    BookingId = string.IsNullOrEmpty(bookingId) ? "ROW-" + r : bookingId,
                    LeadTime = Number(Value(map, "lead_time", "leadtime")),
                    Adr = Number(Value(map, "adr", "average_daily_rate", "room_rate")),
                    StayNights = stayNights,
                    PreviousCancellations = Number(Value(map, "previous_cancellations", "prior_cancellations")),
                    BookingChanges = Number(Value(map, "booking_changes", "changes")),
                    SpecialRequests = Number(Value(map, "special_requests", "total_of_special_requests")),
                    ParkingSpaces = Number(Value(map, "parking_spaces", "required_car_parking_spaces")),
                    DepositType = Value(map, "deposit_type", "no_deposit"),
                    MarketSegment = Value(map, "market_segment", "segment", "online_ta"),
                    CustomerType = Value(map, "customer_type", "transient")
                });
            }
            return results;
        }

        /// <summary>
        /// Column order comes from the first record's keys; missing keys in later records are
        /// written empty.
        /// </summary>
        public static string ToCsv(List<Dictionary<string, string>> records)
        {
            if (records == null || records.Count == 0) return "";
            var headers = records[0].Keys.ToList();
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(",", headers.Select(Escape).ToArray()));
            foreach (var record in records)
            {
                sb.AppendLine(string.Join(",", headers.Select(h => Escape(record.ContainsKey(h) ? record[h] : "")).ToArray()));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Every field is quoted and inner quotes doubled, so commas and the " | " factor separator
        /// stay within one cell.
        /// </summary>
        private static string Escape(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";
        }

        private static string Token(string value)
        {
            return (value ?? "").Trim().ToLowerInvariant().Replace("-", "_").Replace("/", "_").Replace(" ", "_");
        }

        private static double Number(string value)
        {
            double parsed;
            // Unparseable or empty text counts as 0; NumberStyles.Any also accepts thousands
            // separators and leading or trailing signs.
            return double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out parsed) ? parsed : 0;
        }

        /// <summary>
        /// Returns the first listed key whose cell is present and not blank, or "" when none match.
        /// </summary>
        private static string Value(Dictionary<string, string> map, params string[] keys)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                if (map.ContainsKey(keys[i]) && !string.IsNullOrWhiteSpace(map[keys[i]])) return map[keys[i]];
            }
            return "";
        }
    }
}
