// Stand-in for Unity.Mathematics: the shader-style math functions the game calls.
using System;

namespace Unity.Mathematics
{
#pragma warning disable CS8981 // Unity.Mathematics names the class in lower case
    public static class math
#pragma warning restore CS8981
    {
        public static float abs(float x) => Math.Abs(x);

        public static int clamp(int x, int a, int b) => Math.Max(a, Math.Min(b, x));

        public static float cos(float x) => MathF.Cos(x);

        public static float sin(float x) => MathF.Sin(x);
    }
}
