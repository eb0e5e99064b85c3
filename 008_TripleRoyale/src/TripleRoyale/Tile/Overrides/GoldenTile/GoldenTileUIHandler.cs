/*
 * Drives a golden tile's visuals. Initialize moves the particles onto an effects layer.
 * ChangeState plays the tween of the state at that index and restarts the particles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TripleRoyale.Tile.Overrides.GoldenTile
{
    public class GoldenTileUIHandler : MonoBehaviour, IOverrideUIHandler
    {
        [SerializeField] private List<GameObject> goldenTileStates;
        [SerializeField] private ParticleSystem particleSystem;

        public void Initialize(Transform effectsLayer)
        {
            particleSystem.gameObject.transform.SetParent(effectsLayer);
        }

        public void ChangeState(int stateNum)
        {
            goldenTileStates[stateNum].GetComponent<TweenAnimation>().PlayTween();
            particleSystem.Stop();
            particleSystem.Play();
        }

        public void ReleaseParticleEffect()
        {
            // The particles sit outside this hierarchy, so they must be destroyed separately.
            Destroy(particleSystem.gameObject);
        }
    }
}
