// Stand-in for Coffee UIEffects and UIParticle (Coffee.UIEffects, Coffee.UIExtensions): UI effect components
// that hold their colours (nothing is drawn) and a UIParticle that plays the particle systems under it.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Coffee.UIEffects
{
    /// <summary>Two-colour gradient over a UI graphic.</summary>
    public class UIGradient : UIBehaviour
    {
        public Color color1 { get; set; } = Color.white;

        public Color color2 { get; set; } = Color.white;
    }

    /// <summary>Drop shadow of a UI graphic.</summary>
    public class UIShadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }
}

namespace Coffee.UIExtensions
{
    /// <summary>Shows particle systems in a UI canvas.</summary>
    public class UIParticle : MaskableGraphic
    {
        /// <summary>Plays every active particle system on this object and under it.</summary>
        public void Play()
        {
            foreach (ParticleSystem particleSystem in GetComponentsInChildren<ParticleSystem>()) particleSystem.PlaySelf();
        }
    }
}

namespace Coffee.UIParticle
{
    /// <summary>Placeholder: the game imports this namespace and uses nothing from it.</summary>
    public static class UIParticleNamespacePlaceholder
    {
    }
}

namespace UIEffects
{
    /// <summary>Placeholder: the game imports this namespace and uses nothing from it.</summary>
    public static class UIEffectsNamespacePlaceholder
    {
    }
}
