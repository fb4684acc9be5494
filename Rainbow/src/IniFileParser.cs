using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Rainbow
{
    /// <summary>
    /// Initialization file operation class.
    /// </summary>
    /// <example>
    /// Load from file:
    /// <code>var ini = IniFileParser.FromFile("xxx.ini");</code>
    /// Load from text:
    /// <code>
    /// var ini = IniFileParser.FromText(@"headerkey=headervalue
    /// ;comments
    /// 
    /// [section]
    /// sectionkey1=value1
    /// sectionkey2 =value2
    /// sectionkey3=
    /// encryptkey=encryptvalue");
    /// </code>
    /// Read an item value:
    /// <code>var v = ini.GetValue("xx");</code>
    /// <code>var v = ini.GetValue("xx", "section");</code>
    /// <code>var v = ini.GetValue("xx", "section", "defaultvalue");</code>
    /// Read keys of a section:
    /// <code>var v = ini.GetKeys("section")</code>
    /// Read a encrypt item value:
    /// <code>var v = ini.GetEncryptValue("xx");</code>
    /// <code>var v = ini.GetEncryptValue("xx", "section");</code>
    /// <code>var v = ini.GetEncryptValue("xx", "section", "defaultvalue");</code>
    /// Write an item value:
    /// <code>ini.WriteValue("xx", "valuetext");</code>
    /// Write a encrypted entry value:
    /// <code>ini.WriteEncryptValue("xx", "encryptedvalue");</code>
    /// Save to file:
    /// <code>ini.Save();</code>
    /// Save to text:
    /// <code>var text = ini.Save();</code>
    /// </example>
    public class IniFileParser
    {
        /// <summary>
        /// Section names and keys compare case-insensitively, so "[Main]" and "[main]" share one
        /// entry. The empty name "" holds the header block: lines read before the first section
        /// header.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> ini = new Dictionary<string, Dictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);
        private string filePath;
        private string content;
        private bool useTextOnly;


        /// <summary>
        /// Read and parse the INI file.
        /// </summary>
        public void Load()
        {
            // With useTextOnly set, text given to FromText or last produced by Save is re-parsed
            // instead of reading filePath.
            string fileContent = useTextOnly ? content : System.IO.File.ReadAllText(filePath);

            Dictionary<string, string> currentSection = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // Load does not clear other sections, so a second call replaces sections that are read
            // again and leaves any others in place.
            ini[""] = currentSection;
            var readSections = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase) { "" };

            // Lines are split on "\n" alone and then trimmed, which strips a trailing "\r" from
            // CRLF text. Empty lines are dropped here, so only whitespace-only lines reach the
            // blank-line branch.
            var effectiveLines = fileContent.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries).Select((t, i) => new { idx = i, text = t.Trim() });
            foreach (var line in effectiveLines)
            {
                string txt = line.text;
                if (txt.StartsWith(";") || string.IsNullOrWhiteSpace(txt))
                {
                    // Comments and blank lines are kept as entries keyed ";" plus the line index
                    // so that Save can write them back in place. Add throws if a key line read
                    // earlier in this section was itself named ";" plus that same index.
                    currentSection.Add(";" + line.idx, txt);
                }
                else if (txt.StartsWith("[") && txt.EndsWith("]"))
                {
                    string sectionName = txt.Substring(1, txt.Length - 2);
                    // A header such as "[db]" stores section "db". If a section name repeats, the
                    // later block's lines are added to the earlier one.
                    if (readSections.Add(sectionName))
                    {
                        currentSection = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                        ini[sectionName] = currentSection;
                    }
                    else
                    {
                        currentSection = ini[sectionName];
                    }
                }
                else
                {
                    int iPos = txt.IndexOf("=");
                    if (iPos == -1)
                    {
                        // A line without "=" becomes a key with an empty value, so Save writes it
                        // back as "name=".
                        currentSection[txt] = "";
                    }
                    else
                    {
                        // The text is split at the first "=" only. Trailing spaces are trimmed from
                        // the key, so "sectionkey2 =value2" gives the key "sectionkey2"; the value
                        // is not trimmed again. For a duplicate key, the last value wins.
                        currentSection[txt.Substring(0, iPos).TrimEnd()] = txt.Substring(iPos + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Read the value of the specified item in the header block.
        /// </summary>
        /// <param name="key">item name</param>
        public string GetEncryptValue(string key)
        {
            return GetEncryptValue(key, "", "");
        }

        /// <summary>
        /// Reads the value of the specified item in the specified block.
        /// </summary>
        /// <param name="key">item name</param>
        /// <param name="section">block name</param>
        public string GetEncryptValue(string key, string section)
        {
            return GetEncryptValue(key, section, "");
        }

        /// <summary>
        /// Reads the value of the specified item in the specified block. 
        /// If the specified item is not read, the default value is returned
        /// </summary>
        /// <param name="key">item name</param>
        /// <param name="section">block name</param>
        /// <param name="default">default</param>
        public string GetEncryptValue(string key, string section, string @default)
        {
            if (!ini.ContainsKey(section))
            {
                return @default;
            }
            if (!ini[section].ContainsKey(key))
            {
                return @default;
            }
            // A stored value is only decrypted when it is present. The default is returned as it
            // stands, without being decrypted.
            return Util.Decrypt(ini[section][key]);
        }

        /// <summary>
        /// Read the value of the specified item in the header block.
        /// </summary>
        /// <param name="key">item name</param>
        public string GetValue(string key)
        {
            return GetValue(key, "", "");
        }


        /// <summary>
        /// Reads the value of the specified item in the specified block.
        /// </summary>
        /// <param name="key">item name</param>
        /// <param name="section">block name</param>
        public string GetValue(string key, string section)
        {
            return GetValue(key, section, "");
        }


        /// <summary>
        /// Reads the value of the specified item in the specified block. 
        /// If the specified item is not read, the default value is returned
        /// </summary>
        /// <param name="key">item name</param>
        /// <param name="section">block name</param>
        /// <param name="default">default</param>
        public string GetValue(string key, string section, string @default)
        {
            if (!ini.ContainsKey(section))
            {
                return @default;
            }
            if (!ini[section].ContainsKey(key))
            {
                return @default;
            }
            return ini[section][key];
        }

        /// <summary>
        /// Saves INI to file or text
        /// </summary>
        public string Save()
        {
            StringBuilder sb = new StringBuilder();
            // Sections are written in the order they were inserted, so the header block written by
            // Load comes first.
            foreach (var section in ini)
            {
                if (!string.IsNullOrWhiteSpace(section.Key))
                {
                    sb.AppendFormat("[{0}]", section.Key);
                    sb.AppendLine();
                }
                foreach (var kv in section.Value)
                {
                    // Entries with a ";" key are comment or blank lines, so only their text is
                    // written, never "key=value". A key added with WriteValue that starts with ";"
                    // is written the same way, and its key is dropped.
                    if (kv.Key.StartsWith(";"))
                    {
                        sb.Append(kv.Value);
                        sb.AppendLine();
                    }
                    else
                    {
                        sb.AppendFormat("{0}={1}", kv.Key, kv.Value);
                        sb.AppendLine();
                    }
                }
                // Each section ends with a blank line unless one is already there. AppendLine
                // writes Environment.NewLine, so on platforms that use "\n" this check never finds
                // "\r\n\r\n" and always adds another line break.
                if (!EndWithCRLF(sb))
                {
                    sb.AppendLine();
                }
            }

            var textData = sb.ToString();
            // A parser built from text keeps the new text in memory, and a parser built from a
            // file overwrites that file. In both cases the text is returned.
            if (useTextOnly)
            {
                content = textData;
            }
            else
            {
                System.IO.File.WriteAllText(filePath, textData);
            }

            return textData;
        }


        /// <summary>
        /// Writes the value of the specified item in the header block.
        /// Encrypt when writing
        /// </summary>
        /// <param name="key">item name</param>
        /// <param name="value">item value</param>
        public void WriteEncryptValue(string key, string value)
        {
            WriteEncryptValue(key, "", value);
        }

        /// <summary>
        /// Writes the value of the specified item in the specified block.
        /// Encrypt when writing
        /// </summary>
        /// <param name="key">item name</param>
        /// <param name="section">block name</param>
        /// <param name="value">item value</param>
        public void WriteEncryptValue(string key, string section, string value)
        {
            string encryptedValue = Util.Encrypt(value);
            WriteValue(key, section, encryptedValue);
        }

        /// <summary>
        /// Writes the value of the specified item in the header block.
        /// </summary>
        /// <param name="key">item name</param>
        /// <param name="value">item value</param>
        public void WriteValue(string key, string value)
        {
            WriteValue(key, "", value);
        }

        /// <summary>
        /// Writes the value of the specified item in the specified block.
        /// </summary>
        /// <param name="key">item name</param>
        /// <param name="section">block name</param>
        /// <param name="value">item value</param>
        public void WriteValue(string key, string section, string value)
        {
            Dictionary<string, string> currentSection;
            // Writing to a missing section creates it, and that section is appended after all
            // existing ones when saved.
            if (!ini.ContainsKey(section))
            {
                currentSection = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                ini.Add(section, currentSection);
            }
            else
            {
                currentSection = ini[section];
            }
            currentSection[key] = value;
        }

        /// <summary>
        /// Get the keys of the specified block
        /// </summary>
        /// <param name="section">block name</param>
        public List<string> GetKeys(string section)
        {
            if (!ini.ContainsKey(section))
            {
                // An unknown section gives null, not an empty list. The header block's keys can be
                // read with "", and comment entries show up among the keys as ";" plus a number.
                return null;
            }
            return ini[section].Keys.ToList();
        }

        /// <summary>
        /// Get all sections in the configuration file
        /// </summary>
        public List<string> GetSections()
        {
            // The header block is always present after Load but is left out here.
            return ini.Keys.Where(t => t != "").ToList();
        }

        /// <summary>
        /// Instances are only built through FromFile or FromText, both of which call Load straight
        /// away.
        /// </summary>
        internal IniFileParser() { }

        /// <summary>
        /// Open the .ini from file
        /// </summary>
        /// <param name="file">file path</param>
        public static IniFileParser FromFile(string file)
        {
            IniFileParser ret = new IniFileParser() { filePath = file, useTextOnly = false, content = null };
            ret.Load();
            return ret;
        }

        /// <summary>
        /// Open the .ini from text
        /// </summary>
        /// <param name="text">text content </param>
        public static IniFileParser FromText(string text)
        {
            IniFileParser ret = new IniFileParser() { filePath = null, useTextOnly = true, content = text };
            ret.Load();
            return ret;
        }

        private bool EndWithCRLF(StringBuilder sb)
        {
            if (sb.Length < 2)
            {
                return false;
            }
            // With 2 or 3 characters, one trailing "\r\n" counts as already ended. Longer text
            // needs "\r\n\r\n", which means a blank line follows.
            if (sb.Length < 4)
            {
                return sb[sb.Length - 2] == '\r' && sb[sb.Length - 1] == '\n';
            }
            return sb[sb.Length - 4] == '\r' && sb[sb.Length - 3] == '\n' && sb[sb.Length - 2] == '\r' && sb[sb.Length - 1] == '\n';
        }

    }
}
