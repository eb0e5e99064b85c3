using UnityEngine;

namespace Core
{
    /// <summary>
    /// A bound MonoBehaviour that plain classes use to run coroutines.
    /// </summary>
    public class CoroutineExecutor : MonoBehaviour
    {
    }
}
