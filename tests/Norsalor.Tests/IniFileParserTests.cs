/*
 * Round-trips an INI file through IniFileParser. It reads a temporary file with a comment, a blank
 * line and a Debug section split into two blocks. It then writes one key into an existing section
 * and one into a new section, saves, and reloads the file to check the values, the section order
 * and that the leading comment survives.
 */
using System.IO;
using Rainbow;
using Xunit;

namespace Norsalor.Tests
{
    public class IniFileParserTests
    {
        [Fact]
        public void SectionsAreReadWrittenAndSavedToTheFile()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "; settings\n[Debug]\nDomain =localhost:5001\n\n[Norsalor]\nUpdateURL=https://localhost/update.ini\n[Debug]\nThrowException=true\n");
                var ini = IniFileParser.FromFile(path);

                // Section lookup ignores case here ("debug" finds [Debug]), and the space in
                // "Domain =" is not part of the key.
                Assert.Equal("localhost:5001", ini.GetValue("Domain", "debug"));
                Assert.Equal("none", ini.GetValue("ActivationKey", "Norsalor", "none"));
                Assert.Equal("none", ini.GetValue("Domain", "Missing", "none"));

                ini.WriteValue("ActivationKey", "Norsalor", "key=1");
                ini.WriteValue("Token", "Auth", "abc");
                ini.Save();

                var saved = IniFileParser.FromFile(path);
                // The two [Debug] blocks come back as one section listed once, in first-seen
                // order, with the new Auth section last.
                Assert.Equal(new[] { "Debug", "Norsalor", "Auth" }, saved.GetSections());
                Assert.Equal("key=1", saved.GetValue("ActivationKey", "Norsalor"));
                Assert.Equal("https://localhost/update.ini", saved.GetValue("UpdateURL", "Norsalor"));
                Assert.Equal("abc", saved.GetValue("Token", "Auth"));
                Assert.Equal("localhost:5001", saved.GetValue("Domain", "Debug"));
                Assert.Equal("true", saved.GetValue("ThrowException", "Debug"));
                Assert.StartsWith("; settings", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
