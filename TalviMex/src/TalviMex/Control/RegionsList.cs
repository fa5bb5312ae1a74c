/*
 * Holds regions in a List and sets each region's changeModyfied flag when it is added through this
 * class's own Add.
 */
#region Using Directives
using System.Collections.Generic;

using TalviMex.Manager;
#endregion

namespace TalviMex.Control { 
    public class RegionsList : List<RegionBase> {

        public RegionsList(): base() {
        }

        /// <summary>
        /// This Add hides List.Add rather than overriding it, so adds through a
        /// List&lt;RegionBase&gt; reference, AddRange or Insert leave the flag unset.
        /// </summary>
        public void Add(RegionBase region) {
            region.changeModyfied = true;
            base.Add(region);
        }
    }
}
