using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RaldaLor.Models
{
    /// <summary>
    /// One choice of the settings window's language list. Name is the stored culture name; the
    /// empty name (Fallback) follows Windows.
    /// </summary>
    public class LanguageModel
    {
        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        public LanguageModel(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public static LanguageModel Fallback { get; } = new LanguageModel("", CultureInfo.InstalledUICulture.NativeName);

        /// <summary>
        /// One entry per culture the program ships its texts in: a culture folder beside the program
        /// that holds RaldaLor.resources.dll.
        /// </summary>
        public static List<LanguageModel> AllLanguageModel { get; } = FindShippedLanguages(AppDomain.CurrentDomain.BaseDirectory);

        internal static List<LanguageModel> FindShippedLanguages(string baseDirectory)
        {
            var languages = new List<LanguageModel>();
            try
            {
                foreach (var dir in Directory.GetDirectories(baseDirectory).OrderBy(c => c, StringComparer.OrdinalIgnoreCase))
                {
                    if (!File.Exists(Path.Combine(dir, "RaldaLor.resources.dll")))
                    {
                        continue;
                    }
                    try
                    {
                        var culture = CultureInfo.GetCultureInfo(Path.GetFileName(dir), true);
                        languages.Add(new LanguageModel(culture.Name, culture.NativeName));
                    }
                    catch (CultureNotFoundException)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            return languages;
        }
    }
}
