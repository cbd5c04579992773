/*
 * Holds one search hit: document ID, weight and an initially empty list of attribute values.
 */
using System.Collections;

namespace SphinxSearchApi {
	public class SphinxMatch {
		
		public long      docId;
		public int       weight;
		public ArrayList attrValues;
		
		public SphinxMatch(long docId, int weight) {
			this.docId = docId;
			this.weight = weight;
			this.attrValues = new ArrayList();
		}

    }
}
