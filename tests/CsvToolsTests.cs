/*
 * The CSV rules that import and export rest on: quoting, row ends, blank rows, header aliases,
 * the byte-order mark, short rows and records with missing keys.
 */
using System.Collections.Generic;
using Xunit;

namespace HotelRiskAssistantSoftware.Tests
{
    /// <summary>
    /// Drives CsvTools directly on strings, with no files or forms involved.
    /// </summary>
    public class CsvToolsTests
    {
        [Fact]
        public void ParseKeepsCommasQuotesAndLineBreaksInsideQuotes()
        {
            // The three quoted fields hold a comma, a doubled quote and a CRLF; all stay inside
            // their field and make one row.
            var rows = CsvTools.Parse("\"a,b\",\"say \"\"hi\"\"\",\"line1\r\nline2\"");
            Assert.Single(rows);
            Assert.Equal(new[] { "a,b", "say \"hi\"", "line1\r\nline2" }, rows[0]);
        }

        /// <summary>
        /// Each case uses one line-ending style. The middle lines, a lone comma, a space or nothing
        /// at all, count as blank, and the trailing row end adds no row, so two rows remain.
        /// </summary>
        [Theory]
        [InlineData("a,b\r\n,\r\n\r\nc,d\r\n")]
        [InlineData("a,b\n \n\nc,d")]
        [InlineData("a,b\r,\rc,d\r")]
        public void ParseEndsRowsOnCrLfLfOrCrAndDropsBlankRows(string text)
        {
            var rows = CsvTools.Parse(text);
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { "c", "d" }, rows[1]);
        }

        [Fact]
        public void ToSnapshotsReadsHeaderAliasesPastAByteOrderMarkAndPadsShortRows()
        {
            // This covers aliased headers behind a byte-order mark, with week and weekend nights
            // summed (3 + 2 = 5). The quoted "1,200" is read as 1200. The short second row is
            // padded, its blank id becomes "ROW-2" and its nights become 1. The segment keeps its
            // raw text here, because normalising happens only at scoring.
            var bookings = CsvTools.ToSnapshots(CsvTools.Parse(
                "\uFEFFReservation ID,Lead Time,Average Daily Rate,Segment,Stays In Week Nights,Stays In Weekend Nights\r\n" +
                "R-7,\"1,200\",99.5,Corporate,3,2\r\n" +
                ",12"));
            Assert.Equal(2, bookings.Count);
            Assert.Equal("R-7", bookings[0].BookingId);
            Assert.Equal(1200, bookings[0].LeadTime);
            Assert.Equal(99.5, bookings[0].Adr);
            Assert.Equal("Corporate", bookings[0].MarketSegment);
            Assert.Equal(5, bookings[0].StayNights);
            Assert.Equal("ROW-2", bookings[1].BookingId);
            Assert.Equal(12, bookings[1].LeadTime);
            Assert.Equal(1, bookings[1].StayNights);
            Assert.Equal("", bookings[1].MarketSegment);
        }

        [Fact]
        public void ToCsvWritesMissingKeysEmptyAndReadsBack()
        {
            // The header comes from the first record's keys, and the second record has no "note",
            // so that field is written empty. Parsing the output back shows that quotes and commas
            // were escaped.
            var csv = CsvTools.ToCsv(new List<Dictionary<string, string>>
            {
                new Dictionary<string, string> { { "id", "A \"1\"" }, { "note", "x, y" } },
                new Dictionary<string, string> { { "id", "B" } }
            });
            var rows = CsvTools.Parse(csv);
            Assert.Equal(new[] { "id", "note" }, rows[0]);
            Assert.Equal(new[] { "A \"1\"", "x, y" }, rows[1]);
            Assert.Equal(new[] { "B", "" }, rows[2]);
        }
    }
}
