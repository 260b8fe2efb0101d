/*
 * Per-session state: the IDs of collected PuffleO entities, cleared by EndRing.
 */
using System.Collections.Generic;
using Monocle;

namespace Celeste.Mod.dravevik;

    public class dravevikModuleSession : EverestModuleSession
    {
        public List<int> collectedRings = new ();
    }
