/*
 * Decodes a 14-byte serial frame into display flags, unit text and a four-digit reading. SetBuffer
 * keeps the caller's array, and every property reads it again on each access, so results follow
 * whatever bytes that array holds at the time. Each flag is one low-nibble bit of a fixed byte.
 * Each digit is the low nibbles of two adjacent bytes, matched in GetNumber. Measurement combines
 * GetNumber, Negativ and Factor.
 */
using System;

namespace VC_820_Test_WPF
{
    class CVC820
    {
        /// <summary>
        /// Reading any property before SetBuffer has been called throws, since every getter indexes
        /// this array directly.
        /// </summary>
        private byte[] buffer;

        /// <summary>
        /// These fields only hold the last value their own getter computed; each getter recomputes
        /// from buffer first.
        /// </summary>
        private int _negativ;
        private double _factor;
        private bool _ac;
        private bool _dc;
        private bool _auto;
        private string _prefix;
        private string _unit;
        private bool _hold;
        private bool _overLoad;
        private double _measurement;

        public CVC820()
        {

        }

        public int Negativ
        {
            get
            {
                // buffer[1] is the first byte GetNumber reads for digit 1, so the sign bit shares
                // a byte with that digit.
                if ((buffer[1] & 0x08) == 0x08)
                {
                    _negativ = -1;
                }
                else
                {
                    _negativ = 1;
                }
                return _negativ;
            }

        }

        public double Factor
        {
            get
            {
                // buffer[3], [5] and [7] are the first bytes of digits 2, 3 and 4. When several
                // have 0x08 set, the later test wins, so buffer[7] gives 0.1.
                _factor = 1;
                if ((buffer[3] & 0x08) == 0x08)
                {
                    _factor = 0.001;
                }
                if ((buffer[5] & 0x08) == 0x08)
                {
                    _factor = 0.01;
                }
                if ((buffer[7] & 0x08) == 0x08)
                {
                    _factor = 0.1;
                }
                return _factor;
            }
        }

        public bool AC
        {
            get
            {
                _ac = false;
                // AC, DC and AUTO are bits 0x08, 0x04 and 0x02 of buffer[0]; each is tested on its
                // own, so AC and DC can both be true.
                if ((buffer[0] & 0x08) == 0x08)
                {
                    _ac = true;
                }
                return _ac;
            }
        }

        public bool DC
        {
            get
            {
                _dc = false;
                if ((buffer[0] & 0x04) == 0x04)
                {
                    _dc = true;
                }
                return _dc;
            }
        }

        public bool AUTO
        {
            get
            {
                _auto = false;
                if ((buffer[0] & 0x02) == 0x02)
                {
                    _auto = true;
                }
                return _auto;
            }
        }

        public string Prefix
        {
            get
            {
                // Each match overwrites the one before, so the buffer[10] bits win over the
                // buffer[9] bits; with no bit set the prefix is "".
                _prefix = "";

                if ((buffer[9] & 0x08) == 0x08)
                {
                    _prefix = "µ";
                }
                if ((buffer[9] & 0x04) == 0x04)
                {
                    _prefix = "n";
                }
                if ((buffer[9] & 0x02) == 0x02)
                {
                    _prefix = "k";
                }
                if ((buffer[10] & 0x08) == 0x08)
                {
                    _prefix = "m";
                }
                if ((buffer[10] & 0x02) == 0x02)
                {
                    _prefix = "M";
                }
                return _prefix;


            }
        }

        public string Unit
        {
            get
            {
                // As in Prefix, the last match wins, so buffer[12] bit 0x02 gives "Hz" whatever
                // else is set.
                _unit = "";
                if ((buffer[11] & 0x08) == 0x08)
                {
                    _unit = "F";
                }
                if ((buffer[11] & 0x04) == 0x04)
                {
                    _unit = "Ohm";
                }
                if ((buffer[12] & 0x08) == 0x08)
                {
                    _unit = "A";
                }
                if ((buffer[12] & 0x04) == 0x04)
                {
                    _unit = "V";
                }
                if ((buffer[12] & 0x02) == 0x02)
                {
                    _unit = "Hz";
                }

                return _unit;
            }
        }

        public bool Hold
        {
            get
            {
                _hold = false;

                if ((buffer[11] & 0x01) == 0x01)
                {
                    _hold = true;
                }
                return _hold;
            }
        }


