// Stands for the second-factor library's time-based one-time code (RFC 6238 TOTP, HMAC-SHA1).
using System;
using System.Security.Cryptography;

namespace Norvano.VW.RT.Mail.SecondFactor
{
    public static class TimeBasedOneTimeCode
    {
        /// <summary>The code of the current time step of <paramref name="timeStepSeconds"/>, with <paramref name="digits"/> digits.</summary>
        public static int GetPasscode(byte[] secret, int timeStepSeconds, int digits)
        {
            return Compute(secret, CurrentStep(timeStepSeconds), digits);
        }

        /// <summary>True when <paramref name="code"/> matches the current step or one within <paramref name="window"/> steps of it.</summary>
        public static bool IsValid(byte[] secret, int code, int window, int timeStepSeconds, int digits)
        {
            long step = CurrentStep(timeStepSeconds);
            for (long i = step - window; i <= step + window; i++)
            {
                if (Compute(secret, i, digits) == code)
                    return true;
            }
            return false;
        }

        private static long CurrentStep(int timeStepSeconds)
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds / timeStepSeconds;
        }

        private static int Compute(byte[] secret, long step, int digits)
        {
            byte[] counter = BitConverter.GetBytes(step);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(counter);
            byte[] hash;
            using (HMACSHA1 hmac = new HMACSHA1(secret))
                hash = hmac.ComputeHash(counter);
            int offset = hash[hash.Length - 1] & 0x0F;
            int binary = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            return (int)(binary % (long)Math.Pow(10, digits));
        }
    }
}
