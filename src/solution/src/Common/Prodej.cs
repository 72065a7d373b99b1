/*
 * Holds a record of a product key sold to a user: the key, the time of sale, the product id and
 * name, the licence count and a note. The constructor fixes the key, time and product id as
 * read-only fields, while the name, note and licence count can be set afterwards. Equals compares
 * every field, but compares keys by their long value and treats times up to one second apart as
 * equal. GetHashCode uses only the key value, so objects that Equals treats as equal share a hash
 * code.
 */
using System;

namespace ZallaDor.eSojka.Common
{
    /// <summary>
    /// Informace o prodeji produktového klíče uživateli
    /// </summary>
    [Serializable]
    public class Prodej
    {
        #region data
        /// <summary>
        /// Equals and GetHashCode use this only through its ToLong value, so two key objects with
        /// the same value count as the same key.
        /// </summary>
        public readonly ProduktovýKlíč ProduktovýKlíč;

        public readonly DateTime DatumČas;

        public readonly int ProduktId;
        
        public string ProduktNázev;

        /// <summary>
        /// Starts empty, and the setter turns null into an empty string, so the note is never null
        /// and Equals can compare it directly.
        /// </summary>
        private string _poznámka = string.Empty;
        public string Poznámka
        {
            get
            {
                return _poznámka;
            }
            set
            {
                if (value == null)
                {
                    _poznámka = string.Empty;
                }
                else
                {
                    _poznámka = value;
                }
            }
        }
        
        public int PočetLicencí;
        #endregion 
        public Prodej(
            ProduktovýKlíč produktovýKlíč, 
            DateTime datumČas, 
            int produktId, 
            int početLicencí)
        {
            ProduktovýKlíč = produktovýKlíč;
            DatumČas = datumČas;
            ProduktId = produktId;
            PočetLicencí = početLicencí;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // This is an exact type check, so a subclass instance never equals a plain Prodej,
            // even with the same data.
            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            Prodej other = obj as Prodej;

            // u pokusu o serializaci/deserializaci, nedochází ke správnému převodu parametru 
            // v produktovýKlíč na byte[] a zpátky a při zpětném převodu potom dochází k chybám
            // (rozdělení délky klíče na klíče jiné délky a chybné hodnoty) 
            if (!this.ProduktovýKlíč.ToLong().Equals(other.ProduktovýKlíč.ToLong()))
            {
                return false;
            }

            // Example: the times 10:00:00.2 and 10:00:01.0 differ by -0.8 s and pass, while times
            // 1.5 s apart fail.
            double rozdíl = DatumČas.Subtract(other.DatumČas).TotalSeconds;
            // chybný rozíl času mezi konstruktorem objektu a uložení do databáze o max -+1 sec               
            if (rozdíl < -1 || rozdíl > 1)            
            {
                return false;
            }

            if (!this.ProduktId.Equals(other.ProduktId))
            {
                return false;
            }

            // Two null names count as equal; otherwise both must be the same string.
            if (this.ProduktNázev != null || other.ProduktNázev != null)
            {
                if (!object.Equals(this.ProduktNázev, other.ProduktNázev))
                {
                    return false;
                }
            }
                                   
            if (!this.PočetLicencí.Equals(other.PočetLicencí))
            {
                return false;
            }

            if (!object.Equals(this._poznámka, other._poznámka))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return this.ProduktovýKlíč.ToLong().GetHashCode();
        }
        
    }
}
