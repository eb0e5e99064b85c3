// Stand-in for the vendored LZString (LZStringCSharp) library: a working LZ compressor whose output is printable UTF-16 text.
using System;
using System.Collections.Generic;
using System.Text;

namespace LZStringCSharp
{
    /// <summary>
    /// Compresses a string into a shorter string and back. The text is coded as a stream of
    /// dictionary codes (LZW style) over UTF-16 code units, with a marker code that introduces each
    /// code unit the first time it is seen. The bits are stored 15 to a character, each character
    /// offset by 32, so the compressed text holds only characters from U+0020 to U+801F: no control
    /// characters and no surrogates, which keeps it safe to store as a string. Any string, including
    /// one with unpaired surrogates, comes back exactly. The format is this stand-in's own and is
    /// not byte-compatible with the original library's output.
    /// </summary>
    public static class LZString
    {
        private const int LiteralCode = 0;
        private const int EndCode = 1;
        private const int FirstFreeCode = 2;
        private const int BitsPerChar = 15;
        private const int CharOffset = 32;

        /// <summary>Compresses the text; null gives an empty string.</summary>
        public static string CompressToUTF16(string input)
        {
            if (input == null)
            {
                return string.Empty;
            }

            BitWriter output = new BitWriter();
            Dictionary<char, int> singles = new Dictionary<char, int>();
            Dictionary<long, int> pairs = new Dictionary<long, int>();
            int nextCode = FirstFreeCode;
            int tokensWritten = 0;

            // The phrase being extended: a known code, or (when phraseCode is -1) a single code unit
            // not seen before, which is written as a literal because nothing can extend it yet.
            int phraseCode = -1;
            char phraseLiteral = '\0';
            bool havePhrase = false;

            for (int index = 0; index < input.Length; index++)
            {
                char c = input[index];
                if (!havePhrase)
                {
                    StartPhrase(c, singles, out phraseCode, out phraseLiteral);
                    havePhrase = true;
                    continue;
                }

                int extended;
                if (phraseCode >= 0 && pairs.TryGetValue(PairKey(phraseCode, c), out extended))
                {
                    phraseCode = extended;
                    continue;
                }

                int emittedCode = WritePhrase(output, phraseCode, phraseLiteral, singles, ref nextCode, ref tokensWritten);
                pairs[PairKey(emittedCode, c)] = nextCode;
                nextCode++;
                StartPhrase(c, singles, out phraseCode, out phraseLiteral);
            }

            if (havePhrase)
            {
                WritePhrase(output, phraseCode, phraseLiteral, singles, ref nextCode, ref tokensWritten);
            }
            output.Write(EndCode, BitsFor(MaxReadableCode(tokensWritten, singles.Count)));
            return output.ToText();
        }

        /// <summary>
        /// Restores text made by <see cref="CompressToUTF16"/>. Null gives an empty string; an empty
        /// or damaged input gives null.
        /// </summary>
        public static string DecompressFromUTF16(string compressed)
        {
            if (compressed == null)
            {
                return string.Empty;
            }
            if (compressed.Length == 0)
            {
                return null;
            }

            BitReader input = new BitReader(compressed);
            if (!input.IsValid)
            {
                return null;
            }

            // Each entry is its prefix entry plus one last code unit; single code units have prefix -1.
            List<int> prefixes = new List<int>();
            List<char> lastChars = new List<char>();
            List<char> firstChars = new List<char>();
            List<int> lengths = new List<int>();
            for (int reserved = 0; reserved < FirstFreeCode; reserved++)
            {
                prefixes.Add(-1);
                lastChars.Add('\0');
                firstChars.Add('\0');
                lengths.Add(0);
            }

            StringBuilder result = new StringBuilder();
            char[] scratch = new char[16];
            int singleCount = 0;
            int tokensRead = 0;
            int previous = -1;

            while (true)
            {
                int maxCode = MaxReadableCode(tokensRead, singleCount);
                int code;
                if (!input.TryRead(BitsFor(maxCode), out code) || code > maxCode)
                {
                    return null;
                }
                if (code == EndCode)
                {
                    return result.ToString();
                }

                int current;
                if (code == LiteralCode)
                {
                    int literal;
                    if (!input.TryRead(16, out literal))
                    {
                        return null;
                    }
                    char c = (char)literal;
                    if (previous >= 0)
                    {
                        AddEntry(prefixes, lastChars, firstChars, lengths, previous, c);
                    }
                    current = prefixes.Count;
                    prefixes.Add(-1);
                    lastChars.Add(c);
                    firstChars.Add(c);
                    lengths.Add(1);
                    singleCount++;
                }
                else if (code < prefixes.Count)
                {
                    if (previous >= 0)
                    {
                        AddEntry(prefixes, lastChars, firstChars, lengths, previous, firstChars[code]);
                    }
                    current = code;
                }
                else if (previous >= 0 && code == prefixes.Count)
                {
                    // The code being defined by this very step: the previous entry plus its own first unit.
                    AddEntry(prefixes, lastChars, firstChars, lengths, previous, firstChars[previous]);
                    current = code;
                }
                else
                {
                    return null;
                }

                int length = lengths[current];
                if (scratch.Length < length)
                {
                    scratch = new char[Math.Max(length, scratch.Length * 2)];
                }
                int walk = current;
                for (int position = length - 1; position >= 0; position--)
                {
                    scratch[position] = lastChars[walk];
                    walk = prefixes[walk];
                }
                result.Append(scratch, 0, length);

                previous = current;
                tokensRead++;
            }
        }

