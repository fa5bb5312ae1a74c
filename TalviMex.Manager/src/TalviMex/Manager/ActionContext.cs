using System.Collections.Generic;

namespace TalviMex.Manager
{
    /// <summary>
    /// What an action (an evaluation, opening or saving a file) works in: the fraction mode of
    /// numeric results and the assemblies (plugins) the action came to depend on.
    /// </summary>
    public class ActionContext
    {
        private FractionsType fractionsTypeNumeric;
        private List<AssemblyInfo> dependences;

        public ActionContext()
        {
            fractionsTypeNumeric = GlobalParams.FractionsTypeNumeric;
            dependences = new List<AssemblyInfo>();
        }

        /// <summary>Gets or sets how numeric results are written: as decimals or as fractions.</summary>
        public FractionsType FractionsTypeNumeric
        {
            get { return fractionsTypeNumeric; }
            set { fractionsTypeNumeric = value; }
        }

        /// <summary>Gets the assemblies the action used; each is listed once.</summary>
        public List<AssemblyInfo> Dependences
        {
            get { return dependences; }
        }

        /// <summary>Records that the action used the given assembly.</summary>
        public void AddDependence(AssemblyInfo value)
        {
            if (value != null && !dependences.Contains(value))
                dependences.Add(value);
        }
    }
}
