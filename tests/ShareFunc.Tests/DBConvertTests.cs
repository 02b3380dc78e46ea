/*
 * Checks the conversion extensions used on query results. ROC calendar dates are the AD year minus
 * 1911, so 2016 becomes 105. The tests cover parsing dates with several separators, converting
 * numbers and money with fallback defaults, turning database error texts into user messages, and
 * checking phone numbers, whole numbers and date strings.
 */
using System;
using Xunit;

namespace ShareFunc.Tests {
    public class DBConvertTests {
        [Fact]
        public void RocDatesToAndFromAD() {
            var day = new DateTime(2016, 4, 27, 13, 5, 9);
            Assert.Equal("105/04/27", day.ToRocDate());
            Assert.Equal("10504", day.ToRocDate("yyyyMM"));
            Assert.Equal("105/04/27 13:05:09", day.ToRocDT());
            // DBNull and null both format as empty strings, not as an error.
            Assert.Equal("", DBNull.Value.ToRocDate() + ((object)null).ToRocDT());
            Assert.Equal(day.Date, "105/04/27".ToDate());
            // Unpadded month and day are accepted, while an impossible date such as month 13, day
            // 40 gives null instead of throwing.
            Assert.Equal(new DateTime(2016, 4, 7), "105/4/7".ToDate());
            Assert.Null("105/13/40".ToDate());
            Assert.Equal("2016/04/27", day.ToADDate());
            Assert.Equal("2016/04/27 13:05:09", day.ToADDT());
            Assert.Equal("", ((object)null).ToADDT());

            Assert.Equal(new DateTime(2016, 1, 1), "105".ToNewYearDay());
            Assert.Equal(new DateTime(2016, 12, 31), 105.ToYearEndDay());
            // The text argument picks the day: "1" gives the month's first day, and "2" gives its
            // last day, which is 29 February in 2016. The DateTime forms give the same day for ROC
            // year 105 and AD 2016, with the last day ending at 23:59:59.
            Assert.Equal(new DateTime(2016, 2, 1), 2.MonthToDate(2016, "1"));
            Assert.Equal(new DateTime(2016, 2, 29), "2".MonthToDate(2016, "2"));
            Assert.Equal(new DateTime(2016, 2, 1), 2.MonthToDateTime(105, "1"));
            Assert.Equal(new DateTime(2016, 2, 29, 23, 59, 59), 2.MonthToDateTime(2016, "2"));
        }

        [Fact]
        public void StrToDateTakesEverySeparator() {
            var day = new DateTime(2016, 4, 27);
            Assert.Equal(day, "105年04月27日".StrToDate());
            Assert.Equal(day, "105-4-27".StrToDate());
            Assert.Equal(day, "2016.04.27".StrToDate());
            Assert.Equal(day, "105/04/27".StrToDate());
            // A string with no separators, or with only year and month, throws
            // ArgumentNullException rather than returning null.
            Assert.Throws<ArgumentNullException>(() => "20160427".StrToDate());
            Assert.Throws<ArgumentNullException>(() => "105/04".StrToDate());
        }

        [Fact]
        public void NumbersAndMoney() {
            Assert.Equal(7, DBNull.Value.ToConvert(7));
            Assert.Equal(7, ((object)null).ToInt(7));
            Assert.Equal(1234, "1,234".ToInt());
            Assert.Equal(5, "abc".ToInt(5));
            Assert.Equal(12.5m, "12.5".ToDecimal());
            Assert.Equal((short)3, "3".ToShort());
            Assert.Equal(2.5, "2.5".ToConvert<double>());
            Assert.Equal("42", 42.ToConvert<string>());
            // The decimal part is rounded away in money formatting: 1234567.5 gives "1,234,568".
            // Text that is not a number gives "0".
            Assert.Equal("1,234,568", 1234567.5m.ToMoney());
            Assert.Equal("0", "x".ToMoney());
            Assert.Equal("a<br/>b", "a\nb".ToNewLine());
        }

        [Fact]
        public void ErrorMessagesAndChecks() {
            // The known truncation and duplicate-key database messages are mapped to user
            // messages, and any other text passes through unchanged. Every result ends with a
            // newline.
            Assert.Equal("此筆資料的某個欄位輸入過長，無法儲存！" + Environment.NewLine, "字串或二進位資料會被截斷。".ToErrorMsg());
            Assert.Equal("此筆資料已存在，不可重複建立！" + Environment.NewLine, "無法插入重複的索引鍵資料列".ToErrorMsg());
            Assert.Equal("其他" + Environment.NewLine, "其他".ToErrorMsg());

            Assert.True("02-2345-6789".IsTelePhone());
            Assert.True("(02)2345 6789#123".IsTelePhone());
            Assert.False("abc".IsTelePhone());
            Assert.False("".IsTelePhone());

            Assert.True("123".IsWholeNumber());
            Assert.False("12a".IsWholeNumber());
            // Only plain digits count as a whole number, so a minus sign or whitespace fails.
            Assert.False("-1".IsWholeNumber());
            Assert.False(" ".IsWholeNumber());

            Assert.True("2016/04/27".IsValidDateTime());
            Assert.False("x".IsValidDateTime());
        }
    }
}
