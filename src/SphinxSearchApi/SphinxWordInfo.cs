/*
 * Holds one word together with its docs and hits counts, all set by the constructor.
 */
namespace SphinxSearchApi
{
    public class SphinxWordInfo
    {
        public long docs, hits;
        public string word;
        public SphinxWordInfo(string word, long docs, long hits)
        {
            this.word = word;
            this.docs = docs;
            this.hits = hits;
        }
    }

}
