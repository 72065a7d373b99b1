/*
 * NUnit tests for ProduktovýKlíč. They cover the range check on the static key length, the length
 * of generated keys, rejection of zero bytes, the round trip between byte array and Int64, and the
 * validity check. Because délkaKlíče is static, several tests reset it to 5 at the end so that
 * later tests start from the same length.
 */
using NUnit.Framework;

namespace ZallaDor.eSojka.Common
{
    [TestFixture]
    public class ProduktovýKlíč_Test
    {
        [Test]
        [ExpectedException(typeof(System.ArgumentException))]
        public void ProduktovýKlíč_TestMaláDélkaKlíče()
        {
            // Below the minimum of 5, so the setter must throw ArgumentException.
            ProduktovýKlíč.délkaKlíče = -5;
        }

        [Test]
        [ExpectedException(typeof(System.ArgumentException))]
        public void ProduktovýKlíč_TestVelkáDélkaKlíče()
        {
            // Above the maximum of 8, so the setter must throw.
            ProduktovýKlíč.délkaKlíče = 300;
        }

        [Test]
        public void ProduktovýKlíč_TestMaxDélkaKlíče()
        {
            // 7 is within range, so the test passes if the setter returns without an exception.
            ProduktovýKlíč.délkaKlíče = 7;
        }

        [Test]
        public void ProduktovýKlíč_TestMinDélkaKlíče()
        {
            ProduktovýKlíč.délkaKlíče = 5;
        }

        [Test]
        public void ProduktovýKlíč_TestUloženéHodnoty()
        {
            ProduktovýKlíč.délkaKlíče = 6;
            Assertion.AssertEquals(ProduktovýKlíč.délkaKlíče, 6);
        }

        [Test]
        public void ProduktovýKlíč_TestGenerujMin()
        {
            ProduktovýKlíč.délkaKlíče = 5;
            byte[] produktovýKlíč = ProduktovýKlíč.Generuj();
            Assertion.Assert("Neodpovídá délka vygenerovaného produktového klíče s property délkaKlíče", ProduktovýKlíč.délkaKlíče == produktovýKlíč.Length);
        }

        [Test]
        public void ProduktovýKlíč_TestGenerujMax()
        {
            ProduktovýKlíč.délkaKlíče = 8;
            byte[] produktovýKlíč = ProduktovýKlíč.Generuj();
            Assertion.Assert("Neodpovídá délka vygenerovaného produktového klíče s property délkaKlíče", ProduktovýKlíč.délkaKlíče == produktovýKlíč.Length);
        }

        [Test]
        [ExpectedException(typeof(System.ArgumentException))]
        public void ProduktovýKlíč_TestRozpoznáníKlíčeMetodyToLong()
        {
            ProduktovýKlíč.délkaKlíče = 5;
            byte[] produktovýKlíč = ProduktovýKlíč.Generuj();
            // A zero in a data byte must make ToLong throw, whatever the other bytes hold.
            produktovýKlíč[3] = 0;

            ProduktovýKlíč.ToLong(produktovýKlíč);            
        }
                        
        [Test]
        public void ProduktovýKlíč_TestMaxLongToByteArray()
        {
            ProduktovýKlíč.délkaKlíče = 8;
            // Eight 0xFF bytes become -1 as an Int64. Converting back exercises the sign masking
            // in ToByteArray and must return all eight bytes.
            byte[] pole = new byte[8] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            long hodnota = ProduktovýKlíč.ToLong(pole);
            byte[] poleVýsledná = ProduktovýKlíč.ToByteArray(hodnota);

            for (int i = 0; i < ProduktovýKlíč.délkaKlíče; i++)
            {
                Assertion.AssertEquals((int)pole[i], (int)poleVýsledná[i]);
            }
            // Resets the shared static length so that later tests start from 5.
            ProduktovýKlíč.délkaKlíče = 5;
        }

        [Test] 
        public void ProduktovýKlíč_TestToLongAZpátkyToByteArray()
        {
            // Runs the round trip for each allowed length: 5, 6, 7 and 8.
            for (int a = 5; a < 9; a++)
            {
                ProduktovýKlíč.délkaKlíče = a;
                byte[] pole = ProduktovýKlíč.Generuj();
                long hodnota = ProduktovýKlíč.ToLong(pole);
                byte[] poleVýsledná = ProduktovýKlíč.ToByteArray(hodnota);

                for (int i = 0; i < ProduktovýKlíč.délkaKlíče; i++)
                {
                    Assertion.AssertEquals((int)pole[i], (int)poleVýsledná[i]);
                }
            }
            ProduktovýKlíč.délkaKlíče = 5;
        }

        [Test]
        public void ProduktovýKlíč_TestJePKValidníAno()
        {
            // Uses whatever délkaKlíče is current; the validity check accepts any length in the
            // allowed range.
            byte[] produktovýKlíč = ProduktovýKlíč.Generuj();

            ProduktovýKlíč.OvěřProduktovýKlíč(produktovýKlíč);            
        }

        [Test]
        [ExpectedException(typeof(System.ArgumentException))]
        public void ProduktovýKlíč_TestJePKValidníNe()
        {
            byte[] produktovýKlíč = ProduktovýKlíč.Generuj();            
            // Overwrites the checksum byte with 0 and expects the check to throw
            // ArgumentException.
            produktovýKlíč[produktovýKlíč.Length - 1] = 0;
            ProduktovýKlíč.OvěřProduktovýKlíč(produktovýKlíč);
        }

        [Test]
        [ExpectedException(typeof(System.ArgumentNullException))]
        public void ProduktovýKlíč_TestJePKValidníNull()
        {
            // A null array must raise ArgumentNullException before any length or checksum test.
            byte[] produktovýKlíč = null;
            ProduktovýKlíč.OvěřProduktovýKlíč(produktovýKlíč);
        }
    }        
}
