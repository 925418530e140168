// Stand-in for I2 Localization (I2.Loc): the current language, the term table and the Localize component.
// The current language is what the code last set. Terms are looked up in a term table that ships
// beside the program as I2Languages.tsv where a job needs one (a header row "Key<TAB>language...",
// then one row a term); a term that the table lacks translates to the term itself.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace I2.Loc
{
    public delegate void OnLocalizeCallback();

    public static class LocalizationManager
    {
        private static string currentLanguage;
        private static string[] languages;
        private static Dictionary<string, TermData> terms;

        /// <summary>Raised after the language changes and the enabled Localize components were refreshed.</summary>
        public static event OnLocalizeCallback OnLocalizeEvent;

        public static string CurrentLanguage
        {
            get
            {
                if (currentLanguage == null)
                {
                    Load();
                    return languages.Length > 0 ? languages[0] : string.Empty;
                }
                return currentLanguage;
            }
            set
            {
                if (currentLanguage == value) return;
                currentLanguage = value;
                LocalizeAll();
            }
        }

        public static TermData GetTermData(string term)
        {
            Load();
            if (string.IsNullOrEmpty(term)) return null;
            terms.TryGetValue(term, out TermData data);
            return data;
        }

        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            if (TryGetTranslation(Term, out string translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage, allowLocalizedParameters))
                return translation;
            return Term;
        }

        /// <summary>False, with null, where the table has no text for the term in the language.</summary>
        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            Translation = null;
            TermData data = GetTermData(Term);
            if (data == null) return false;
            int index = Array.IndexOf(languages, overrideLanguage ?? CurrentLanguage);
            if (index < 0) return false;
            string text = data.GetTranslation(index);
            if (string.IsNullOrEmpty(text)) return false;
            Translation = text;
            return true;
        }

        private static void LocalizeAll()
        {
            foreach (Localize localize in Localize.Live.ToArray())
            {
                if (localize != null && localize.isActiveAndEnabled) localize.OnLocalize(true);
            }
            OnLocalizeEvent?.Invoke();
        }

        private static void Load()
        {
            if (terms != null) return;
            terms = new Dictionary<string, TermData>();
            languages = new string[0];
            string path = Path.Combine(AppContext.BaseDirectory, "I2Languages.tsv");
            if (!File.Exists(path)) return;
            string[] lines = File.ReadAllLines(path);
            if (lines.Length == 0) return;
            string[] header = lines[0].Split('\t');
            languages = new string[Math.Max(0, header.Length - 1)];
            Array.Copy(header, 1, languages, 0, languages.Length);
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cells = lines[i].Split('\t');
                if (cells.Length == 0 || string.IsNullOrEmpty(cells[0])) continue;
                string[] texts = new string[languages.Length];
                for (int l = 0; l < texts.Length && l + 1 < cells.Length; l++)
                    texts[l] = cells[l + 1].Replace("\\n", "\n");
                terms[cells[0]] = new TermData { Term = cells[0], Languages = texts };
            }
        }
    }

    public class TermData
    {
        public string Term;

        /// <summary>The term's text in each language of the table, in the table's order.</summary>
        public string[] Languages;

        public string GetTranslation(int idx, string specialization = null, bool editMode = false)
        {
            if (Languages == null || idx < 0 || idx >= Languages.Length) return null;
            return Languages[idx];
        }
    }

    /// <summary>Writes its term's translation into the text on its GameObject when enabled and when the language changes.</summary>
    public class Localize : MonoBehaviour
    {
        internal static readonly List<Localize> Live = new List<Localize>();

        public string Term;

        private void OnEnable()
        {
            if (!Live.Contains(this)) Live.Add(this);
            OnLocalize();
        }

        private void OnDestroy()
        {
            Live.Remove(this);
        }

        /// <summary>Shows the term's translation in the current language; a term the table lacks leaves the text as it is.</summary>
        public void OnLocalize(bool Force = false)
        {
            if (!Live.Contains(this)) Live.Add(this);
            if (string.IsNullOrEmpty(Term)) return;
            if (!LocalizationManager.TryGetTranslation(Term, out string translation)) return;
            TMPro.TMP_Text tmp = GetComponent<TMPro.TMP_Text>();
            if (tmp != null)
            {
                tmp.text = translation;
                return;
            }
            UnityEngine.UI.Text text = GetComponent<UnityEngine.UI.Text>();
            if (text != null) text.text = translation;
        }
    }
}
