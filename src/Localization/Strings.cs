/*
 * Holds user interface text for each language, read once in the static constructor from embedded
 * XML resources whose names start with ResourcePrefix and end in .xml. Each file gives a language
 * code, an optional comma-separated list of SolidWorks language names mapped to that code, and
 * text elements keyed by name. The current language starts as English and is switched by code or
 * by SolidWorks name. Lookups go from the current language to English and then to the key itself.
 * All state is static and shared, with no locking.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace LORLETIA.ProjectAssistant.Localization
{
    /// <summary>User interface strings, loaded from the embedded resources Languages/*.xml at startup.</summary>
    public static class Strings
    {
        public const string DefaultLanguageCode = "en";

        private const string ResourcePrefix = "LORLETIA.ProjectAssistant.Localization.Languages.";

        /// <summary>
        /// Codes compare case-insensitively, so "EN" finds the "en" file.
        /// </summary>
        private static readonly Dictionary<string, LanguageFile> LanguagesByCode =
            new Dictionary<string, LanguageFile>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A name listed by two files maps to whichever file loaded last.
        /// </summary>
        private static readonly Dictionary<string, string> CodesBySolidWorksName =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private static LanguageFile _current;
        private static LanguageFile _fallback;

        static Strings()
        {
            LoadEmbeddedLanguages();
            // If no resource declares code "en", _fallback and _current stay null; Get then
            // returns keys unchanged and CurrentLanguageCode still reports "en".
            LanguagesByCode.TryGetValue(DefaultLanguageCode, out _fallback);
            _current = _fallback;
        }

        public static string CurrentLanguageCode => _current?.Code ?? DefaultLanguageCode;

        public static void UseSolidWorksLanguage(string solidWorksLanguage)
        {
            string code;
            // The name is trimmed before lookup; blank or unknown names select English.
            if (string.IsNullOrWhiteSpace(solidWorksLanguage)
                || !CodesBySolidWorksName.TryGetValue(solidWorksLanguage.Trim(), out code))
            {
                code = DefaultLanguageCode;
            }

            UseLanguage(code);
        }

        public static void UseLanguage(string code)
        {
            LanguageFile language;
            // A null or unknown code resets to English rather than keeping the previous language.
            if (code != null && LanguagesByCode.TryGetValue(code, out language))
            {
                _current = language;
            }
            else
            {
                _current = _fallback;
            }
        }

        /// <summary>Returns the text for a key in the current language, English fallback, then the key itself.</summary>
        public static string Get(string key)
        {
            string text;
            if (_current != null && _current.Texts.TryGetValue(key, out text))
            {
                return text;
            }

            if (_fallback != null && _fallback.Texts.TryGetValue(key, out text))
            {
                return text;
            }

            return key;
        }

        /// <summary>Returns the text for a key in the current language, formatted with the given arguments.</summary>
        public static string Format(string key, params object[] args)
        {
            // Placeholders are filled using the current culture; text whose braces do not match
            // the arguments makes string.Format throw FormatException.
            return string.Format(CultureInfo.CurrentCulture, Get(key), args);
        }

        private static void LoadEmbeddedLanguages()
        {
            Assembly assembly = typeof(Strings).Assembly;
            foreach (string resourceName in assembly.GetManifestResourceNames())
            {
                // The prefix is matched ordinally, while the extension is matched without regard
                // to case.
                if (!resourceName.StartsWith(ResourcePrefix, StringComparison.Ordinal)
                    || !resourceName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                try
                {
                    using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                    {
                        var language = LanguageFile.Load(stream);
                        // A file without a code attribute has a null Code, so this indexer throws
                        // and the catch below skips that file; a later file with the same code
                        // replaces an earlier one.
                        LanguagesByCode[language.Code] = language;
                        foreach (string solidWorksName in language.SolidWorksNames)
                        {
                            CodesBySolidWorksName[solidWorksName] = language.Code;
                        }
                    }
                }
                catch (Exception)
                {
                    // An unreadable language file is skipped; English fallback stays available.
                }
            }
        }

        private sealed class LanguageFile
        {
            public string Code { get; private set; }
            public IReadOnlyList<string> SolidWorksNames { get; private set; }
            public Dictionary<string, string> Texts { get; private set; }

            public static LanguageFile Load(Stream stream)
            {
                XElement root = XDocument.Load(stream).Root;
                var language = new LanguageFile();
                // Casting a missing attribute to string yields null rather than throwing.
                language.Code = (string)root.Attribute("code");
                // Keys compare ordinally, so they are case-sensitive.
                language.Texts = new Dictionary<string, string>(StringComparer.Ordinal);

                var solidWorksNames = new List<string>();
                // Empty and blank entries are dropped and the rest trimmed; e.g. " a, ,b" gives
                // "a" and "b".
                string csv = (string)root.Attribute("solidworks") ?? string.Empty;
                foreach (string part in csv.Split(','))
                {
                    if (!string.IsNullOrWhiteSpace(part))
                    {
                        solidWorksNames.Add(part.Trim());
                    }
                }

                language.SolidWorksNames = solidWorksNames;

                foreach (XElement textElement in root.Elements("text"))
                {
                    string key = (string)textElement.Attribute("key");
                    if (!string.IsNullOrEmpty(key))
                    {
                        // Literal backslash-n sequences in the XML become real line breaks; a
                        // repeated key keeps its last value.
                        language.Texts[key] = textElement.Value.Replace("\\n", "\n");
                    }
                }

                return language;
            }
        }
    }
}
