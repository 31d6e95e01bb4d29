// Stand-in for I2 Localization's core (I2.Loc.LocalizationManager): terms per language read from the languages file in Resources, language switch, parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ArabicSupport;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }

    public class LanguageSourceData
    {
        public class Language
        {
            public string name;
            public string code;
        }

        public List<Language> languages = new List<Language>();
        public Dictionary<string, Dictionary<string, string>> terms = new Dictionary<string, Dictionary<string, string>>();
    }

    public static class LocalizationManager
    {
        public static event Action OnLocalizeEvent;
        public static readonly List<LanguageSourceData> Sources = new List<LanguageSourceData>();
        public static readonly List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();
        const string c_PrefsKey = "I2 Language";
        static LanguageSourceData.Language s_Language;
        static bool s_ChangeCulture;

        public static string CurrentLanguage
        {
            get
            {
                Init();
                return s_Language == null ? null : s_Language.name;
            }
            set
            {
                Init();
                var language = Find(value);
                if (language != null && language != s_Language)
                {
                    s_Language = language;
                    PlayerPrefs.SetString(c_PrefsKey, language.name);
                    ApplyCulture();
                    LocalizeAll(true);
                }
            }
        }

        public static bool IsRight2Left
        {
            get
            {
                Init();
                return s_Language != null && s_Language.code is "ar" or "he" or "fa" or "ur";
            }
        }

        static void Init()
        {
            if (Sources.Count == 0)
            {
                UpdateSources();
            }
            if (s_Language == null)
            {
                s_Language = Find(PlayerPrefs.GetString(c_PrefsKey, "")) ?? Sources.SelectMany(s => s.languages).FirstOrDefault();
                ApplyCulture();
            }
        }

        static LanguageSourceData.Language Find(string name)
        {
            return Sources.SelectMany(s => s.languages).FirstOrDefault(l => string.Equals(l.name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(l.code, name, StringComparison.OrdinalIgnoreCase));
        }

        public static void UpdateSources()
        {
            Sources.Clear();
            // I2 loads I2Languages from Resources as a language-source asset; this reads that name
            // as a TextAsset of JSON text, so only the languages and terms in that text exist.
            var asset = Resources.Load<TextAsset>("I2Languages");
            if (asset != null)
            {
                Sources.Add(JsonConvert.DeserializeObject<LanguageSourceData>(asset.text));
            }
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            Init();
            // SkipDisabled is ignored and languages carry no enabled flag, so every language in
            // the file is listed, where I2 leaves out disabled ones.
            return Sources.SelectMany(s => s.languages).Select(l => l.name).Distinct().ToList();
        }

        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            Init();
            // Initialize and SkipDisabled are ignored; Init always runs.
            return Find(Language) != null || AllowDiscartingRegion && Language != null && Find(Language.Split('(')[0].Trim()) != null;
        }

        public static void EnableChangingCultureInfo(bool bEnable)
        {
            s_ChangeCulture = bEnable;
            ApplyCulture();
        }

        static void ApplyCulture()
        {
            if (!s_ChangeCulture || s_Language == null)
            {
                return;
            }
            try
            {
                CultureInfo.CurrentCulture = CultureInfo.CreateSpecificCulture(s_Language.code);
            }
            catch (CultureNotFoundException)
            {
            }
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true)
        {
            Init();
            foreach (var source in Sources)
            {
                Dictionary<string, string> texts;
                string text;
                if (Term != null && s_Language != null && source.terms.TryGetValue(Term, out texts) && texts.TryGetValue(s_Language.code, out text))
                {
                    // maxLineLengthForRTL and ignoreRTLnumbers are ignored, so right-to-left text
                    // only goes through ArabicFixer.Fix, without the line wrapping and number
                    // handling I2 applies.
                    return FixForRTL && IsRight2Left ? ArabicFixer.Fix(text) : text;
                }
            }
            return null;
        }

        public static void ApplyLocalizationParams(ref string translation, GameObject root)
        {
            if (translation == null)
            {
                return;
            }
            var local = root == null ? Enumerable.Empty<ILocalizationParamsManager>() : root.GetComponents<MonoBehaviour>().OfType<ILocalizationParamsManager>();
            var managers = local.Concat(ParamManagers).ToList();
            int start = 0, end;
            while ((start = translation.IndexOf("{[", start, StringComparison.Ordinal)) >= 0 && (end = translation.IndexOf("]}", start, StringComparison.Ordinal)) >= 0)
            {
                string name = translation.Substring(start + 2, end - start - 2);
                string value = managers.Select(m => m.GetParameterValue(name)).FirstOrDefault(v => v != null);
                if (value == null)
                {
                    start = end + 2;
                    continue;
                }
                translation = translation.Substring(0, start) + value + translation.Substring(end + 2);
                start += value.Length;
            }
        }

        public static void LocalizeAll(bool Force = false)
        {
            foreach (var localize in UnityEngine.Object.FindObjectsOfType<Localize>())
            {
                localize.OnLocalize(Force);
            }
            if (OnLocalizeEvent != null)
            {
                OnLocalizeEvent();
            }
        }
    }
}
