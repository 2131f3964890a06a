/*
 * Fills 16 bytes from a new cryptographic generator, which is disposed on every call, and turns
 * them unchanged into a Guid, version bits included.
 */
using System;
using System.Security.Cryptography;

namespace Selnomex.Dranelia.Common
{
    /// <summary>
    /// Values from a cryptographic random generator.
    /// </summary>
    public class CryptoRandom
    {
        public Guid GetGuid()
        {
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return new Guid(bytes);
        }
    }
}