        private static void StartPhrase(char c, Dictionary<char, int> singles, out int phraseCode, out char phraseLiteral)
        {
            int known;
            if (singles.TryGetValue(c, out known))
            {
                phraseCode = known;
                phraseLiteral = '\0';
            }
            else
            {
                phraseCode = -1;
                phraseLiteral = c;
            }
        }

        /// <summary>Writes one phrase and returns its code; a literal is given its code as it is written.</summary>
        private static int WritePhrase(BitWriter output, int phraseCode, char phraseLiteral, Dictionary<char, int> singles, ref int nextCode, ref int tokensWritten)
        {
            int width = BitsFor(MaxReadableCode(tokensWritten, singles.Count));
            tokensWritten++;
            if (phraseCode >= 0)
            {
                output.Write(phraseCode, width);
                return phraseCode;
            }

            output.Write(LiteralCode, width);
            output.Write(phraseLiteral, 16);
            int code = nextCode;
            singles[phraseLiteral] = code;
            nextCode++;
            return code;
        }

        /// <summary>
        /// The largest code the reader can meet as the next token. Before the first token only the
        /// two reserved codes exist. After that the reader knows the reserved codes, one entry per
        /// literal and one pair entry per token but the last, and may also meet the pair entry it is
        /// about to define.
        /// </summary>
        private static int MaxReadableCode(int tokensSoFar, int singleCount)
        {
            if (tokensSoFar == 0)
            {
                return FirstFreeCode - 1;
            }
            return FirstFreeCode + singleCount + (tokensSoFar - 1);
        }

        private static int BitsFor(int maxValue)
        {
            int bits = 1;
            while ((maxValue >> bits) != 0)
            {
                bits++;
            }
            return bits;
        }

        private static long PairKey(int prefix, char c)
        {
            return ((long)prefix << 16) | c;
        }

        private static void AddEntry(List<int> prefixes, List<char> lastChars, List<char> firstChars, List<int> lengths, int prefix, char c)
        {
            prefixes.Add(prefix);
            lastChars.Add(c);
            firstChars.Add(firstChars[prefix]);
            lengths.Add(lengths[prefix] + 1);
        }

        private sealed class BitWriter
        {
            private readonly StringBuilder _text = new StringBuilder();
            private int _pending;
            private int _pendingBits;

            public void Write(int value, int bits)
            {
                for (int bit = bits - 1; bit >= 0; bit--)
                {
                    _pending = (_pending << 1) | ((value >> bit) & 1);
                    _pendingBits++;
                    if (_pendingBits == BitsPerChar)
                    {
                        _text.Append((char)(_pending + CharOffset));
                        _pending = 0;
                        _pendingBits = 0;
                    }
                }
            }

            public string ToText()
            {
                if (_pendingBits > 0)
                {
                    _text.Append((char)((_pending << (BitsPerChar - _pendingBits)) + CharOffset));
                    _pending = 0;
                    _pendingBits = 0;
                }
                return _text.ToString();
            }
        }

        private sealed class BitReader
        {
            private readonly string _text;
            private int _charIndex;
            private int _bitIndex;

            public BitReader(string text)
            {
                _text = text;
                IsValid = true;
                for (int index = 0; index < text.Length; index++)
                {
                    int value = text[index] - CharOffset;
                    if (value < 0 || value >= (1 << BitsPerChar))
                    {
                        IsValid = false;
                        break;
                    }
                }
            }

            public bool IsValid { get; }

            public bool TryRead(int bits, out int value)
            {
                value = 0;
                for (int count = 0; count < bits; count++)
                {
                    if (_charIndex >= _text.Length)
                    {
                        return false;
                    }
                    int chunk = _text[_charIndex] - CharOffset;
                    int bit = (chunk >> (BitsPerChar - 1 - _bitIndex)) & 1;
                    value = (value << 1) | bit;
                    _bitIndex++;
                    if (_bitIndex == BitsPerChar)
                    {
                        _bitIndex = 0;
                        _charIndex++;
                    }
                }
                return true;
            }
        }
    }
}
