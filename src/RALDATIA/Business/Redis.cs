/*
 * Wraps StackExchange.Redis for named cache stores. Each call turns the store name into a shared
 * connection, created on first use, and runs one command on that connection's default database.
 * Hash values pass through Pack on write and Unpack on read, so they come back as the same .NET
 * type through BinaryFormatter. Counters, sorted-set members and key commands use plain Redis
 * values. A hash field written by anything other than this class cannot be unpacked. Both
 * sorted-set range reads use SortOrder to turn an order string into a direction.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using RALDATIA.Common;
using StackExchange.Redis;

namespace RALDATIA.Business
{
    /// <summary>
    /// Redis 缓存操作类。第一个参数是缓存库："SESSION"(访客会话)或"TEMP"(临时数据)。
    /// 每个库的连接串取自 appSettings 中的 "Redis.SESSION"/"Redis.TEMP"
    /// (StackExchange.Redis 格式，如 127.0.0.1:6379,defaultDatabase=1)，缺省为 WebCfg 的地址。
    /// Hash 中的值连同其类型一起保存，取出时还是原来的类型(int、DateTime、decimal、DataTable...)。
    /// </summary>
    public class Redis
    {
        /// <summary>
        /// Keyed by store name, so only one multiplexer per store is kept and every later call
        /// reuses it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ConnectionMultiplexer> servers = new ConcurrentDictionary<string, ConnectionMultiplexer>();

        private static IDatabase GetDb(string server)
        {
            // The connection string is read from appSettings under "Redis." + server. When that
            // key is missing, WebCfg's server and port are joined as "host:port". If Connect
            // throws, nothing is stored, so the next call tries to connect again.
            ConnectionMultiplexer conn = servers.GetOrAdd(server, s =>
                ConnectionMultiplexer.Connect(ConfigurationManager.AppSettings["Redis." + s] ?? WebCfg.RedisServer + ":" + WebCfg.RedisPort));
            // With no argument, GetDatabase uses the defaultDatabase set in the connection string,
            // or database 0.
            return conn.GetDatabase();
        }

        /// <summary>
        /// A null value is stored as DBNull.Value, so the hash field still exists and Unpack turns
        /// it back into null. A value whose type is not serializable makes Serialize throw.
        /// </summary>
        private static RedisValue Pack(object value)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, value ?? DBNull.Value);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// A missing field and a field stored as null both come back as null, so a caller cannot
        /// tell them apart.
        /// </summary>
        private static object Unpack(RedisValue value)
        {
            if (value.IsNull) return null;
            using (MemoryStream ms = new MemoryStream((byte[])value))
            {
                object o = new BinaryFormatter().Deserialize(ms);
                return o is DBNull ? null : o;
            }
        }

        public static bool Exists(string server, string key)
        {
            return GetDb(server).KeyExists(key);
        }

        public static bool Remove(string server, string key)
        {
            return GetDb(server).KeyDelete(key);
        }

        /// <summary>
        /// Counts on a plain string key, not a hash field, so the value is never packed. On a
        /// missing key the count starts from 0, so the first call returns 1.
        /// </summary>
        public static long Increment(string server, string key)
        {
            return GetDb(server).StringIncrement(key);
        }

        /// <summary>
        /// Returns false when the key does not exist, so the key has to be written before its
        /// expiry is set.
        /// </summary>
        public static bool ExpireKey(string server, string key, TimeSpan expireIn)
        {
            return GetDb(server).KeyExpire(key, expireIn);
        }

        public static object GetValueFromHash(string server, string hashId, string key)
        {
            return Unpack(GetDb(server).HashGet(hashId, key));
        }

        /// <summary>
        /// 取 Hash 中的值，不存在时为类型的默认值
        /// </summary>
        public static T GetValueFromHash<T>(string server, string hashId, string key)
        {
            object o = GetValueFromHash(server, hashId, key);
            // The cast needs T to match the stored type exactly. A missing field gives default(T),
            // e.g. 0 for int. An int stored and read as long throws InvalidCastException.
            return o == null ? default(T) : (T)o;
        }

        public static bool SetEntryInHash(string server, string hashId, string key, object value)
        {
            // HashSet overwrites any existing field, and the method returns true whether the field
            // was new or replaced.
            GetDb(server).HashSet(hashId, key, Pack(value));
            return true;
        }

        public static void SetRangeInHash(string server, string hashId, Hashtable table)
        {
            // Keys are turned into strings with ToString, so the keys 1 and "1" land on the same
            // field and only one of their values is kept.
            HashEntry[] entries = table.Cast<DictionaryEntry>()
                .Select(e => new HashEntry(e.Key.ToString(), Pack(e.Value))).ToArray();
            GetDb(server).HashSet(hashId, entries);
        }

        /// <summary>
        /// 取整个 Hash，不存在时为空表
        /// </summary>
        public static Hashtable GetAllValueFromHash(string server, string hashId)
        {
            Hashtable table = new Hashtable();
            // HashGetAll on a missing key yields no entries, so the result is an empty table,
            // never null.
            foreach (HashEntry e in GetDb(server).HashGetAll(hashId))
            {
                // Field names always come back as strings, whatever key type was used when they
                // were written.
                table[(string)e.Name] = Unpack(e.Value);
            }
            return table;
        }

        /// <summary>
        /// 取 Hash 中指定的各项，只含存在的项
        /// </summary>
        public static Hashtable GetAllEntriesFromHash(string server, string hashId, string[] keys)
        {
            Hashtable table = new Hashtable();
            // A single HMGET covers all the keys, and Redis returns the values in key order, so
            // values[i] belongs to keys[i].
            RedisValue[] values = GetDb(server).HashGet(hashId, keys.Select(k => (RedisValue)k).ToArray());
            for (int i = 0; i < keys.Length; i++)
            {
                // A field that does not exist is left out of the table. A field stored as null is
                // included with a null value.
                if (!values[i].IsNull) table[keys[i]] = Unpack(values[i]);
            }
            return table;
        }

        public static bool DeleteEntryFromHash(string server, string hashId, string key)
        {
            return GetDb(server).HashDelete(hashId, key);
        }

        public static long DeleteEntryFromHash(string server, string hashId, string[] keys)
        {
            // Returns how many of the given fields were actually removed, so fields that did not
            // exist are not counted.
            return GetDb(server).HashDelete(hashId, keys.Select(k => (RedisValue)k).ToArray());
        }

        public static bool AddItemToSortedSet(string server, string setId, string value, double score)
        {
            // Returns true only when the member is new. Changing the score of an existing member
            // returns false.
            return GetDb(server).SortedSetAdd(setId, value, score);
        }

        /// <summary>
        /// 按名次删除有序集合中的项(负数从末尾数起)
        /// </summary>
        public static long RemoveRangeFromSortedSet(string server, string setId, int minRank, int maxRank)
        {
            // Both ranks are inclusive and counted from the lowest score. Example: 0 and -2 remove
            // every item except the one with the highest score.
            return GetDb(server).SortedSetRemoveRangeByRank(setId, minRank, maxRank);
        }

        public static int GetSortedSetCount(string server, string setId)
        {
            // SortedSetLength returns a long, which is narrowed to int here.
            return (int)GetDb(server).SortedSetLength(setId);
        }

        public static List<string> GetRangeFromList(string server, string setId, int fromRank, int toRank)
        {
            return GetRangeFromList(server, setId, fromRank, toRank, "ASC");
        }

        /// <summary>
        /// 按名次取有序集合中的项，order 为 "DESC" 时分数从高到低
        /// </summary>
        public static List<string> GetRangeFromList(string server, string setId, int fromRank, int toRank, string order)
        {
            // Ranks are zero-based and inclusive: 0 to 9 gives the first ten items, and 0 to -1
            // gives the whole set. Each member is converted to a string.
            return GetDb(server).SortedSetRangeByRank(setId, fromRank, toRank, SortOrder(order)).Select(v => (string)v).ToList();
        }

        /// <summary>
        /// 按分数区间取有序集合中的项
        /// </summary>
        public static List<string> GetRangeFromListWithScore(string server, string setId, double fromScore, double toScore, string order)
        {
            // Exclude.None keeps both score bounds in the range.
            return GetDb(server).SortedSetRangeByScore(setId, fromScore, toScore, Exclude.None, SortOrder(order)).Select(v => (string)v).ToList();
        }

        private static StackExchange.Redis.Order SortOrder(string order)
        {
            // Any value other than "DESC" in some letter case, including null, means ascending.
            return "DESC".Equals(order, StringComparison.OrdinalIgnoreCase) ? StackExchange.Redis.Order.Descending : StackExchange.Redis.Order.Ascending;
        }
    }
}
