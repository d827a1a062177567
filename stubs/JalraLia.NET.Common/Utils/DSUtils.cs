// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): general string and shell helpers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace JalraLia.NET.Common.Utils
{
    public static class DSUtils
    {
        // Base64 of the string's UTF-16 code units, as the engine reads its maps.
        public static string StrToBase64(string str)
        {
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(str ?? ""));
        }

        public static string Base64ToStr(string base64)
        {
            return Encoding.Unicode.GetString(Convert.FromBase64String(base64 ?? ""));
        }

        // A zero-terminated UTF-16 buffer as the engine's structures carry it.
        public static string GetStringFromUshortArray(this ushort[] chars)
        {
            return chars == null ? "" : new string(chars.TakeWhile(c => c != 0).Select(c => (char)c).ToArray());
        }

        public static void GoUrl(this string url)
        {
            Process.Start(url);
        }

        public static void GoUrl(this Uri uri)
        {
            Process.Start(uri.AbsoluteUri);
        }

        public static bool CheckEmail(string email)
        {
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        // Splits "host:port"; the port stays as it is when the string names none.
        public static void ParseHostString(string hostString, ref string host, ref int port)
        {
            int colon = hostString.LastIndexOf(':');
            host = colon < 0 ? hostString : hostString.Substring(0, colon);
            if (colon >= 0)
                int.TryParse(hostString.Substring(colon + 1), out port);
        }

        // Creates the file's folder and tries the file there (a file made here is removed on close).
        public static bool TryCreateFolderAndFile(string path)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (!File.Exists(path))
                    File.Create(path, 1, FileOptions.DeleteOnClose).Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // The last count elements (System.Linq has no TakeLast on .NET Framework).
        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int count)
        {
            Queue<T> last = new Queue<T>();
            foreach (T item in source)
            {
                last.Enqueue(item);
                if (last.Count > count)
                    last.Dequeue();
            }
            return last;
        }
    }
}