        public bool OverLoad
        {
            get
            {
                _overLoad = false;
                byte[] cDummy = new byte[2];
                int nKontrolle = 0, nEingang = 0;

                // Bytes 5 and 6 are digit 3's pair in GetNumber, and low nibbles 14 and 8 match no
                // digit there, so GetNumber(3) gives -1. Since 14 includes bit 0x08, Factor gives
                // 0.01 for such a frame.
                Buffer.BlockCopy(buffer, 5, cDummy, 0, 2);
                nKontrolle = cDummy[0] & 0x0F;
                nEingang = cDummy[1] & 0x0F;
                if ((nKontrolle == 14) && (nEingang == 8))
                {
                    _overLoad = true;
                }
                return _overLoad;
            }
        }

        /// <summary>
        /// Weights digits 1 to 4 as thousands down to ones, a blank or unmatched digit as 0, then
        /// applies sign and decimal factor.
        /// Digits 0,4,5,0 with the buffer[3] point give 450 * 0.001 = 0.45.
        /// </summary>
        public double Measurement
        {
            get
            {
                int[] Nummern = { 0, 0, 0, 0 };

                Nummern[0] = Math.Max(GetNumber(1), 0) * 1000;
                Nummern[1] = Math.Max(GetNumber(2), 0) * 100;
                Nummern[2] = Math.Max(GetNumber(3), 0) * 10;
                Nummern[3] = Math.Max(GetNumber(4), 0);

                _measurement = Nummern[0] + Nummern[1] + Nummern[2] + Nummern[3];

                // Example: digits 1, 2, 3, 4 with bit 0x08 set in buffer[1] and buffer[5] give
                // 1234 * -1 * 0.01 = -12.34.
                _measurement *= Negativ;
                _measurement *= Factor;

                return _measurement;
            }
        }

        public void SetBuffer(byte[] Buffer)
        {
            // Callers must pass at least 13 bytes: Unit reads buffer[12] and GetNumber(4) reads
            // bytes 7 and 8.
            buffer = Buffer;
        }


        /// <summary>
        /// A digit of 1 to 4 selects bytes nPosition - 1 and nPosition, so digit 2 reads buffer[3]
        /// and buffer[4]. A digit of 0 gives offset -1, and BlockCopy throws.
        /// </summary>
        public int GetNumber(short digit)
        {
            int i = -1;
            int nKontrolle = 0, nEingang = 0;
            byte[] cDummy = new byte[2];
            int nPosition = digit * 2;

            Buffer.BlockCopy(buffer, nPosition - 1, cDummy, 0, 2);
            // Only low nibbles are compared. Each digit accepts two first-nibble values that
            // differ only in 0x08, the bit Negativ and Factor read, so a sign or point leaves the
            // digit unchanged.
            nKontrolle = cDummy[0] & 0x0F;
            nEingang = cDummy[1] & 0x0F;
            // No two tested pairs are equal, so at most one branch matches. With none, as for a
            // blank digit, i stays -1. Example: low nibbles 0x0F and 0x0D give 0.
            if ((nKontrolle == 0x07 && nEingang == 0x0D) || (nKontrolle == 0x0F && nEingang == 0x0D))
            {
                i = 0;
            }
            if ((nKontrolle == 0x00 && nEingang == 0x05) || (nKontrolle == 0x08 && nEingang == 0x05))
            {
                i = 1;
            }
            if ((nKontrolle == 0x05 && nEingang == 0x0B) || (nKontrolle == 0x0D && nEingang == 0x0B))
            {
                i = 2;
            }
            if ((nKontrolle == 0x01 && nEingang == 0x0F) || (nKontrolle == 0x09 && nEingang == 0x0F))
            {
                i = 3;
            }
            if ((nKontrolle == 0x02 && nEingang == 0x07) || (nKontrolle == 0x0A && nEingang == 0x07))
            {
                i = 4;
            }
            if ((nKontrolle == 0x03 && nEingang == 0x0E) || (nKontrolle == 0x0B && nEingang == 0x0E))
            {
                i = 5;
            }
            if ((nKontrolle == 0x07 && nEingang == 0x0E) || (nKontrolle == 0x0F && nEingang == 0x0E))
            {
                i = 6;
            }
            if ((nKontrolle == 0x01 && nEingang == 0x05) || (nKontrolle == 0x09 && nEingang == 0x05))
            {
                i = 7;
            }
            if ((nKontrolle == 0x07 && nEingang == 0x0F) || (nKontrolle == 0x0F && nEingang == 0x0F))
            {
                i = 8;
            }
            if ((nKontrolle == 0x03 && nEingang == 0x0F) || (nKontrolle == 0x0B && nEingang == 0x0F))
            {
                i = 9;
            }

            return i;
        }
    }
}
