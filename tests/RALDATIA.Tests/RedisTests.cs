/*
 * Checks the parts of the shop that keep state in Redis: visitor sessions tied to a cookie, expiry
 * in the session store, recently viewed and recently bought lists, remembered checkout choices,
 * and the wrapper's hashes, sorted sets, counters and key expiry. Most tests use fresh GUID keys
 * or a random user number; the ticker test clears its shared list first. Some tests sleep past a
 * short expiry to see a value vanish, so they depend on real time.
 */
using System;
using System.Collections;
using System.Data;
using RALDATIA.Business;
using RALDATIA.Common;
using RALDATIA.Model;
using RALDATIA.User;
using Xunit;

namespace RALDATIA.Tests
{
    /// <summary>
    /// Parts of the shop that keep their state in Redis (redis-server on 127.0.0.1, stores from App.config).
    /// </summary>
    public class RedisTests
    {
        [Fact]
        public void VisitorSessionIsKeptAcrossRequestsByItsCookie()
        {
            // The query string carries source=mail, and new Session(true) issues an id that the
            // response carries in the session_id cookie.
            var first = Web.Request("source=mail");
            Session session = new Session(true);
            Assert.Equal(session.SessionID, first.Response.Cookies["session_id"].Value);
            DataTable cart = new DataTable();
            cart.Columns.Add("ITEM_ID", typeof(string));
            cart.Rows.Add("1000001");
            session.SetSession("COUNT", 3);
            session.SetSession("WHEN", new DateTime(2026, 1, 2));
            session.SetSession("CART", cart);
            // This value expires after 300 ms; the sleep of 400 ms below outlasts it.
            session.SetSession("GONE", "x", DateTime.Now.AddMilliseconds(300));

            // The next request sends the first one's cookies back, so the new Session finds the
            // same id and the source recorded with it.
            Web.NextRequest(first);
            Session again = new Session(true);
            Assert.Equal(session.SessionID, again.SessionID);
            Assert.Equal("mail", again.Source);
            Assert.Equal(3, again.GetSession<int>("COUNT"));
            Assert.Equal(new DateTime(2026, 1, 2), again.GetSession<DateTime>("WHEN"));
            Assert.Equal("1000001", again.GetSession<DataTable>("CART").Rows[0][0]);
            // Compared by day only, as the exact access time differs by the time taken.
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), DateTime.Parse(again.GetLastAccessTime()).ToString("yyyy-MM-dd"));
            again.RemoveSession("COUNT");
            // A removed int reads back as its default, 0.
            Assert.Equal(0, again.GetSession<int>("COUNT"));
            System.Threading.Thread.Sleep(400);
            Assert.Null(again.GetSession("GONE"));

