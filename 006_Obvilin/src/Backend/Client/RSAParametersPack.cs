/*
 * Serializable copy of the eight RSAParameters byte arrays, with RSAKeyExtensions converting
 * between it and an RSA instance. ToPack reads a key through ExportParameters, and FromPack
 * rebuilds it through ImportParameters. The pack stores the fields in alphabetical order at keys 0
 * to 7: D, DP, DQ, Exponent, InverseQ, Modulus, P, Q.
 */
using MessagePack;
using System;
using System.Security.Cryptography;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class RSAParametersPack
    {
        /// <summary>
        /// The argument order follows the key order, not the order RSAParameters lists its fields.
        /// </summary>
        public RSAParametersPack(byte[] d, byte[] dp, byte[] dq, byte[] exponent, byte[] inverseQ, byte[] modulus, byte[] p, byte[] q)
        {
            this.D = d;
            this.DP = dp;
            this.DQ = dq;
            this.Exponent = exponent;
            this.InverseQ = inverseQ;
            this.Modulus = modulus;
            this.P = p;
            this.Q = q;
        }

        [Key(0)]
        public byte[] D { get; }


        [Key(1)]
        public byte[] DP { get; }


        [Key(2)]
        public byte[] DQ { get; }


        [Key(3)]
        public byte[] Exponent { get; }


        [Key(4)]
        public byte[] InverseQ { get; }


        [Key(5)]
        public byte[] Modulus { get; }


        [Key(6)]
        public byte[] P { get; }


        [Key(7)]
        public byte[] Q { get; }
    }

    internal static class RSAKeyExtensions
    {
        /// <summary>
        /// Any exception raised while building or importing the parameters, including one from a
        /// null pack, is caught and rethrown as a single generic exception without the inner one.
        /// </summary>
        internal static void FromPack(this RSA rsa, RSAParametersPack pack)
        {
            try
            {
                RSAParameters rsaParameters = new RSAParameters()
                {
                    Modulus = pack.Modulus,
                    Exponent = pack.Exponent,
                    P = pack.P,
                    Q = pack.Q,
                    DP = pack.DP,
                    DQ = pack.DQ,
                    InverseQ = pack.InverseQ,
                    D = pack.D
                };

                rsa.ImportParameters(rsaParameters);
            }
            catch
            {
                throw new Exception("Invalid packed RSA key.");
            }
        }

        /// <summary>
        /// With includePrivateParameters false, ExportParameters leaves the private fields null, so
        /// the pack holds only Modulus and Exponent, and FromPack on it imports a public-only key.
        /// </summary>
        internal static RSAParametersPack ToPack(this RSA rsa, bool includePrivateParameters)
        {
            RSAParameters rsaParameters = rsa.ExportParameters(includePrivateParameters);

            return new RSAParametersPack(rsaParameters.D, rsaParameters.DP, rsaParameters.DQ, rsaParameters.Exponent, rsaParameters.InverseQ, rsaParameters.Modulus, rsaParameters.P, rsaParameters.Q);
        }
    }
}
