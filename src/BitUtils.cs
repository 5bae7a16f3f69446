/*
 * Reversibly scrambles integers of a chosen bit width from 2 to 32 with a four-round Feistel-style
 * network over two unequal halves, keyed by a seed. Unmix with the same seed and width gives back
 * the input of Mix. The width-specific wrappers fix the width at 10, 12, 15 or 32 bits.
 * VerifyMixer checks every value of every width from 4 to 16 bits for a full round trip and no
 * collisions, and logs the results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ZenPortal
{
    internal static class BitUtils
    {
        /// <summary>
        /// Seed used only by the verification tests.
        /// </summary>
        const uint salt = 1234567890;

        static class BitPermuter
        {
            /// <summary>
            /// bits can be from 2-32 returns mixed value
            /// </summary>
            /// <param name="value">value to mix</param>
            /// <param name="seed">encryption key</param>
            /// <param name="bits"></param>
            /// <returns></returns>
            /// <exception cref="ArgumentOutOfRangeException"></exception>
            public static uint Mix(uint value, uint seed, int bits)
            {
                if (bits < 2 || bits > 32) throw new ArgumentOutOfRangeException(nameof(bits));

                uint mask = Mask(bits);
                // Bits above the width are dropped before mixing; with 10 bits, 0x7FF becomes
                // 0x3FF.
                value &= mask;
                seed &= mask;

                // Odd widths split unevenly, so 15 bits gives a left half of 7 and a right half of
                // 8.
                int leftBits0 = bits / 2;
                int rightBits0 = bits - leftBits0;

                // Widths alternate each round because every round moves the right half to the top.
                var widths = BuildWidths(leftBits0, rightBits0);

                for (int round = 0; round < 4; round++)
                {
                    value = MixRound(value, seed, round, widths[round].leftBits, widths[round].rightBits);
                }

                return value & mask;
            }

            /// <summary>
            /// Returns the original value by decoding a mixed value. bits can be from 2-32.
            /// </summary>
            /// <param name="value"></param>
            /// <param name="seed"></param>
            /// <param name="bits"></param>
            /// <returns></returns>
            /// <exception cref="ArgumentOutOfRangeException"></exception>
            public static uint Unmix(uint value, uint seed, int bits)
            {
                if (bits < 2 || bits > 32) throw new ArgumentOutOfRangeException(nameof(bits));

                uint mask = Mask(bits);
                value &= mask;
                seed &= mask;

                int leftBits0 = bits / 2;
                int rightBits0 = bits - leftBits0;

                var widths = BuildWidths(leftBits0, rightBits0);

                // Running the rounds backwards with the same per-round widths undoes them one by
                // one.
                for (int round = 3; round >= 0; round--)
                {
                    value = UnmixRound(value, seed, round, widths[round].leftBits, widths[round].rightBits);
                }

                return value & mask;
            }

            static (int leftBits, int rightBits)[] BuildWidths(int leftBits0, int rightBits0)
            {
                var w = new (int leftBits, int rightBits)[4];
                // For (7,8) this gives (7,8), (8,7), (7,8), (8,7).
                int L = leftBits0, R = rightBits0;
                for (int i = 0; i < 4; i++)
                {
                    w[i] = (L, R);
                    (L, R) = (R, L);
                }

                return w;
            }

            static uint MixRound(uint value, uint seed, int round, int leftBits, int rightBits)
            {
                uint leftMask = Mask(leftBits);
                uint rightMask = Mask(rightBits);
                // The left half is the top leftBits bits and the right half is the low rightBits
                // bits.
                uint left = (value >> rightBits) & leftMask;
                uint right = value & rightMask;

                uint key = RoundKey(seed, round, rightBits);
                // The key scrambles the right half into a value as wide as the left half, which is
                // then XORed into the left half.
                uint rFunc = RoundFunction(right, key, leftBits);
                uint rRight = right & rightMask; // storing masked right
                uint newLeft = (left ^ rFunc) & leftMask;

                // The unchanged right half moves to the top and the new left half goes below it,
                // which is the split the next round's swapped widths expect.
                return (rRight << leftBits) | newLeft;
            }

            static uint UnmixRound(uint value, uint seed, int round, int leftBits, int rightBits)
            {
                uint leftMask = Mask(leftBits);
                uint rightMask = Mask(rightBits);
                uint rRight = (value >> leftBits) & rightMask;
                uint newLeft = value & leftMask;

                uint key = RoundKey(seed, round, rightBits);
                // The value is recomputed from the unchanged right half, and XOR with it restores
                // the left half, so the round function itself need not be invertible.
                uint rFunc = RoundFunction(rRight, key, leftBits);
                uint left = (newLeft ^ rFunc) & leftMask;

                return (left << rightBits) | rRight;
            }

            static uint RoundFunction(uint x, uint key, int outBits)
            {
                uint outMask = Mask(outBits);
                x ^= key;
                // The multiplications wrap modulo 2^32 under unchecked.
                x = unchecked(x * 0x45D9u); // shuffle some bits
                x ^= (x >> 7);
                x = unchecked(x * 0x27D4EB2Du);
                x ^= (x >> 9);
                return x & outMask;
            }

            static uint RoundKey(uint seed, int round, int bits)
            {
                // Each round gets its own key from the seed and the round index, cut to the
                // right-half width.
                uint value = unchecked(seed + 0x9E3779B9u + (uint)(round * 0x85EBCA77u));
                value = unchecked((value ^ (value >> 16)) * 0x7FEB352Du);
                value = unchecked((value ^ (value >> 15)));
                return value & Mask(bits);
            }

            /// <summary>
            /// 32 is handled separately because C# masks shift counts to five bits, so 1u &lt;&lt;
            /// 32 would be 1 and give a mask of 0.
            /// </summary>
            public static uint Mask(int bits) => bits == 32 ? 0xFFFFFFFFu : ((1u << bits) - 1u);
        }

        public static uint GetMask(int bits) => BitPermuter.Mask(bits);

        /// <summary>
        /// Each result stays within 0 to 2^bits − 1.
        /// </summary>
        public static uint Mix10(uint value, uint salt) => BitPermuter.Mix(value, salt, 10);
        public static uint Unmix10(uint value, uint salt) => BitPermuter.Unmix(value, salt, 10);
        public static uint Mix15(uint value, uint salt) => BitPermuter.Mix(value, salt, 15);
        public static uint Unmix15(uint value, uint salt) => BitPermuter.Unmix(value, salt, 15);

        public static uint Mix12(uint value, uint salt) => BitPermuter.Mix(value, salt, 12);
        public static uint Unmix12(uint value, uint salt) => BitPermuter.Unmix(value, salt, 12);
        public static uint Mix32(uint value, uint salt) => BitPermuter.Mix(value, salt, 32);
        public static uint Unmix32(uint value, uint salt) => BitPermuter.Unmix(value, salt, 32);

        /// <summary>
        /// Stops at the first failing width; the 16-bit run mixes and unmixes 65536 values.
        /// </summary>
        public static bool VerifyMixer()
        {
            for (int bits = 4; bits <= 16; bits++)
            {
                if (!VerifyMixer(bits))
                {
                    Plugin.Error($"Failed to verify {bits} bits");
                    return false;
                }
            }

            return true;
        }

        private static bool VerifyMixer(int bits)
        {
            // This cap keeps the exhaustive loops and the count below from growing too large; a
            // mask of all ones plus one would wrap to 0.
            if (bits > 20)
            {
                Plugin.Error($"Max test range 2-{20}, aborting");
                return false;
            }

            uint mask = GetMask(bits);
            Plugin.Message($"Verify mixer for {bits} bits");
            return VerifyMixer("BitPermuter", (x, seed) => BitPermuter.Mix(x, seed, bits), (x, seed) => BitPermuter.Unmix(x, seed, bits), mask);
        }

        private static bool VerifyMixer(string label, Func<uint, uint, uint> mix, Func<uint, uint, uint> unmix, uint mask)
        {
            Plugin.Message($"Testing {label} for mask: {mask:X}");
            HashSet<uint> seen = new HashSet<uint>();
            // Number of distinct values at this width, for example 1024 for 10 bits.
            uint count = mask + 1;

            // Test 1: Verify bijection (one-to-one mapping)
            Plugin.Message($"Test 1: Verify bijection (one-to-one mapping) using salt: {salt}");
            // For each input it checks that the output is in range, that unmixing gives the input
            // back, and that the output was not seen before.
            for (uint i = 0; i < count; i++)
            {
                uint output = mix(i, salt);
                uint inverse = unmix(output, salt);

                // Check uniqueness, range, and consistency
                if (output > mask)
                {
                    Plugin.Error($"FAIL: permuted value {output:X8} is outside the mask range: {mask:X8}");
                    return false;
                }

                if (i != inverse)
                {
                    Plugin.Error($"FAIL: The inverse {inverse} does not equal the original value: {i}, permuted: {output}");
                    return false;
                }

                if (!seen.Add(output))
                {
                    Plugin.Error($"FAIL: collision detected at input {i}, output {output}");
                    return false;
                }

                // Only the first ten inputs, the last input and the input whose output is the mask
                // are logged.
                if (i < 10 || i == mask || output == mask)
                {
                    Plugin.Message($"Data - Original: {i:X8}, Permuted: {output:X8}, Inverse: {inverse:X8}");
                }
            }

            // Test 2: Verify all values are covered
            Plugin.Message("Test 2: Verify all values are covered");
            // All outputs are unique and in range, so reaching count means the mix covers the
            // whole range.
            if (seen.Count != count)
            {
                Plugin.Error($"FAIL: only {seen.Count} unique values out of {count}");
                return false;
            }

            // Test 3: Check for reasonable distribution
            Plugin.Message("Test 3: Verify distribution (check that sequential inputs produce non-sequential outputs)");
            int adjacentCount = 0;
            // For widths below 10 bits, inputs past the mask are masked inside Mix, so values
            // repeat.
            for (uint i = 0; i < 1000; i++)
            {
                uint output1 = mix(i, salt);
                uint output2 = mix(i + 1, salt);
                if (Math.Abs((long)output1 - output2) <= 1)
                {
                    adjacentCount++;
                }
            }

            Plugin.Message("Test 4: Less than 5% of sequential pairs should be adjacent");
            // 50 of the 1000 pairs is the 5% limit; going over it only logs a warning and does not
            // fail.
            if (adjacentCount > 50) // 5% threshold
            {
                Plugin.Warning($"Permute: {adjacentCount} adjacent outputs detected (distribution may be poor)");
            }

            Plugin.Message($"PASSED: bijection verified, all values covered [0000-{mask:X8}]");
            return true;
        }
    }
}
