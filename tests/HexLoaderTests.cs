/*
 * Tests HexLoader by writing HEX text to a temporary file and checking that words land at half the
 * byte address, assembled low byte first, with gaps filled by 0x3FFF, and that a line without a
 * colon throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ArduinoPic
{
    public class HexLoaderTests
    {
        internal static List<uint> Load(String text)
        {
            String path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            try {
                return new HexLoader().LoadHex(path);
            } finally {
                File.Delete(path);
            }
        }

        [Fact]
        public void LoadsWordsAtHalvedAddressesLowByteFirst()
        {
            // Words 0-3 at byte 0, words 16-17 at byte 0x20, the configuration word at byte 0x400E,
            // and a record of ten words, 24-33, at byte 0x30.
            List<uint> words = Load(":0800000083160030850003287F\r\n:04002000080012348E\r\n"
                + ":02400E00503F21\r\n:14003000003401340234033404340534063407340834093487\r\n:00000001FF\r\n");
            // Bytes 83 16 become word 0x1683: the first byte is the low half.
            List<uint> expected = new List<uint> { 0x1683, 0x3000, 0x0085, 0x2803 };
            while (expected.Count < 16) expected.Add(0x3FFF);
            // Byte address 0x20 halves to word 16; bytes 08 00 12 34 give 0x0008 and 0x3412.
            expected.AddRange(new uint[] { 0x0008, 0x3412 });
            while (expected.Count < 24) expected.Add(0x3FFF);
            for (uint w = 0x3400; w < 0x340A; w++) expected.Add(w);
            // The list must end at word 33, so the configuration word at byte 0x400E is not part
            // of it.
            Assert.Equal(expected, words);
        }

        [Fact]
        public void LineWithoutColonThrows()
        {
            // Throws<Exception> accepts only the exact Exception type, not a subclass; the first
            // line is valid and only the second lacks its colon.
            Exception e = Assert.Throws<Exception>(() => Load(":04002000080012348E\n0400000005280030\n"));
            Assert.Equal("Error in hex file : missing colon", e.Message);
        }
    }
}
