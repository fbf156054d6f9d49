/*
 * Static list of altars that add and remove themselves, searched by the branch of each altar's
 * quest id.
 */
using System.Collections.Generic;
using UnityEngine;
namespace ZaltaTia.Seasons
{
    public static class AltarManager
    {
        static readonly List<Altar> altars = new List<Altar>();
        public static void register(Altar _altar)
        {
            altars.addOnce(_altar);
        }

        public static void unregister(Altar _altar)
        {
            altars.Remove(_altar);
        }

        public static Altar getAltar(BranchId _branchId)
        {
            // Linear scan where the first match in registration order wins; null when no altar
            // matches.
            foreach (var a in altars)
            {
                if(a.questId.branch == _branchId)
                {
                    return a;
                }
            }
            return null;
        }
    }
}
