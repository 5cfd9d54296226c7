/*
 * Checks BurnManager against a Python programmer script: burned words must read back, block
 * burning must pad the list, an unopenable port must throw and a silent programmer must time out.
 * xUnit makes a new instance per test, so the constructor and Dispose bracket every test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ArduinoPic
{
    // Each test starts its own stand-in programmer (stubs/programmer.py) on a new port path.
    public class BurnManagerTests : IDisposable
    {
        /// <summary>
        /// A GUID makes the path unique, so no two tests share a programmer.
        /// </summary>
        String port = Path.Combine(Path.GetTempPath(), "ttyPIC" + Guid.NewGuid().ToString("N"));
        Process programmer;
        // Words 0-1 at byte 0 and words 5-9 at byte 0x0A: 13 words with the loader's padding.
        List<uint> words = HexLoaderTests.Load(":04000000052800309F\n:0A000A008600080001306300FF00CB\n:00000001FF\n");
        /// <summary>
        /// Only the ten loaded words; the constructor pads this to fifty 0x3FFF-filled entries, the
        /// length Read must return.
        /// </summary>
        List<uint> expected = new List<uint> { 0x2805, 0x3000, 0x3FFF, 0x3FFF, 0x3FFF, 0x0086, 0x0008, 0x3001, 0x0063, 0x00FF };

        public BurnManagerTests()
        {
            String script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "programmer.py");
            programmer = Process.Start("python3", "\"" + script + "\" " + port);
            // Waits at most 100 × 50 ms = 5 s for the script to create the port path; if it never
            // does, the test fails later.
            for (int i = 0; i < 100 && !File.Exists(port); i++) Thread.Sleep(50);
            while (expected.Count < 50) expected.Add(0x3FFF);
        }

        public void Dispose()
        {
            programmer.Kill();
            File.Delete(port);
        }

        [Fact]
        public void BurnReadsBack()
        {
            new BurnManager(port, "16F628A").Burn(words);
            Assert.Equal(expected, new BurnManager(port, "16F628A").Read());
        }

        [Fact]
        public void Burn1PadsToBlocksAndReadsBack()
        {
            new BurnManager(port, "16F628A").Burn1(words);
            // Burn1 must lengthen the caller's list in place from 13 to 16, the next multiple of
            // eight.
            Assert.Equal(16, words.Count);
            Assert.Equal(expected, new BurnManager(port, "16F628A").Read());
        }

        [Fact]
        public void PortThatCannotBeOpenedThrows()
        {
            Assert.ThrowsAny<IOException>(() => new BurnManager(port + "x", "16F628A"));
        }

        [Fact]
        public void ProgrammerThatDoesNotAnswerTimesOut()
        {
            // SIGSTOP freezes the script without closing the port, so opening works but no reply
            // ever arrives.
            Process.Start("kill", "-STOP " + programmer.Id).WaitForExit();
            Assert.Throws<TimeoutException>(() => new BurnManager(port, "16F628A").Burn(words));
        }
    }
}
