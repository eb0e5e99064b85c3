/*
 * Shows average FPS, reserved memory as a share of device RAM, and the render batch count. All
 * three labels update every frame, and each is coloured by where its value falls on one shared
 * gradient.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Profiling;
using Unity.Profiling;

namespace Extensions.IngameDebugConsoleExtension.Scripts {
    public class FPSAndRAMMonitor : MonoBehaviour {
        [SerializeField] private Gradient colorScheme;
        [SerializeField] private Text fpsValue;
        [SerializeField] private Text ramValue;
        [SerializeField] private Text drawCallsValue;

        private int _totalMemory;

        private ProfilerRecorder drawCallsRecorder;

        private void Start() {
            // systemMemorySize is in megabytes, which matches the division to megabytes in Update.
            _totalMemory = SystemInfo.systemMemorySize; // ReSharper disable once PossibleLossOfFraction
            drawCallsRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Batches Count");
        }

        private void Update() {
            double fps = PSProfiler.Instance.AvgFPS;
            fpsValue.color = colorScheme.Evaluate(Mathf.Clamp01((float)fps / Application.targetFrameRate));
            fpsValue.text = ((int)PSProfiler.Instance.AvgFPS).ToString();

            // Reserved bytes are converted to MB, then divided by device MB: 1024 MB reserved on a
            // 4096 MB device gives 0.25, shown as "25%".
            var value = Profiler.GetTotalReservedMemoryLong() / 1024f / 1024f / _totalMemory;
            ramValue.color = colorScheme.Evaluate(Mathf.Clamp01(value));
            ramValue.text = string.Format("{0:00}%", value * 100);

            long drawCalls = drawCallsRecorder.LastValue;
            drawCallsValue.text = drawCalls.ToString();
            // 200 or more batches maps to the gradient's end colour.
            drawCallsValue.color = colorScheme.Evaluate(Mathf.Clamp01((float)drawCalls / 200));
        }
    }
}
