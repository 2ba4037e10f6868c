// Stand-in for IKVM's java.math.BigInteger: the decimal-string constructor CryptoManager.cs calls,
// over System.Numerics.BigInteger.
namespace java.math
{
    public class BigInteger
    {
        internal readonly System.Numerics.BigInteger value;

        public BigInteger(string val)
        {
            value = System.Numerics.BigInteger.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        public override string ToString() { return value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
    }
}

namespace java.util
{
    /// <summary>
    /// EFTMain.cs has "using java.util;" but uses nothing from it; this type only makes the namespace
    /// exist, as the IKVM assembly does.
    /// </summary>
    public static class Namespace
    {
    }
}
