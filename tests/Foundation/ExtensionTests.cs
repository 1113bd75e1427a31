/*
 * Pins the behaviour of the foundation's string, list, JSON, time zone and HTML extensions that
 * form handling and stored values rely on. Each test asserts results for typical, empty, null or
 * malformed input.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Utility.Helpers;
using System;
using System.Collections.Generic;
using Xunit;

namespace Gemini.Tests.Foundation
{
    public class ExtensionTests
    {
        [Fact]
        public void Form_values_convert_with_their_fallbacks()
        {
            Assert.Equal(42, "42".ToInt());
            // Text that does not parse gives 0 when no fallback is passed.
            Assert.Equal(0, "abc".ToInt());
            Assert.Equal(1, ((string)null).ToInt(1));
            // A number too large for an int gives the fallback, here 7.
            Assert.Equal(7, "99999999999".ToInt(7));

            Assert.True("true".ToBool());
            // "on" is the value a checked HTML checkbox posts, and "Yes" shows that the check
            // ignores case.
            Assert.True("on".ToBool());
            Assert.True("Yes".ToBool());
            Assert.False("0".ToBool());
            Assert.False(((string)null).ToBool());

            Assert.False(((string)null).HasValue());
            Assert.True("".IsEmpty());
        }

        [Fact]
        public void Id_lists_split_and_join_as_stored()
        {
            // Workflow transitions pair up by position, so zeros stay and only junk is dropped.
            Assert.Equal(new List<int> { 3, 0, 5 }, "3|0|5|x|".ToIntList('|'));
            // With true, duplicates are removed, so "4|4" gives one 4.
            Assert.Equal(new List<int> { 4 }, "4|4".ToIntList('|', true));

            // Filter lists drop their marker value: "-1|4|7|" with -1 gives 4 and 7.
            Assert.Equal(new List<int> { 4, 7 }, "-1|4|7|".SplitEntries(-1));
            // A list that holds only the marker gives an empty list.
            Assert.Empty("0".SplitEntries(0));
            // With an empty-string marker, the empty entry after the trailing bar is dropped.
            Assert.Equal(new List<string> { "a", "b" }, "a|b|".SplitEntries(string.Empty));

            Assert.Equal("3|9", new List<int> { 3, 9 }.ToDelimited("|"));
        }

        [Fact]
        public void Json_round_trips_and_empty_text_gives_null()
        {
            var stored = new Dictionary<string, int> { { "a", 1 } }.ToJson();

            Assert.Equal(1, stored.FromJson<Dictionary<string, int>>()["a"]);
            Assert.Null(((string)null).FromJson<List<int>>());
        }

        [Fact]
        public void Times_shift_between_utc_and_a_user_zone()
        {
            // A fixed +2 hour zone with no daylight saving, so the shift is always two hours.
            var zone = TimeZoneInfo.CreateCustomTimeZone("plus2", TimeSpan.FromHours(2), "plus2", "plus2");
            var utc = new DateTime(2024, 3, 2, 8, 0, 0);

            // 08:00 UTC becomes 10:00 local, and ToUtc takes it back to 08:00.
            Assert.Equal(new DateTime(2024, 3, 2, 10, 0, 0), utc.ToLocal(zone));
            Assert.Equal(utc, utc.ToLocal(zone).ToUtc(zone));
            // A null time stays null.
            Assert.Null(((DateTime?)null).ToLocal(zone));
        }

        [Fact]
        public void Markup_with_an_event_handler_is_not_safe()
        {
            Assert.True(HtmlHelper.IsSafe("<p>Hi <b>there</b></p><table border=\"1\"><tr><td colspan=\"2\">1</td></tr></table>"));
            Assert.True(HtmlHelper.IsSafe("<font color=\"red\">Red</font>"));

            Assert.False(HtmlHelper.IsSafe("<p onclick=\"go()\">Hi</p>"));
            // A handler after a newline, with spaces around the equals sign, must still be found.
            Assert.False(HtmlHelper.IsSafe("<b\nonmouseover = \"go()\">Hi</b>"));
        }
    }
}
