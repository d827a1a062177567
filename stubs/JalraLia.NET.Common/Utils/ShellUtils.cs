// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): shell helpers.
using System;
using System.IO;

namespace JalraLia.NET.Common.Utils
{
    public static class ShellUtils
    {
        // Puts a shortcut to the folder into the user's Explorer favourites (the Links folder).
        public static void AddToFavorites(string path)
        {
            string links = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Links");
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic link = shell.CreateShortcut(Path.Combine(links, Path.GetFileName(path.TrimEnd('\\')) + ".lnk"));
            link.TargetPath = path;
            link.Save();
        }
    }
}
