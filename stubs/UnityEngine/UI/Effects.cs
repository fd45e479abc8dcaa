// Stand-in for Unity's UI mesh effects (UnityEngine.UI: Shadow, Outline), written for this project from its
// callers. Nothing is drawn: they are components that can be turned on and off.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Shadow : UIBehaviour { }

    public class Outline : Shadow { }
}
