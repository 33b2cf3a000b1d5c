/*
 * Converts byte arrays to and from Base64 text with Convert; Decode throws FormatException on
 * malformed input.
 */
using System;

namespace Norvilia.Models
{
    public class CommonBase64Model
    {
        public string Encode(byte[] src)
        {
            return Convert.ToBase64String(src);
        }

        public byte[] Decode(string src)
        {
            return Convert.FromBase64String(src);
        }
    }
}
