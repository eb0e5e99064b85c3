using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TripleRoyale.Sagamap
{
    /// <summary>
    /// Gathers every TextMesh Pro text under this object, inactive ones included, and gives all
    /// texts of one font the same shared material, so they can be drawn in one batch. The first
    /// text of a font decides the material (its shared material, else the font's material).
    /// Call Initialize after the texts are spawned; later texts are not picked up.
    /// </summary>
    public class TMPGroupBatcher : MonoBehaviour
    {
        private readonly Dictionary<TMP_FontAsset, Material> _sharedMaterials = new Dictionary<TMP_FontAsset, Material>();

        public void Initialize()
        {
            _sharedMaterials.Clear();

            foreach (var text in GetComponentsInChildren<TMP_Text>(true))
            {
                // Texts without a font cannot share a font material, so they are left alone.
                if (text.font == null)
                {
                    continue;
                }

                if (!_sharedMaterials.TryGetValue(text.font, out var sharedMaterial))
                {
                    sharedMaterial = text.fontSharedMaterial != null ? text.fontSharedMaterial : text.font.material;
                    _sharedMaterials.Add(text.font, sharedMaterial);
                }

                if (sharedMaterial == null || text.fontSharedMaterial == sharedMaterial)
                {
                    continue;
                }

                text.fontSharedMaterial = sharedMaterial;
                text.ForceMeshUpdate();
            }
        }
    }
}
