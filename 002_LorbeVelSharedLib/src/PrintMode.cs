/*
 * Two print flags with value equality: == and != compare both flags, Equals defers to ==, and
 * GetHashCode packs the flags into 0 to 3, so equal modes hash equally.
 */
namespace LorbeVelSharedLib
{
    public class PrintMode
    {
        public bool Duplex { get; set; }
        public bool Colored { get; set; }

        public static bool operator == (PrintMode pm1, PrintMode pm2)
        {
            // A null operand gives a null bool?, which differs from both true and false, so null
            // equals only null.
            if(pm1?.Duplex != pm2?.Duplex) return false;
            if(pm1?.Colored != pm2?.Colored) return false;
            return true;
        }

        public static bool operator != (PrintMode pm1, PrintMode pm2)
        {
            if(pm1?.Duplex != pm2?.Duplex) return true;
            if(pm1?.Colored != pm2?.Colored) return true;
            return false;
        }

        public override bool Equals (object obj)
        { 
            // Rejects null and other types before the cast; the comparison then uses the
            // overloaded ==.
            if(obj == null) return false;
            else if(!(obj is PrintMode)) return false;
            else return this == (PrintMode)obj;
        } 

        public override int GetHashCode ()
        {
            int i = 0;
            // Duplex adds 1 and Colored adds 2: duplex monochrome gives 1, both flags give 3.
            if(Duplex)  i += 1;
            if(Colored) i += 2;
            return i;
        }

    }
}
