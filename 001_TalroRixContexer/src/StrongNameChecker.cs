/*
 * Checks an assembly's strong name. A StrongName is built from the assembly's public key token,
 * name and version, and the text of its key blob is compared with a fixed expected string.
 * GetExpectedPublicKey returns that text on a match and null otherwise, while VerifyPublicKey
 * throws on a mismatch.
 */
using System;
using System.Reflection;
using System.Security.Permissions;
using System.Security.Policy;

namespace TalroRix.Contexer
{
    /// <summary>
    /// アセンブリの厳密名を検査します。
    /// </summary>
    internal static class StrongNameChecker
    {
        private static StrongName GetStrongName(Assembly assembly)
        {
            AssemblyName name = assembly.GetName();
            byte[] token = name.GetPublicKeyToken();
            // An assembly without a token throws NotSupportedException from both checks.
            if (token == null)
            {
                throw new NotSupportedException();
            }
            return new StrongName(new StrongNamePublicKeyBlob(token), name.Name, name.Version);
        }

        /// <summary>
        /// 公開キーが期待値と一致すればそれを、一致しなければ null を返します。
        /// </summary>
        internal static string GetExpectedPublicKey(Assembly assembly)
        {
            string key = GetStrongName(assembly).PublicKey.ToString();
            if (key == "CC52AAEC673CA921")
            {
                return key;
            }
            return null;
        }

        /// <summary>
        /// 公開キーが期待値と一致しなければ例外を投げます。
        /// </summary>
        internal static void VerifyPublicKey(Assembly assembly)
        {
            string key = GetStrongName(assembly).PublicKey.ToString();
            if (key != "CC52AAEC673CA921")
            {
                // The exception message carries the key text that did not match.
                throw new Exception(key);
            }
        }
    }
}