            // A request without the cookie starts a new session.
            Web.Request();
            Assert.NotEqual(session.SessionID, new Session(true).SessionID);
        }

        [Fact]
        public void SessionExpireTimeAppliesToTheSessionStore()
        {
            string id = Guid.NewGuid().ToString("N");
            SessionOP.SetSession(id, "K", "v");
            // Setting an expiry succeeds for an existing field and returns false for a missing
            // one.
            Assert.True(SessionOP.SetSessionExpireTime(id, "K", TimeSpan.FromMilliseconds(200)));
            Assert.Equal("v", SessionOP.GetSession(id, "K"));
            System.Threading.Thread.Sleep(300);
            Assert.Null(SessionOP.GetSession(id, "K"));
            Assert.False(SessionOP.SetSessionExpireTime(id, "MISSING", TimeSpan.FromMinutes(1)));
        }

        [Fact]
        public void RecentlyViewedListsNewestFirst()
        {
            string sid = Guid.NewGuid().ToString("N");
            UserLog.SetUserHistory(sid, "1000001");
            // The pause keeps the two views more than a second apart, so the newer one is listed
            // first.
            System.Threading.Thread.Sleep(1100);
            UserLog.SetUserHistory(sid, "1000002");
            Assert.Equal(new[] { "1000002", "1000001" }, UserLog.GetUserHistory(sid));
            // A null session id yields null, not an empty list.
            Assert.Null(UserLog.GetUserHistory(null));
        }

        [Fact]
        public void RecentlyBoughtTickerSkipsExcludedProducts()
        {
            Redis.Remove("SESSION", "SYS_BUY_LOG_LIST");
            DataTable cart = new DataTable();
            cart.Columns.Add("ITEM_VALUE", typeof(string));
            cart.Rows.Add("1000007");
            cart.Rows.Add("1000418");
            // The log reads ITEM_VALUE from each cart row; 1000418 is one of the products
            // GetUserBuyLog skips.
            SysLog.SetUserBuyLog(cart);
            Assert.Equal(new[] { "1000007" }, SysLog.GetUserBuyLog());
        }

        [Fact]
        public void CheckoutChoicesAreRememberedPerUser()
        {
            int user = new Random().Next(100000, 900000);
            // For a user with nothing stored, the address is null and the pay type defaults to
            // "01".
            Assert.Null(OrderCache.GetDefaultAddress(user, false));
            Assert.Equal("01", OrderCache.GetOrderPayType(user).PayType);

            OrderCache.SetDefaultAddress(user, new AddressInfo { Address = "长安街1号", ProvinceID = 1, CityID = 2, AreaID = 3, Consignee = "张三" });
            OrderCache.SetOrderPayType(user, new OrderPayType { PayType = "02" });
            OrderCache.SetCoupon(user, "C1", "P1");
            OrderCache.SetGiftCard(user, "G1", "");
            AddressInfo address = OrderCache.GetDefaultAddress(user, false);
            Assert.Equal("长安街1号", address.Address);
            Assert.Equal(2, address.CityID);
            // Fields that were not set come back as empty strings, and DeliverTime keeps its
            // default "01" when only PayType is saved.
            Assert.Equal("", address.Mobile);
            Assert.Equal("02", OrderCache.GetOrderPayType(user).PayType);
            Assert.Equal("01", OrderCache.GetOrderPayType(user).DeliverTime);
            // The array holds the coupon pair, then the gift-card pair; the gift card saved with
            // an empty second value reads as null for both.
            Assert.Equal(new[] { "C1", "P1", null, null }, OrderCache.GetGiftCardAndCoupon(user));
            Assert.Equal("C1", OrderCache.GetOrderCatchItem<string>(user, "COUPON_ID"));

            OrderCache.SetGiftCard(user, "G1", "GP");
            // ClearCoupon blanks only the coupon pair, and ClearCouponAndGiftCard blanks all four
            // entries.
            OrderCache.ClearCoupon(user);
            Assert.Equal(new[] { "", "", "G1", "GP" }, OrderCache.GetGiftCardAndCoupon(user));
            OrderCache.ClearCouponAndGiftCard(user);
            Assert.Equal(new[] { "", "", "", "" }, OrderCache.GetGiftCardAndCoupon(user));
        }

        [Fact]
        public void HashesKeepTheirValueTypes()
        {
            string key = "T_" + Guid.NewGuid().ToString("N");
            // A missing hash yields empty collections and the default 0.
            Assert.Empty(Redis.GetAllValueFromHash("TEMP", key));
            Assert.Empty(Redis.GetAllEntriesFromHash("TEMP", key, new[] { "A" }));
            Assert.Equal(0, Redis.GetValueFromHash<int>("TEMP", key, "A"));

            // Each type in the hash (int, uint, decimal, string, DateTime) comes back as an equal
            // value of the same type.
            Hashtable ht = new Hashtable { { "I", 5 }, { "U", 7u }, { "M", 1.25m }, { "S", "文字" }, { "D", new DateTime(2026, 3, 4, 5, 6, 7) } };
            Redis.SetRangeInHash("TEMP", key, ht);
            Hashtable back = Redis.GetAllValueFromHash("TEMP", key);
            foreach (DictionaryEntry e in ht) Assert.Equal(e.Value, back[e.Key]);
            Assert.Equal(2, Redis.GetAllEntriesFromHash("TEMP", key, new[] { "I", "S", "X" }).Count);
            Redis.DeleteEntryFromHash("TEMP", key, new[] { "I", "U" });
            Assert.Null(Redis.GetValueFromHash("TEMP", key, "I"));
        }

        [Fact]
        public void SortedSetsAreReadByRankAndTrimmed()
        {
            string key = "Z_" + Guid.NewGuid().ToString("N");
            for (int i = 0; i < 60; i++) Redis.AddItemToSortedSet("TEMP", key, "p" + i, i);
            // Reads are by rank: ranks 0 to 1 in descending order give p59 and p58, and ranks 3 to
            // 4 in ascending order give p3 and p4.
            Assert.Equal(new[] { "p59", "p58" }, Redis.GetRangeFromList("TEMP", key, 0, 1, "DESC"));
            Assert.Equal(new[] { "p3", "p4" }, Redis.GetRangeFromListWithScore("TEMP", key, 3, 4, "ASC"));
            // With 60 members, rank −50 is rank 10, so ranks 0 to 10 go (p0 to p10), leaving 49
            // with p11 lowest.
            Redis.RemoveRangeFromSortedSet("TEMP", key, 0, -50);
            Assert.Equal(49, Redis.GetSortedSetCount("TEMP", key));
            Assert.Equal("p11", Redis.GetRangeFromList("TEMP", key, 0, 0)[0]);
        }

        [Fact]
        public void KeysExpire()
        {
            string key = "E_" + Guid.NewGuid().ToString("N");
            // Increment starts a missing key at 1.
            Assert.Equal(1, Redis.Increment("TEMP", key));
            Assert.Equal(2, Redis.Increment("TEMP", key));
            // The key still exists right after ExpireKey and is gone once the sleep outlasts the
            // 200 ms.
            Redis.ExpireKey("TEMP", key, TimeSpan.FromMilliseconds(200));
            Assert.True(Redis.Exists("TEMP", key));
            System.Threading.Thread.Sleep(400);
            Assert.False(Redis.Exists("TEMP", key));
        }
    }
}
