/*
 * MergeAlternate slots a second array's items into odd positions, and UnmergeAlternate takes them
 * back out. Shuffle reorders a list in place using one static PSRandom shared by all calls.
 */
using System.Collections.Generic;
using common_infra.Unity.lib;

namespace Extensions {
    public static class ListExtensions {
        private static readonly PSRandom Rng = new PSRandom();

        public static void MergeAlternate<T>(this IList<T> data, T[] data2) {
            var index = 0;
            var index2 = 1;
            while (index < data2.Length) {
                // Items are inserted at positions 1, 3, 5 and so on: [a,b,c] merged with [x,y]
                // gives [a,x,b,y,c]. data needs at least data2.Length items, or Insert runs past
                // the end.
                data.Insert(index2, data2[index]);
                index++;
                index2 += 2;
            }
        }

        public static IList<T> UnmergeAlternate<T>(this IList<T> data, int size) {
            var tempList = new List<T>();
            var i = 1;
            for (var j = 0; j < size; j++) {
                tempList.Add(data[i]);
                i += 2;
            }

            // Removal runs from the highest odd index down so that earlier removals don't shift
            // the ones still pending: [a,x,b,y,c] with size 2 returns [x,y] and leaves [a,b,c].
            while (i > 1) {
                i -= 2;
                data.RemoveAt(i);
            }

            return tempList;
        }

        public static void Shuffle<T>(this IList<T> list) {
            var n = list.Count;
            while (n > 1) {
                n--;
                var k = Rng.GetNextInt(0, n + 1);
                var value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}
