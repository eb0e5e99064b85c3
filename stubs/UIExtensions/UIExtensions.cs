// Stand-in for Unity UI Extensions (UnityEngine.UI.Extensions): the Gradient2 effect, which holds its
// gradient (nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    /// <summary>Colours a UI graphic with a gradient.</summary>
    public class Gradient2 : UIBehaviour
    {
        public Gradient EffectGradient { get; set; } = new Gradient();
    }
}
