/*
 * Hashes strings with BCrypt and checks a string against a stored BCrypt hash.
 */
using System;
using BCrypt.Net;

namespace Norvilia.Models
{
    public class CommonBCryptModel
    {
        public string GenHash(string plaintext)
        {
            return BCrypt.Net.BCrypt.HashPassword(plaintext);
        }

        public bool VerifyHash(string plaintext, string hash)
        {
            bool ret = false;
            // Any exception from Verify is caught and ret keeps its initial false, so a failed
            // call reads as a mismatch.
            try
            {
                ret = BCrypt.Net.BCrypt.Verify(plaintext, hash, false, HashType.SHA384);
            }
            catch (Exception e)
            {
            }
            return ret;
        }
    }
}
