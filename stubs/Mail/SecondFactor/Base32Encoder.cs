// Stands for the second-factor library's Base32 codec (RFC 4648 alphabet A-Z, 2-7, '=' padding),
// used for the users' shared secret keys.
using System;
using System.Text;

namespace Norvano.VW.RT.Mail.SecondFactor
{
    public class Base32Encoder
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>Encodes bytes as Base32, padded with '=' to a multiple of 8 characters.</summary>
        public string Encode(byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    sb.Append(Alphabet[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }
            if (bits > 0)
                sb.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            while (sb.Length % 8 != 0)
                sb.Append('=');
            return sb.ToString();
        }

        /// <summary>Decodes Base32 text; case, padding and spaces are ignored, other characters throw.</summary>
        public byte[] Decode(string text)
        {
            string data = text.Replace("=", string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
            byte[] result = new byte[data.Length * 5 / 8];
            int buffer = 0, bits = 0, index = 0;
            foreach (char c in data)
            {
                int value = Alphabet.IndexOf(c);
                if (value < 0)
                    throw new FormatException("Invalid Base32 character '" + c + "'.");
                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8)
                {
                    result[index++] = (byte)(buffer >> (bits - 8));
                    bits -= 8;
                }
            }
            return result;
        }
    }
}
