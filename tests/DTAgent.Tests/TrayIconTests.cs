/*
 * Finds App.xaml by walking up from the test output folder and reads the file name that
 * UltraAppIcon points to. It then looks up that name in the assembly's DTAgent.g.resources and
 * checks that the stream loads as a 16×16 icon.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;
using DTAgent.App;
using Xunit;

namespace DTAgent.Tests
{
    public class TrayIconTests
    {
        [Fact]
        public void TheTrayIconResourceIsIconData()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs parent folders until one contains a DTAgent folder, which is taken as the
            // repository root.
            while (!Directory.Exists(Path.Combine(dir.FullName, "DTAgent")))
                dir = dir.Parent;
            string appXaml = File.ReadAllText(Path.Combine(dir.FullName, "DTAgent", "src", "App", "App.xaml"));
            // WPF stores the keys in .g.resources in lower case, so the name from the pack URI is
            // lower-cased to match.
            string key = Regex.Match(appXaml, "x:Key=\"UltraAppIcon\" UriSource=\"pack://application:,,,/DTAgent;component/([^\"]+)\"").Groups[1].Value.ToLowerInvariant();

            // The tray-icon package makes the icon from the resource's stream this way.
            using (var resources = typeof(TrayUserPreferences).Assembly.GetManifestResourceStream("DTAgent.g.resources"))
            using (var reader = new ResourceReader(resources))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    if ((string)entry.Key == key)
                    {
                        using (var icon = new System.Drawing.Icon((Stream)entry.Value, new System.Drawing.Size(16, 16)))
                            Assert.Equal(16, icon.Width);
                        return;
                    }
                }
            }
            // Reached only when no resource key matches.
            Assert.Fail("no resource " + key);
        }
    }
}
