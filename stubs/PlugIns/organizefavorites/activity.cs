// Stand-in for the compiled favourites activity: the program loads the assembly named after the
// activity (organizefavorites) and creates its "organizefavorites.activity" type, whose screens
// come from metadata, iEDK\<segment>\SECURITY\Web\organizefavorites_<ilbo>.xml.
using System;
using Norvano.VW.RT.Web.Core;

namespace organizefavorites
{
    [Serializable]
    public class activity : CActivity
    {
        public activity() : base("SECURITY", "organizefavorites", 2)
        {
        }
    }
}
