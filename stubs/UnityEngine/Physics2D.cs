// Stand-in for the Unity engine: 2D physics components. No physics runs here; colliders only hold enabled.
namespace UnityEngine
{
    public class BoxCollider2D : Behaviour
    {
    }
}
