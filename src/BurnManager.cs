/*
 * Drives a chip programmer over a serial port using one-letter commands, each answered by a 'D'
 * byte that WaitForACK consumes. The constructor opens the port, and each public operation sends
 * "s", waits for the reply, runs its command sequence and then closes the port in finally, which
 * nothing here reopens. Burn programs one word per cycle. Burn1 loads eight words before each
 * programming cycle. Read pulls back 14-character binary strings and parses them as words.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;

namespace ArduinoPic
{
    class BurnManager
    {
        string picName;
        SerialPort _serialPort;

        /// <summary>
        /// The port opens at 9600 baud right away, and the 1500 ms ReadTimeout bounds each ReadByte
        /// inside WaitForACK.
        /// </summary>
        public BurnManager(String port, String s_picName)
        {
            _serialPort = new SerialPort();
            _serialPort.PortName = port;
            _serialPort.BaudRate = 9600;
            _serialPort.Open();
            _serialPort.ReadTimeout = 1500;
            picName = s_picName;
        }

        ~BurnManager() {
            try{
                _serialPort.Close();
            }catch(Exception){}
        }

        /// <summary>
        /// Pads the caller's list in place with 0x3FFF up to a multiple of eight, so 13 words
        /// become 16 and every group has eight entries.
        /// </summary>
        public void Burn1(List<uint> binValues) {
            while (binValues.Count % 8 != 0) {
                binValues.Add(0x3FFF);
            }

            if (binValues.Count % 8 != 0) {
                binValues.Add(0x3FFF);
            }
            
            try
            {
                _serialPort.Write("s");
                WaitForACK();

                BulkEraseMemory();
                BeginEraseProgramming();

                for (int i = 0; i < binValues.Count; i += 8)
                {
                    // The first word of a group is loaded without incrementing; the seven that
                    // follow each increment first, then a single programming cycle covers the
                    // group, and the final increment moves to the next group's first address.
                    LoadDataForProgramMemory(binValues[i]);

                    for (int j = 1; j < 8; j++)
                    {
                        IncrementAddress();
                        LoadDataForProgramMemory(binValues[i + j]);
                    }
                    BeginProgrammingOnlyCycle();
                    EndOfProgramming();
                    IncrementAddress();
                }
            }
            finally
            {
                try
                {
                    _serialPort.Close();
                }
                catch (Exception) { }
            }
        }

        public void Burn(List<uint> binValues) {
            try
            {
                _serialPort.Write("s");
                WaitForACK();

                BulkEraseMemory();
                BeginEraseProgramming();
                // Every word gets its own load, program, end and increment sequence, so the
                // address advances once per word.
                for (int i = 0; i < binValues.Count; i++)
                {
                    LoadDataForProgramMemory(binValues[i]);
                    BeginProgrammingOnlyCycle();
                    EndOfProgramming();
                    IncrementAddress();
                }
            }
            finally
            {
                try
                {
                    _serialPort.Close();
                }
                catch(Exception){}
            }
        }

        public List<uint> Read() {

            List<uint> ret = new List<uint>();
            try
            {
                _serialPort.Write("s");
                WaitForACK();

                // The word count is fixed at 50, whatever the length of the program on the chip.
                int wordCount = 50;
                for (int i = 0; i < wordCount; i++) {
                    String bits = new String(ReadDataFromProgramMemory());
                    // Parses the digits as base 2, so "10000000000001" gives 8193.
                    ret.Add(Convert.ToUInt32(bits, 2));
                    this.IncrementAddress();
                }
            }
            finally
            {
                try
                {
                    _serialPort.Close();
                }
                catch(Exception){}
            }
            return ret;
        }



        private void WaitForACK() {
            int i = 0;
            // Each non-'D' byte costs a 100 ms sleep, and the 26th such byte throws. If no byte
            // arrives, ReadByte throws a timeout instead.
            while (_serialPort.ReadByte() != 'D')
            {
                Thread.Sleep(100);
                i++;
                if (i > 25)
                {
                    throw new Exception("Programmer not responding.");
                }
            }
        }

        private char[] ReadDataFromProgramMemory()
        {
            _serialPort.Write("r");
            char[] got = new char[14];
            // Blocks until all 14 characters are buffered, so the Read call below gets the whole
            // word.
            do
            {
            } while (_serialPort.BytesToRead < 14);
            _serialPort.Read(got, 0, 14);
            return got;
        }

        private void IncrementAddress()
        {
            _serialPort.Write("i");
            WaitForACK();
        }

        private void BeginProgrammingOnlyCycle()
        {
            _serialPort.Write("w");
            WaitForACK();
        }

        private void LoadDataForProgramMemory(uint value)
        {
            // Left-pads to exactly 14 binary digits, so 5 becomes "00000000000101". The value must
            // fit in 14 bits, because the loop only adds zeros.
            String s = Convert.ToString(value, 2);           
            while(s.Length != 14){
                s = "0" + s;
            }
            _serialPort.Write("l" + s);
            WaitForACK();      
        }

        private void EndOfProgramming()
        {
            _serialPort.Write("E");
            WaitForACK();
        }

        private void BulkEraseMemory()
        {
            _serialPort.Write("b");
            this.WaitForACK();
        }

        private void BeginEraseProgramming()
        {
            _serialPort.Write("W");
            WaitForACK();
        }
    }
}
