/*
 * Unit tests for the shared helpers: JSON round trips and the result writers, the pager and
 * left-menu HTML, share links, input checks and string cleaning, paging, time and text utilities,
 * query reading, the local cache and the cart type pair. Most tests work on in-memory values,
 * often DataTables built by NumberTable and read back by Column. The query test installs a fake
 * HttpContext.Current and clears it in a finally block, so later tests see no request. The cache
 * test uses a GUID key so it can't meet entries written elsewhere.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using RALDATIA.Common;
using RALDATIA.Common.Extensions;
using RALDATIA.Model;
using RALDATIA.User;
using Xunit;

namespace RALDATIA.Tests
{
    public class CommonTests
    {
        private static DataTable NumberTable(params int[] values)
        {
            // An int column N and a string column S holding "s" plus the value, so paged copies
            // can be checked on both columns.
            DataTable dt = new DataTable();
            dt.Columns.Add("N", typeof(int));
            dt.Columns.Add("S", typeof(string));
            foreach (int v in values)
                dt.Rows.Add(v, "s" + v);
            return dt;
        }

        private static int[] Column(DataTable dt)
        {
            // Reads N in row order without sorting, so ordering results can be checked.
            return dt.Rows.Cast<DataRow>().Select(r => (int)r["N"]).ToArray();
        }

        // ---- JSON results ----

        [Fact]
        public void JsonRoundTripsArrayListAndDataTable()
        {
            // The items include a space, an embedded quote and date-like text. Equality on objects
            // means the date text must come back as the same string, not as a date value.
            ArrayList list = new ArrayList { "a", "b c", "x\"y", "2024-01-05T10:00:00" };
            ArrayList listBack = Assert.IsType<ArrayList>(Json.fromJSON(Json.toJSON(list)));
            Assert.Equal(list.Cast<object>(), listBack.Cast<object>());

            DataTable dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Price", typeof(decimal));
            dt.Columns.Add("Qty", typeof(int));
            dt.Rows.Add("pen", 2.5m, 3);
            dt.Rows.Add("ink", 10m, 1);
            DataTable back = Assert.IsType<DataTable>(Json.fromJSON(Json.Obj2JSON(dt)));
            Assert.Equal(new[] { "Name", "Price", "Qty" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, back.Rows.Count);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Assert.Equal(dt.Rows[i]["Name"], back.Rows[i]["Name"]);
                // The numeric columns are compared through Convert, because the round trip may not
                // keep the decimal and int column types.
                Assert.Equal((decimal)dt.Rows[i]["Price"], Convert.ToDecimal(back.Rows[i]["Price"]));
                Assert.Equal((int)dt.Rows[i]["Qty"], Convert.ToInt32(back.Rows[i]["Qty"]));
            }

            Assert.Null(Json.fromJSON(null));
            Assert.Null(Json.fromJSON(""));
        }

        [Fact]
        public void OpResultWritesEscapedMessageAndOutOnlyWhenFilled()
        {
            OpResult empty = new OpResult(true, "say \"hi\"");
            // With an empty OutList, no "out" member is written, and quotes in the message are
            // backslash-escaped.
            Assert.Equal("{\"isSuccess\":true,\"message\":\"say \\\"hi\\\"\"}", empty.ToString());

            OpResult filled = new OpResult(false, "err");
            filled.OutList.Add("x,y");
            filled.OutList.Add(7);
            // Strings are quoted even when they contain a comma, while numbers are written bare.
            Assert.Equal("{\"isSuccess\":false,\"message\":\"err\",\"out\":[\"x,y\",7]}", filled.ToString());
        }

        [Fact]
        public void GridResultPagesRowsAndDashesDates()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Time", typeof(string));
            dt.Rows.Add("a", "2024/1/5 9:05:03");
            dt.Rows.Add("b/c", "2024/1/5");
            GridResult grid = new GridResult { PageSize = 20, RowsCount = 45, Page = 2, ResultDataTable = dt };
            // total is 45 / 20 rounded up, which is 3. Row ids count from 0. Only the Time value
            // with a clock part has its slashes turned into dashes; the date-only value and the
            // name "b/c" keep theirs.
            Assert.Equal("{\"page\":2,\"records\":45,\"total\":3,\"rows\":[" +
                         "{\"id\":0,\"cell\":[\"a\",\"2024-1-5 9:05:03\"]}," +
                         "{\"id\":1,\"cell\":[\"b/c\",\"2024/1/5\"]}]}", grid.ToString());

            GridResult none = new GridResult { PageSize = 20, RowsCount = 40, Page = 1 };
            Assert.Equal("{\"page\":1,\"records\":40,\"total\":2,\"rows\":[]}", none.ToString());
            // With PageSize unset, 45 records still give 3 pages, the same as with 20.
            Assert.Equal("{\"page\":1,\"records\":45,\"total\":3,\"rows\":[]}", new GridResult { RowsCount = 45, Page = 1 }.ToString());

            Assert.Throws<IndexOutOfRangeException>(() => new GridResult { PageSize = 0 });
            // The error result adds "msg" ahead of an empty grid.
            Assert.Equal("{\"msg\":\"boom\",\"page\":0,\"records\":0,\"total\":0,\"rows\":[]}", GridResult.GetErrorResult("boom"));
        }

        // ---- pager, left menu, share links ----

        [Fact]
        public void GetPagesOnFirstPageMovesUnusedSlotsRight()
        {
            // The page index is zero-based: index 0 is page 1. "Previous" is disabled, pages 1 to
            // 5 are shown, and an ellipsis leads to page 10. "Next" points to page 2.
            string html = Html.GetPages(10, 0, 5, 2, "p{0}");
            Assert.StartsWith("<li><a href=\"javascript:void(0);\" class=\"lastNone\">上一页</a></li>", html);
            Assert.Contains("class=\"pageChoose\">1<", html);
            Assert.Contains("href=\"p5\">5<", html);
            Assert.DoesNotContain("href=\"p6\"", html);
            Assert.Contains("<li>...</li><li><a href=\"p10\" class=\"next\">10</a></li>", html);
            Assert.EndsWith("<li><a href=\"p2\" class=\"next\">下一页</a></li>", html);
        }

        [Fact]
        public void GetPagesOnLastPageMovesUnusedSlotsLeft()
        {
            // Index 9 is page 10. "Previous" points to page 9, page 1 and an ellipsis lead, then
            // pages 6 to 10, and "next" is disabled.
            string html = Html.GetPages(10, 9, 5, 2, "p{0}");
            Assert.StartsWith("<li><a class=\"next\" href=\"p9\">上一页</a></li><li><a href=\"p1\">1</a></li><li>...</li>", html);
            Assert.Contains("href=\"p6\">6<", html);
            Assert.DoesNotContain("href=\"p5\"", html);
            Assert.Contains("class=\"pageChoose\">10<", html);
            Assert.EndsWith("<li><a href=\"javascript:void(0);\" class=\"lastNone\">下一页</a></li>", html);
        }

        [Fact]
        public void GetPagesOutOfRangeIndexGivesNoPager()
        {
            // An index equal to the page count, a negative index, or zero pages gives an empty
            // string.
            Assert.Equal("", Html.GetPages(10, 10, 5, 2, "p{0}"));
            Assert.Equal("", Html.GetPages(10, -1, 5, 2, "p{0}"));
            Assert.Equal("", Html.GetPages(0, 0, 5, 2, "p{0}"));
        }

        [Fact]
        public void GetLeftMenuHighlightsOnlyTheChosenItem()
        {
            // Nine menu items, with exactly one marked "sel". Index -1 marks none.
            string html = MyHtml.GetLeftMenu(2);
            Assert.Equal(9, Regex.Matches(html, "<li ").Count);
            Assert.Single(Regex.Matches(html, "class=\"sel\"").Cast<Match>());
            Assert.Contains("<a class=\"sel\" href=\"/my/coupon.aspx\"><span>我的优惠券</span>", html);
            Assert.DoesNotContain("class=\"sel\"", MyHtml.GetLeftMenu(-1));
        }

        [Fact]
        public void GetShareUrlBuildsPerSourceLinks()
        {
            Assert.Equal("http://share.renren.com/share/buttonshare/post/1004?url=U&title=T&pic=I",
                Share.GetShareUrl("renren", "U", "T", "I"));
            // This source uses the parameter names rurl, rtitle and rcontent and repeats the title
            // as the content. An unknown source gives an empty string.
            Assert.Equal("http://share.renren.com/share/buttonshare/post/1004?rurl=U&rtitle=T&pic=I&rcontent=T",
                Share.GetShareUrl("kaixin", "U", "T", "I"));
            Assert.StartsWith("http://service.weibo.com/share/share.php?url=U&title=T&pic=I&appkey=",
                Share.GetShareUrl("sina", "U", "T", "I"));
            Assert.EndsWith("pic=I&appkey=&site=http://www.norvoro.example", Share.GetShareUrl("tqq", "U", "T", "I"));
            Assert.Equal("", Share.GetShareUrl("other", "U", "T", "I"));
        }

        // ---- Verify, string cleaning ----

        [Fact]
        public void VerifyAcceptsValidContactDetails()
        {
            // An email needs a dotted domain and no spaces. A mobile is 11 digits with an accepted
            // prefix, with an optional +86. A user name must be a mobile or an email. Telephones
            // may use a dash or brackets around the area code.
            Assert.True(Verify.IsValidEmail("a.b-c@mail.example.com"));
            Assert.False(Verify.IsValidEmail("a@b"));
            Assert.False(Verify.IsValidEmail("a b@example.com"));
            Assert.True(Verify.IsValidMobile("13812345678"));
            Assert.True(Verify.IsValidMobile("+8615912345678"));
            Assert.False(Verify.IsValidMobile("12812345678"));
            Assert.False(Verify.IsValidMobile("1381234567"));
            Assert.True(Verify.IsValidUserName("13812345678"));
            Assert.True(Verify.IsValidUserName("me@example.com"));
            Assert.False(Verify.IsValidUserName("someone"));
            Assert.True(Verify.IsValidTelephone("010-12345678"));
            Assert.True(Verify.IsValidTelephone("(0755)1234567"));
            Assert.False(Verify.IsValidTelephone("12ab"));
        }

        [Fact]
        public void VerifyChecksDigitsLettersAndLengths()
        {
            // Product ids are exactly seven digits, and null is rejected.
            Assert.True(Verify.IsProductID("1234567"));
            Assert.False(Verify.IsProductID("123456"));
            Assert.False(Verify.IsProductID("12a4567"));
            Assert.False(Verify.IsProductID(null));
            Assert.True(Verify.IsNumber("-42"));
            Assert.False(Verify.IsNumber("4.2"));
            Assert.False(Verify.IsNumber(""));
            // char.IsDigit accepts a full-width digit, but this check doesn't.
            Assert.False(Verify.IsNumber('１')); // full-width digit
            Assert.True(Verify.IsLetterOrNumber("abc123"));
            Assert.False(Verify.IsLetterOrNumber("abc 123"));
            // Both length bounds are inclusive: 2 and 5 pass, 1 and 6 fail.
            Assert.True(Verify.CheckStringLength("ab", 2, 5));
            Assert.True(Verify.CheckStringLength("abcde", 2, 5));
            Assert.False(Verify.CheckStringLength("a", 2, 5));
            Assert.False(Verify.CheckStringLength("abcdef", 2, 5));
            Assert.False(Verify.CheckStringLength(null, 0, 5));
        }

        [Fact]
        public void DangerousTextIsRejectedOrReplaced()
        {
            // Null and whitespace count as acceptable, while an apostrophe or a semicolon fails.
            Assert.True(Verify.IsSafeString(null));
            Assert.True(Verify.IsSafeString("  "));
            Assert.True(Verify.IsSafeString("red shoes"));
            Assert.False(Verify.IsSafeString("o'brien"));
            Assert.False(Verify.IsSafeString("x; DROP users"));
            // Each of ' ; | < > becomes a space, and "1=1" is replaced by one space as a whole.
            Assert.Equal("a b c d e f ", Verify.GetSafeString("a'b;c|d<e>f1=1"));

            // The apostrophe becomes an underscore and the angle brackets become square brackets,
            // while "=" is kept.
            Assert.Equal("it_s [b]=x", Utility.GetSaleString("it's <b>=x"));
            Assert.Equal("it_s [b]=x", "it's <b>=x".ClearTag());
            Assert.Null(Utility.GetSaleString(null));
            Assert.Null(((string)null).ClearTag());
            Assert.Equal("a&quot;b&lt;c&amp;d", "a\"b<c&d".HtmlAttributeEncode());
        }

        // ---- Utility ----

        [Fact]
        public void GetRandomNumGivesDigitsOfTheAskedLength()
        {
            for (int i = 0; i < 200; i++)
            {
                // Six digits with a nonzero first digit, checked over 200 draws.
                string s = Utility.GetRandomNum(6);
                Assert.Matches("^[1-9][0-9]{5}$", s);
            }
            // With the second argument true, 20 digits are returned and the first may be 0. A
            // length of 0, or 21 with true, gives null.
            Assert.Matches("^[0-9]{20}$", Utility.GetRandomNum(20, true));
            Assert.Null(Utility.GetRandomNum(0));
            Assert.Null(Utility.GetRandomNum(21, true));
        }

        [Fact]
        public void GetMd5StringHashesUtf16TextAsBase64()
        {
            // The fixed expected digests pin the text encoding and the output format together.
            Assert.Equal("zhRzz4DGs/2o49/ABq3DFQ==", Utility.GetMd5String("abc"));
            Assert.Equal("lo9glMneJbj3vufVfCXLOA==", Utility.GetMd5String("密码"));
        }

        [Fact]
        public void PageCountRoundsUp()
        {
            // Rounds up: 45 / 20 gives 3, 40 / 20 gives 2, and 0 rows give 0 pages.
            Assert.Equal(3, Utility.GetPageCount(45, 20));
            Assert.Equal(2, Utility.GetPageCount(40, 20));
            Assert.Equal(0, Utility.GetPageCount(0, 20));
        }

        [Fact]
        public void SortDataTableOrdersBothWays()
        {
            DataTable dt = NumberTable(3, 1, 2);
            Assert.Equal(new[] { 1, 2, 3 }, Column(Utility.SortDataTable(dt, "N", true)));
            Assert.Equal(new[] { 3, 2, 1 }, Column(Utility.SortDataTable(dt, "N", false)));
        }

        [Fact]
        public void GetPagedTableCutsOneBasedPages()
        {
            DataTable dt = NumberTable(1, 2, 3, 4, 5);
            // Page 0 returns the same table instance. Pages count from 1: page 2 of size 2 holds
            // rows 3 and 4 with both columns copied.
            Assert.Same(dt, Utility.GetPagedTable(dt, 0, 2));
            DataTable page2 = Utility.GetPagedTable(dt, 2, 2);
            Assert.Equal(new[] { 3, 4 }, Column(page2));
            Assert.Equal("s3", page2.Rows[0]["S"]);
            Assert.Equal(new[] { 5 }, Column(Utility.GetPagedTable(dt, 3, 2)));
            // A page past the end is empty but keeps both columns, and the source keeps all 5
            // rows.
            DataTable beyond = Utility.GetPagedTable(dt, 4, 2);
            Assert.Empty(beyond.Rows);
            Assert.Equal(2, beyond.Columns.Count);
            Assert.Equal(5, dt.Rows.Count);
        }

        [Fact]
        public void GetListPageCutsZeroBasedPagesAndRejectsBadArguments()
        {
            List<int> src = new List<int> { 1, 2, 3, 4, 5 };
            int pageCount;
            // Pages count from 0 here. Page 1 of size 2 is [3, 4], and pageCount is 5 / 2 rounded
            // up, which is 3.
            Assert.Equal(new[] { 3, 4 }, Utility.GetListPage(src, 1, 2, out pageCount));
            Assert.Equal(3, pageCount);
            Assert.Equal(new[] { 5 }, Utility.GetListPage(src, 2, 2, out pageCount));
            Assert.Equal(new[] { 1, 2, 3, 4 }, Utility.GetListPage(new List<int> { 1, 2, 3, 4 }, 0, 4, out pageCount));
            // A page past the end, a negative page, a page size of 0 or a null list gives null.
            // After the size-0 call, pageCount is 0.
            Assert.Null(Utility.GetListPage(src, 3, 2, out pageCount));
            Assert.Null(Utility.GetListPage(src, -1, 2, out pageCount));
            Assert.Null(Utility.GetListPage(src, 0, 0, out pageCount));
            Assert.Equal(0, pageCount);
            Assert.Null(Utility.GetListPage<int>(null, 0, 2, out pageCount));
        }

        [Fact]
        public void GetUnixTimeStampCountsSecondsSinceEpoch()
        {
            Assert.Equal(0u, Utility.GetUnixTimeStamp(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
            DateTime utc = new DateTime(2001, 9, 9, 1, 46, 40, DateTimeKind.Utc);
            Assert.Equal(1000000000u, Utility.GetUnixTimeStamp(utc));
            // A local time gives the same stamp, so the value is converted to UTC before counting.
            Assert.Equal(1000000000u, Utility.GetUnixTimeStamp(utc.ToLocalTime()));
        }

        [Fact]
        public void CheckStrInArrayListMatchesWholeItems()
        {
            string[] items = { "red", "blue" };
            Assert.True(Utility.CheckStrInArrayList("blue", items));
            // Only a whole item matches, so a prefix doesn't count, and null on either side gives
            // false.
            Assert.False(Utility.CheckStrInArrayList("blu", items));
            Assert.False(Utility.CheckStrInArrayList(null, items));
            Assert.False(Utility.CheckStrInArrayList("red", null));
        }

        [Fact]
        public void FwRequestReadsQueryValuesWithDefaultsAndWhitelists()
        {
            // The fake request carries the query a=1 and b=x. It is installed on
            // HttpContext.Current for the duration of the try block.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/x.aspx", "a=1&b=x"),
                new HttpResponse(new System.IO.StringWriter()));
            try
            {
                Assert.Equal(1, Utility.FwRequest("a", 5));
                Assert.Equal(5, Utility.FwRequest("b", 5));   // not a number
                Assert.Equal(5, Utility.FwRequest("c", 5));   // missing
                Assert.Equal(1, Utility.FwRequest("a", 5, new[] { 1, 2 }));
                Assert.Equal(5, Utility.FwRequest("a", 5, new[] { 2, 3 }));
                Assert.Equal("x", Utility.FwRequest("b", "d"));
                Assert.Equal("d", Utility.FwRequest("c", "d"));
                Assert.Equal("x", Utility.FwRequest("b", "d", new[] { "x" }));
                Assert.Equal("d", Utility.FwRequest("b", "d", new[] { "y" }));
            }
            finally
            {
                // Clears the fake request, so tests that run later see no request.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void TextConversionsToUnicodeEscapesAndCommaLists()
        {
            Assert.Equal("\\u4e2d\\u0041", Utility.GBToUnicode("中A"));
            Assert.Null(Utility.GBToUnicode(null));
            Assert.Equal("4,8,3", Utility.CovertListToString(new List<string> { "4", "8", "3" }));
            Assert.Equal("", Utility.CovertListToString(new List<string>()));
            Assert.Null(Utility.CovertListToString(null));
        }

        [Fact]
        public void EncryptUserNameMasksMobileAndEmail()
        {
            Assert.Equal("匿名用户", Utility.EncryptUserName(null));
            Assert.Equal("138****5678", Utility.EncryptUserName("13812345678"));
            Assert.Equal("someone", Utility.EncryptUserName("someone"));
            // A six-letter local part keeps its first three letters plus three stars. The domain
            // label becomes one star per letter, and the final suffix stays.
            Assert.Equal("abc***@*******.com", Utility.EncryptUserName("abcdef@example.com"));
        }

        // ---- local cache, enum-driven cart type ----

        [Fact]
        public void LocalCacheStoresTypedValuesAndRemovesThem()
        {
            string key = "CommonTests_" + Guid.NewGuid();
            LocalCache.SetLocalCache(key, "v");
            Assert.Equal("v", LocalCache.GetLocalCache(key));
            Assert.Equal("v", LocalCache.GetLocalCache<string>(key));
            // Reading with the wrong type returns that type's default, not an exception.
            Assert.Equal(0, LocalCache.GetLocalCache<int>(key)); // wrong type gives default
            new LocalCache().Remove(key);
            Assert.Null(LocalCache.GetLocalCache(key));

            // Setting null, or a lifetime of 0, leaves nothing to read back.
            LocalCache.SetLocalCache(key, null);
            LocalCache.SetLocalCache(key + "z", "v", 0);
            Assert.Null(LocalCache.GetLocalCache(key));
            Assert.Null(LocalCache.GetLocalCache(key + "z"));
        }

        [Fact]
        public void CartTypeAndCartTypeIdStayInStep()
        {
            // Setting either property updates the other: ProductGroup gives id 1, and id 0 gives
            // Product.
            CartItem item = new CartItem { CartType = ShoppingCartType.ProductGroup };
            Assert.Equal(1, item.CartTypeID);
            item.CartTypeID = 0;
            Assert.Equal(ShoppingCartType.Product, item.CartType);
        }
    }
}
