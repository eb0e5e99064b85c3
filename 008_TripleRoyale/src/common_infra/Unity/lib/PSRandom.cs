/*
 * Wraps System.Random and adds range helpers. GetNextInt(start, end) floors the result of
 * GetNextDouble(start, end), so both share one scaling step.
 */
using System;

namespace common_infra.Unity.lib
{
    public class PSRandom
    {
        private readonly System.Random _randomGenerator;

        public PSRandom()
        {
            _randomGenerator = new System.Random();
        }

        public PSRandom(int seed)
        {
            _randomGenerator = new System.Random(seed);
        }

        public double GetNextDouble()
        {
            return _randomGenerator.NextDouble();
        }

        public int GetNextInt()
        {
            return _randomGenerator.Next();
        }

        /// <summary>
        /// The result lies in [rangeStart, rangeEnd) when start &lt; end. For example, (3, 6) draws
        /// from 3.0 to just under 6.0, which floors to 3, 4 or 5. For equal bounds it returns
        /// rangeStart.
        /// </summary>
        public int GetNextInt(int rangeStart, int rangeEnd)
        {
            if (rangeStart > rangeEnd)
            {
                // If PSUtil.ThrowException returns rather than throwing, the caller gets -1.
                PSUtil.ThrowException("Range start should be less than or equal to end range");
                return -1;
            }

            return (int)Math.Floor(GetNextDouble(rangeStart, rangeEnd));
        }
        
        public double GetNextDouble(double rangeStart, double rangeEnd)
        {
            if (rangeStart > rangeEnd)
            {
                PSUtil.ThrowException("Range start should be less than or equal to end range");
                return -1;
            }

            var randomNumFromZeroToOne = GetNextDouble();
            // Maps [0, 1) linearly onto the range. For example, 0.5 with (2, 10) gives 2 + 8 × 0.5
            // = 6.
            return rangeStart + (rangeEnd - rangeStart) * (randomNumFromZeroToOne);
        }
    }
}
