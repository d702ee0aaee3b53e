// Stand-in for the I2 Localization plug-in (not available here): languages and terms come from the game's
// data file Resources/I2Languages.csv next to the program (a header "Key,<language>,<language>...", then one
// term a line; fields may be quoted, "" is a quote). GetTranslation answers in CurrentLanguage (default
// English), falling back to English for an empty cell; an unknown term gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static List<string> s_languages;
        static Dictionary<string, string[]> s_terms;
        static string s_current = "English";

        static LocalizationManager()
        {
            EngineLoop.OnReset += () => s_current = "English";
        }

        public static string CurrentLanguage
        {
            get { return s_current; }
            set { if (HasLanguage(value)) s_current = value; }
        }

        public static bool HasLanguage(string language)
        {
            Load();
            return language != null && s_languages.Contains(language);
        }

        public static string GetTranslation(string term)
        {
            Load();
            string[] texts;
            if (term == null || !s_terms.TryGetValue(term, out texts)) return null;
            int column = s_languages.IndexOf(s_current);
            string text = column >= 0 && column < texts.Length ? texts[column] : "";
            return text != "" || texts.Length == 0 ? text : texts[0];
        }

        /// <summary>
        /// Loads once, on first use, and never reloads; a missing file leaves both tables empty, so
        /// HasLanguage is false for every language and GetTranslation gives null for every term,
        /// whereas the real plug-in reads its terms from its LanguageSource asset.
        /// </summary>
        static void Load()
        {
            if (s_terms != null) return;
            s_languages = new List<string>();
            s_terms = new Dictionary<string, string[]>();
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", "I2Languages.csv");
            if (!File.Exists(path))
            {
                Debug.LogError("I2Loc: no translation file " + path);
                return;
            }
            List<List<string>> rows = ParseCsv(File.ReadAllText(path));
            for (int r = 0; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                if (r == 0) s_languages.AddRange(row.GetRange(1, row.Count - 1));
                else if (row[0] != "") s_terms[row[0]] = row.GetRange(1, row.Count - 1).ToArray();
            }
        }

        static List<List<string>> ParseCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : '\n';
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (c == '\n')
                {
                    row.Add(field.ToString());
                    field.Clear();
                    if (row.Count > 1 || row[0] != "") rows.Add(row);
                    row = new List<string>();
                }
                else if (c != '\r') field.Append(c);
            }
            return rows;
        }
    }

    public static class ScriptLocalization
    {
        public static string Get(string term)
        {
            return LocalizationManager.GetTranslation(term);
        }
    }
}
