namespace ArduinoPic {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	internal class HexLoader {
		public List<uint> LoadHex(String path) {
			List<uint> binValues = new List<uint>();
            StreamReader sr = new StreamReader(path);
            String hexString = sr.ReadToEnd();
            sr.Close();


            // Split hex file into lines
            String[] separators = { "\n" };



            var hexArray = hexString.Split(separators, StringSplitOptions.RemoveEmptyEntries);

            foreach (String hex in hexArray) {
                if (hex.Length > 0) {
                    if (hex[0] != ':') {
                        throw new Exception("Error in hex file : missing colon");
                    }
                    int byteCount = Int32.Parse("" + hex[1] + hex[2], System.Globalization.NumberStyles.HexNumber);
                    // Hex file addresses count bytes, and each program word takes two bytes, so
                    // halving gives a word index; byte address 0x0010 becomes word 8.
                    int addr = (Int32.Parse("" + hex[3] + hex[4] + hex[5] + hex[6], System.Globalization.NumberStyles.HexNumber) / 2);
                    int recordType = Int32.Parse("" + hex[7] + hex[8], System.Globalization.NumberStyles.HexNumber);
                    String wordHex;

                    if (recordType == 0) {	//data record, so parse it
                        // Records whose word address is past 8192 are skipped instead of growing
                        // the list.
                        if (addr > 8192) continue;
                        // Pads up to eight words past the record start, or to its end when it
                        // holds more, with 0x3FFF, the erased value, so gaps between records read
                        // as blank memory.
                        while (binValues.Count < addr + Math.Max(8, (byteCount + 1) / 2)) {
                            binValues.Add(0x3fff);
                        }

                        for (int j = 9; j < hex.Length - 3; j += 4) {
                            // Each word is stored low byte first, so the two byte pairs are
                            // swapped; "FF3F" becomes "3FFF".
                            wordHex = hex[j + 2] + "" + hex[j + 3] + hex[j] + hex[j + 1];
                            binValues[addr + ((j - 9) / 4)] = uint.Parse(wordHex, System.Globalization.NumberStyles.HexNumber);
                        }
                    }
                }
            }

			return binValues;
		}
	}
}
