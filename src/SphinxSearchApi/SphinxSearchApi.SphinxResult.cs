/*
 * Holds the outcome of a Sphinx search: timing, counts, attribute and field names, matches, word
 * statistics, and error and warning text.
 */
namespace SphinxSearchApi
{
    public class SphinxResult
    {
        public float time = 0;
        public int total = 0;
        public int totalFound = 0;
        public string[] attrNames = { };
        public int[] attrTypes = { };
        public string error = null;
        public string[] fields = { };
        public SphinxMatch[] matches = { };
        /// <summary>
        /// Starts at -1 and can be set only from inside this assembly.
        /// </summary>
        int status = -1;
        public string warning = null;
        public SphinxWordInfo[] words = { };

        public int getStatus()
        {
            return status;
        }
        internal void setStatus(int status)
        {
            this.status = status;
        }
    }
}
