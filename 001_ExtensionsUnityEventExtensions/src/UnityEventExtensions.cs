using UnityEngine.Events;

namespace Extensions.UnityEventExtensions
{
    /// <summary>
    /// 为 UnityEvent 提供扩展方法
    /// <para>通过扩展方法，可以实现监听器只执行一次的功能</para>
    /// <para>功能描述：为 UnityEvent 提供扩展方法。</para>
    /// </summary>
    public static class UnityEventExtensions
    {
        /// <summary>
        /// 添加只执行一次的监听器
        /// </summary>
        /// <param name="unityEvent">想要添加监听器的对象</param>
        /// <param name="action">监听器的回调函数</param>
        public static void AddListenerOnce(this UnityEvent unityEvent, UnityAction action)
        {
            // Declared null first so the lambda can capture its own variable; RemoveListener then
            // gets the exact delegate that AddListener registered.
            UnityAction listener = null;
            listener = () =>
            {
                action?.Invoke();
                // Removal runs after the callback, so if action throws, the listener stays
                // subscribed and fires again next time.
                unityEvent.RemoveListener(listener);
            };
            unityEvent.AddListener(listener);
        }
    }
}
