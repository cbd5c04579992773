// Stands in for the SphinxSearchApi.SphinxClient class of the Sphinx search client library, which no
// package registry serves. It holds only the members the shop calls (the constructor, SetLimits and
// Query, see Business/ProductSearchV2.cs and Business/RALDATIA.Business.ProductSearch.cs) and speaks
// searchd's binary API (protocol 1, SEARCH command v.1.25) to fill the existing SphinxResult,
// SphinxMatch and SphinxWordInfo classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SphinxSearchApi
{
    /// <summary>
    /// A searchd client for one plain keyword query at a time: every word must match (match mode
    /// ALL, sorted by relevance). Query returns null when the server cannot be reached or answers
    /// with an error.
    /// </summary>
    public class SphinxClient
    {
        private const int SEARCHD_PROTO = 1;
        private const int SEARCHD_COMMAND_SEARCH = 0;
        private const int VER_COMMAND_SEARCH = 0x119;

        private const int SEARCHD_OK = 0;
        private const int SEARCHD_WARNING = 3;

        private const int SPH_MATCH_ALL = 0;
        private const int SPH_RANK_PROXIMITY_BM25 = 0;
        private const int SPH_SORT_RELEVANCE = 0;
        private const int SPH_GROUPBY_ATTR = 4;

        private const int SPH_ATTR_BIGINT = 6;
        private const int SPH_ATTR_FLOAT = 5;
        private const int SPH_ATTR_MULTI = 0x40000001;
        private const int SPH_ATTR_MULTI64 = 0x40000002;

        /// <summary>
        /// Connect, send and receive each wait at most this long, in milliseconds.
        /// </summary>
        private const int TIMEOUT_MS = 5000;

        private string host;
        private int port;
        private int offset = 0;
        private int limit = 20;
        private int maxMatches = 1000;

        public SphinxClient(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        /// <summary>
        /// Sets which matches are returned: from offset, at most limit of them, out of at most
        /// maxMatches kept by the server.
        /// </summary>
        public void SetLimits(int offset, int limit, int maxMatches)
        {
            this.offset = offset;
            this.limit = limit;
            this.maxMatches = maxMatches;
        }

        /// <summary>
        /// Runs query against index ("*" for every local index). Returns null on any failure: the
        /// server down or not answering, a malformed reply, or an error status from searchd.
        /// </summary>
        public SphinxResult Query(string query, string index)
        {
            try
            {
                byte[] reply = Send(BuildSearchRequest(query ?? "", index ?? "*"));
                if (reply == null)
                    return null;
                return ParseSearchReply(reply);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #region 请求
        private byte[] BuildSearchRequest(string query, string index)
        {
            MemoryStream body = new MemoryStream();
            WriteInt(body, 0);                  // master version: 0 for a client
            WriteInt(body, 1);                  // number of queries
            WriteInt(body, offset);
            WriteInt(body, limit);
            WriteInt(body, SPH_MATCH_ALL);
            WriteInt(body, SPH_RANK_PROXIMITY_BM25);
            WriteInt(body, SPH_SORT_RELEVANCE);
            WriteString(body, "");              // sort by
            WriteString(body, query);
            WriteInt(body, 0);                  // field weights (old style)
            WriteString(body, index);
            WriteInt(body, 1);                  // id range is 64-bit
            WriteLong(body, 0);                 // min id
            WriteLong(body, 0);                 // max id: 0 = no limit
            WriteInt(body, 0);                  // filters
            WriteInt(body, SPH_GROUPBY_ATTR);
            WriteString(body, "");              // group by
            WriteInt(body, maxMatches);
            WriteString(body, "@group desc");   // group sort
            WriteInt(body, 0);                  // cutoff
            WriteInt(body, 0);                  // retry count
            WriteInt(body, 0);                  // retry delay
            WriteString(body, "");              // group distinct
            WriteInt(body, 0);                  // geo anchor
            WriteInt(body, 0);                  // index weights
            WriteInt(body, 0);                  // max query time
            WriteInt(body, 0);                  // field weights
            WriteString(body, "");              // comment
            WriteInt(body, 0);                  // attribute overrides
            WriteString(body, "*");             // select list

            byte[] data = body.ToArray();
            MemoryStream req = new MemoryStream();
            WriteShort(req, SEARCHD_COMMAND_SEARCH);
            WriteShort(req, VER_COMMAND_SEARCH);
            WriteInt(req, data.Length);
            req.Write(data, 0, data.Length);
            return req.ToArray();
        }

        /// <summary>
        /// Connects, exchanges protocol versions, sends the request and returns the reply body, or
        /// null when the reply header carries an error or retry status.
        /// </summary>
        private byte[] Send(byte[] request)
        {
            using (TcpClient client = new TcpClient())
            {
                IAsyncResult ar = client.BeginConnect(host, port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(TIMEOUT_MS))
                    return null;
                client.EndConnect(ar);
                client.ReceiveTimeout = TIMEOUT_MS;
                client.SendTimeout = TIMEOUT_MS;

                NetworkStream stream = client.GetStream();
                byte[] ver = ReadExactly(stream, 4);
                if (ToInt(ver, 0) < 1)
                    return null;

                MemoryStream hello = new MemoryStream();
                WriteInt(hello, SEARCHD_PROTO);
                hello.Write(request, 0, request.Length);
                byte[] outData = hello.ToArray();
                stream.Write(outData, 0, outData.Length);

                byte[] header = ReadExactly(stream, 8);
                int status = (header[0] << 8) | header[1];
                int length = ToInt(header, 4);
                if (length <= 0 || length > 64 * 1024 * 1024)
                    return null;
                byte[] reply = ReadExactly(stream, length);

                // a whole-request failure (bad version, malformed request) carries only a message
                if (status != SEARCHD_OK)
                    return null;
                return reply;
            }
        }
        #endregion

        #region 应答
        private SphinxResult ParseSearchReply(byte[] reply)
        {
            int pos = 0;
            SphinxResult result = new SphinxResult();

            int status = ReadInt(reply, ref pos);
            result.setStatus(status);
            if (status != SEARCHD_OK)
            {
                string message = ReadString(reply, ref pos);
                if (status == SEARCHD_WARNING)
                    result.warning = message;
                else
                    return null;    // SEARCHD_ERROR, SEARCHD_RETRY
            }

            int fieldCount = ReadInt(reply, ref pos);
            result.fields = new string[fieldCount];
            for (int i = 0; i < fieldCount; i++)
                result.fields[i] = ReadString(reply, ref pos);

            int attrCount = ReadInt(reply, ref pos);
            result.attrNames = new string[attrCount];
            result.attrTypes = new int[attrCount];
            for (int i = 0; i < attrCount; i++)
            {
                result.attrNames[i] = ReadString(reply, ref pos);
                result.attrTypes[i] = ReadInt(reply, ref pos);
            }

            int count = ReadInt(reply, ref pos);
            bool id64 = ReadInt(reply, ref pos) != 0;
            result.matches = new SphinxMatch[count];
            for (int i = 0; i < count; i++)
            {
                long docId = id64 ? ReadLong(reply, ref pos) : (uint)ReadInt(reply, ref pos);
                int weight = ReadInt(reply, ref pos);
                SphinxMatch match = new SphinxMatch(docId, weight);
                for (int j = 0; j < attrCount; j++)
                    match.attrValues.Add(ReadAttr(reply, ref pos, result.attrTypes[j]));
                result.matches[i] = match;
            }

            result.total = ReadInt(reply, ref pos);
            result.totalFound = ReadInt(reply, ref pos);
            result.time = ReadInt(reply, ref pos) / 1000.0f;

            int wordCount = ReadInt(reply, ref pos);
            result.words = new SphinxWordInfo[wordCount];
            for (int i = 0; i < wordCount; i++)
            {
                string word = ReadString(reply, ref pos);
                long docs = (uint)ReadInt(reply, ref pos);
                long hits = (uint)ReadInt(reply, ref pos);
                result.words[i] = new SphinxWordInfo(word, docs, hits);
            }
            return result;
        }

        /// <summary>
        /// One attribute value as this command version sends it: a long for a bigint, a float, an
        /// array for a multi-value attribute, an int for the rest (strings come as an empty 0).
        /// </summary>
        private static object ReadAttr(byte[] buf, ref int pos, int type)
        {
            if (type == SPH_ATTR_BIGINT)
                return ReadLong(buf, ref pos);
            if (type == SPH_ATTR_FLOAT)
            {
                byte[] f = new byte[4];
                Array.Copy(buf, pos, f, 0, 4);
                pos += 4;
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(f);
                return BitConverter.ToSingle(f, 0);
            }
            if (type == SPH_ATTR_MULTI || type == SPH_ATTR_MULTI64)
            {
                int n = ReadInt(buf, ref pos);
                List<long> values = new List<long>();
                if (type == SPH_ATTR_MULTI64)
                {
                    for (int k = 0; k < n; k += 2)
                        values.Add(ReadLong(buf, ref pos));
                }
                else
                {
                    for (int k = 0; k < n; k++)
                        values.Add((uint)ReadInt(buf, ref pos));
                }
                return values.ToArray();
            }
            return ReadInt(buf, ref pos);
        }
        #endregion

        #region 网络字节序
        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buf = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buf, read, count - read);
                if (n <= 0)
                    throw new IOException("searchd closed the connection");
                read += n;
            }
            return buf;
        }

        private static int ToInt(byte[] buf, int pos)
        {
            return (buf[pos] << 24) | (buf[pos + 1] << 16) | (buf[pos + 2] << 8) | buf[pos + 3];
        }

        private static int ReadInt(byte[] buf, ref int pos)
        {
            int value = ToInt(buf, pos);
            pos += 4;
            return value;
        }

        private static long ReadLong(byte[] buf, ref int pos)
        {
            long hi = (uint)ReadInt(buf, ref pos);
            long lo = (uint)ReadInt(buf, ref pos);
            return (hi << 32) | lo;
        }

        private static string ReadString(byte[] buf, ref int pos)
        {
            int len = ReadInt(buf, ref pos);
            string value = Encoding.UTF8.GetString(buf, pos, len);
            pos += len;
            return value;
        }

        private static void WriteShort(Stream s, int value)
        {
            s.WriteByte((byte)(value >> 8));
            s.WriteByte((byte)value);
        }

        private static void WriteInt(Stream s, int value)
        {
            s.WriteByte((byte)(value >> 24));
            s.WriteByte((byte)(value >> 16));
            s.WriteByte((byte)(value >> 8));
            s.WriteByte((byte)value);
        }

        private static void WriteLong(Stream s, long value)
        {
            WriteInt(s, (int)(value >> 32));
            WriteInt(s, (int)value);
        }

        private static void WriteString(Stream s, string value)
        {
            byte[] data = Encoding.UTF8.GetBytes(value);
            WriteInt(s, data.Length);
            s.Write(data, 0, data.Length);
        }
        #endregion
    }
}
