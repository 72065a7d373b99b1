/*
 * Generates, checks and converts product keys. A key is a byte array of five to eight bytes with
 * no zero byte, whose last byte is the XOR of the others. A key is stored as an Int64 in which the
 * first byte is the lowest-order byte, and ToLong and ToByteArray convert between the two forms in
 * opposite directions. The length of newly generated keys is static state, shared by every caller
 * and held within the min..max range. Only OvěřProduktovýKlíč checks length and checksum; the
 * constructors reject bad values only through the conversions.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ZallaDor.eSojka.Common
{
    public class ProduktovýKlíč
    {
        /// <summary>
        /// The key value is set once in a constructor; ToLong returns it, and ToByteArray and
        /// ToBase32 convert it back.
        /// </summary>
        private readonly Int64 hodnota;
        private static int _minDélkaKlíče = 5;
        private static int _maxDélkaKlíče = 8;
        /// <summary>
        /// Generuj uses this length. It is static, so a change made by one caller, tests included,
        /// applies to every later generation.
        /// </summary>
        private static int _délkaKlíče = 5;

        public static int délkaKlíče
        {
            get
            {
                return _délkaKlíče;
            }
            set
            {
                // Values outside 5..8 throw ArgumentException and leave the current length
                // unchanged.
                if (value >= minDélkaKlíče && value <= maxDélkaKlíče)
                {
                    _délkaKlíče = value;
                }
                else
                {
                    throw new ArgumentException(value.ToString() + 
                        " není platná délka produktového klíče. Délka produktového klíče musí být v rozmezí " + 
                        minDélkaKlíče.ToString() + ".." + maxDélkaKlíče.ToString(), "délkaKlíče");
                }
            }
        }

        public static int minDélkaKlíče
        {
            get
            {
                return _minDélkaKlíče;
            }
        }

        public static int maxDélkaKlíče
        {
            get
            {
                return _maxDélkaKlíče;
            }
        }
        

        /// <summary>
        /// Vytvoří byte pole s délkou produktového klíče
        /// </summary>
        private static Byte[] GenerujProduktovýKlíč()
        {
            // All bytes but the last are random; the last holds their XOR as a checksum.
            Byte[] produktovýKlíč = new Byte[délkaKlíče];

            Byte checksum = 0;

            using (RandomNumberGenerator rnd = RandomNumberGenerator.Create())
            {
                Byte[] jeden = new Byte[1];

                for (int i = 0; i < (produktovýKlíč.Length - 1); i++)
                {
                    // Redraws until the byte is non-zero, because ToLong rejects any zero byte and
                    // OvěřProduktovýKlíč rejects zeros among the data bytes.
                    do
                    {
                        rnd.GetBytes(jeden);
                    }
                    while (jeden[0] == 0);

                    produktovýKlíč[i] = jeden[0];
                    checksum = (Byte)(checksum ^ produktovýKlíč[i]);
                }
            }

            produktovýKlíč[produktovýKlíč.Length - 1] = checksum;
            return produktovýKlíč;            
        }

        /// <summary>
        /// Konvetuje klíč v byte[] na long
        /// </summary>
        /// <param name="produktovýKlíčByte">
        /// Produktový klíč v byte[]
        /// </param>
        /// <returns>
        /// hodnota produktového klíče v long
        /// </returns>
        public static Int64 ToLong(Byte[] produktovýKlíčByte)
        {
            Int64 Hodnota = 0;

            // Walks from the last byte to the first, shifting the total left one byte each time,
            // so the first byte ends up lowest. For example, {0x01,0x02,0x03} gives 0x030201.
            // Eight bytes fill all 64 bits, so eight 0xFF bytes give -1.
            for (int i = produktovýKlíčByte.Length - 1; i >= 0; i--)
            {
                // ToByteArray treats a zero byte as the end of the key, so a zero here could not
                // survive the trip back and is rejected.
                if (produktovýKlíčByte[i] == 0)
                {
                    throw new ArgumentException("Parametr není ve správném formátu produktového klíče.", "produktovýKlíčByte");
                }
                Hodnota <<= 8;
                Hodnota += produktovýKlíčByte[i];
            }

            return Hodnota;
        }
        
        /// <summary>
        /// Získá hodntou produktového klíče v long
        /// </summary>
        public Int64 ToLong()
        {
            return hodnota;
        }

        /// <summary>
        /// Konvetuje klíč v long na byte[]
        /// </summary>
        /// <param name="produktovýKlíčLong">
        /// Produktový klíč v long
        /// </param>
        /// <returns>
        /// Produktový klíč v byte[]
        /// </returns>
        public static Byte[] ToByteArray(Int64 produktovýKlíčLong)
        {
            Byte[] pole = new Byte[8];

            Int64 rozdíl = 0;
            int délka = 0;

            rozdíl = produktovýKlíčLong;
            // Takes the lowest byte. The loop emits bytes from the low end until it meets a zero
            // byte, so 0x030201 yields {0x01,0x02,0x03} and 0 yields an empty array.
            rozdíl = rozdíl & ((Int64)255);

            while (rozdíl > 0)
            {
                produktovýKlíčLong = produktovýKlíčLong >> 8;
                // The mask keeps the low 56 bits, so after the arithmetic shift a negative value
                // brings no sign bits back into the top byte. This lets -1 decode to eight 0xFF
                // bytes and then stop.
                produktovýKlíčLong = produktovýKlíčLong & ((Int64)72057594037927935);
                pole[délka] = (Byte)(rozdíl);
                délka++;
                rozdíl = produktovýKlíčLong;
                rozdíl = rozdíl & ((Int64)255);
            }

            // Bits left over after the first zero byte mean a zero sat between non-zero bytes, as
            // in 0x010002, which no key may contain.
            if (produktovýKlíčLong > 0)
            {
                throw new ArgumentException("Parametr není ve správném formátu produktového klíče.", "produktovýKlíčLong");
            }

            // Copies only the bytes found, so the result is as long as the key, not eight bytes.
            Byte[] výstupnípole = new Byte[délka];

            for (int i = 0; i < délka; i++)
            {
                výstupnípole[i] = pole[i];
            }
                        
            return výstupnípole;
        }

        public Byte[] ToByteArray()
        {
            return ToByteArray(hodnota);
        }

        public String ToBase32()
        {
            return Base32Transform.ToBase32(ToByteArray(hodnota));
        }

        /// <summary>
        /// ověří, zda poslaný parametr je správně zformátovaný produktový klíč
        /// </summary>
        /// <param name="produktovýKlíč"> Prdotový klíč k ověření</param>
        public static void OvěřProduktovýKlíč(byte[] produktovýKlíč)
        {
            if (produktovýKlíč == null)
            {
                throw new ArgumentNullException("produktovýKlíč","Parametr není ve správném formátu produktového klíče (null).");
            }
            // Length is checked against the min..max range, not against the current délkaKlíče, so
            // keys of any allowed length pass.
            if (((produktovýKlíč.Length < minDélkaKlíče) || (produktovýKlíč.Length > maxDélkaKlíče)))
            {
                throw new ArgumentException("Parametr není ve správném formátu produktového klíče " 
                    + "(délka musí být v rozsahu " + minDélkaKlíče.ToString() + ".." + maxDélkaKlíče.ToString() + ").", "produktovýKlíč");
            }

            Byte checksum = 0;

            // XORs the data bytes while rejecting zeros. The last byte is not tested for zero
            // here; it is only compared with the checksum.
            for (int i = 0; i < (produktovýKlíč.Length - 1); i++)
            {
                if (produktovýKlíč[i] == 0)
                {
                    throw new ArgumentException("Parametr není ve správném formátu produktového klíče (klíč obsahuje 0).", "produktovýKlíč");
                }
                checksum = (Byte)(checksum ^ produktovýKlíč[i]);                
            }
                        
            if (checksum != produktovýKlíč[produktovýKlíč.Length - 1])
            {
                throw new ArgumentException("Parametr není ve správném formátu produktového klíče (nesouhlasí kontrolní součet).", "produktovýKlíč");
            }
        }

        /// <summary>
        /// Vygeneruje nový Produktový klíč
        /// </summary>
        /// <returns>Nový Produktový klíč</returns>
        public static Byte[] Generuj()
        {
            return GenerujProduktovýKlíč();
        }

        #region konstruktor
        public ProduktovýKlíč(Byte[] data)
        {
            // ToLong rejects zero bytes but checks neither length nor checksum; OvěřProduktovýKlíč
            // does those checks.
            hodnota = ToLong(data);
        }

        public ProduktovýKlíč(long data)
        {
            // Called only for its exception: a value whose bytes are not a valid key throws before
            // it is stored, and the array is discarded.
            ToByteArray(data);
            hodnota = data;
        }
        #endregion
    }
}
