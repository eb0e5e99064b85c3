/*
 * Packs and unpacks the byte layout of downloaded level data. Encoding interleaves a 32-byte key
 * into the payload with MergeAlternate and appends a 16-byte value at the end. Decoding extracts
 * the key with UnmergeAlternate, then takes the last 16 bytes as the value and removes them,
 * returning the remaining bytes together with the pair. LogDecodingIssue reports a failed decode
 * both as a tracking counter and as a Firebase event.
 */
using System.Collections.Generic;
using Extensions;
using System.Linq;
using Firebase;
using TripleRoyale.GameBoard;

namespace Data.ConfigData.UtilityClasses
{
    public static class DataEncodingUtils
    {
        private const int PAIR_KEY_SIZE = 32;
        private const int PAIR_VALUE_SIZE = 16;

        public static byte[] EncodeData(byte[] data, KeyValuePair<byte[], byte[]> pair)
        {
            var bytesList = new List<byte>(data);
            bytesList.MergeAlternate(pair.Key);
            // Appended after the merge, so the value stays as a contiguous block at the very end,
            // where DecodeData expects it.
            bytesList.AddRange(pair.Value);
            return bytesList.ToArray();
        }

        public static byte[] DecodeData(byte[] data, out KeyValuePair<byte[], byte[]> pair)
        {
            var bytesList = new List<byte>(data);
            var key = bytesList.UnmergeAlternate(PAIR_KEY_SIZE).ToArray();
            // Taken from the tail after the key is extracted. If fewer than 16 bytes remain,
            // GetRange throws.
            var value = bytesList.GetRange(bytesList.Count - PAIR_VALUE_SIZE, PAIR_VALUE_SIZE).ToArray();
            bytesList.RemoveRange(bytesList.Count - PAIR_VALUE_SIZE, PAIR_VALUE_SIZE);
            pair = new KeyValuePair<byte[], byte[]>(key, value);
            return bytesList.ToArray();
        }
        
        public static void LogDecodingIssue(string group, GameplayModes gameplayMode)
        {
            var eventParams = new Dictionary<string, string>
                              {
                                  {"group", group},
                                  {"gameMode", gameplayMode.ToString()},
                                  {"player", UserWrapper.Instance.SyncId}
                              };
            // The counter's last field joins mode and group, for example NormalGamePlay_3 for set
            // 3.
            Track.TrackCounter("content_download", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(), "data_decode", "fail", gameplayMode.ToString() + "_" + group);
            FirebaseEvents.LogEvent("content_parse_error", eventParams);
        }
    }
}
