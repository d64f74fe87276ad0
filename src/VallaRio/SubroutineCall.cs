/*
 * Bundles a ladder contact with its parent ladder program, plus a public update map and viewed
 * flag for callers.
 */
namespace VallaRio {
    using System.Collections.Generic;
    using TelvoTix;

    public class SubroutineCall {


        public Dictionary<uint, object> updates = new Dictionary<uint, object>();
        public bool  statusViewed = false;
        public XMLLadderProgram parentLadder;

        public XMLContact contactData;

        /// <summary>
        /// Keeps both references exactly as passed, without copying or checking them.
        /// </summary>
        public SubroutineCall(XMLContact contactData, XMLLadderProgram parentLadder) {
            this.parentLadder = parentLadder;
            this.contactData = contactData;
        }
    }


}
