using System.Collections.Generic;

namespace MELLAFEN
{ 
    public class CreatureGroupInfo : DroppableInfo
    {
        //group may consist of multiple creatures, used for pooling generation
        public List<string> creatures = new List<string>();
    }
}
