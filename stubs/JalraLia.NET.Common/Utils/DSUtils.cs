// Stand-in for the maker's shared library (JalraLia.NET.Common): general string and shell helpers.
using System;
using System.Text;

namespace JalraLia.NET.Common.Utils
{
    public static class DSUtils
    {
        /// <summary>Base64 of the string's UTF-16 code units, as the engine reads its maps.</summary>
        public static string StrToBase64(string str)
        {
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(str ?? ""));
        }

        public static string Base64ToStr(string base64)
        {
            return Encoding.Unicode.GetString(Convert.FromBase64String(base64 ?? ""));
        }
    }
}
