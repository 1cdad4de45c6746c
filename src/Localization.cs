/*
 * Loads every UI string for eleven languages from one tab-separated text resource and serves
 * lookups for the active language. The constructor picks a starting language from the system
 * language, fills db, then restores the saved choice from PlayerPrefs. ChangeLang swaps
 * currentDict, notifies OnLangChanged subscribers and saves the choice. The static helpers work on
 * the singleton instance. ActualizeFontAndSize applies the font, size and bold setting that
 * LocalizationFontKeeper's presets define for the active language or a forced one.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class Localization : Singleton<Localization>
    {
        public enum Lang : byte
        {
            EnglishUS = 0,
            Russian = 1,
            German = 2,
            French = 3,
            Spanish = 4,
            Polish = 5,
            Turkish = 6,
            BrazilianPortugal = 7,
            Korean = 8,
            Japanese = 9,
            ChineseSimp = 10
        }

        /// <summary>
        /// Starts with an empty handler, so it can be invoked with no subscribers and needs no null
        /// check.
        /// </summary>
        public event Action OnLangChanged = () => { };

        public Lang CurrentLang => currentLang;

        /// <summary>
        /// Keys that Get(key, language) returns unchanged without logging a missing-key warning.
        /// </summary>
        private readonly List<string> _warningExclusionTags = new List<string>()
        {
            "location.desc.name",
            "location.arrival.name",
            "faction.EipschwitzHead.name",
            "mission.mercurySurfaceLevels.arrival.name",
            "mission.SecondTutorial.desc.name"
        };

        /// <summary>
        /// Languages that IsHieroglyphic reports as true, tested by IndexOf.
        /// </summary>
        private readonly List<Lang> _hieroglyphicLangs = new List<Lang>()
        {
            Lang.Korean,
            Lang.Japanese,
            Lang.ChineseSimp
        };

        /// <summary>
        /// One key-to-text dictionary per language, filled by LoadDB; currentDict is the entry for
        /// currentLang.
        /// </summary>
        private Dictionary<Lang, Dictionary<string, string>> db;

        private Lang currentLang;
        private Dictionary<string, string> currentDict;

        public bool IsHieroglyphic => _hieroglyphicLangs.IndexOf(currentLang) != -1;

        /// <summary>
        /// A system language with no branch below leaves currentLang at its default, EnglishUS (0).
        /// Chinese, simplified Chinese and traditional Chinese all map to ChineseSimp.
        /// </summary>
        public Localization()
        {
            if ((SystemLanguage) UnityEngine.Application.systemLanguage == SystemLanguage.Russian)
                currentLang = Lang.Russian;
            if ((SystemLanguage) UnityEngine.Application.systemLanguage == SystemLanguage.German)
                currentLang = Lang.German;
            if ((SystemLanguage) UnityEngine.Application.systemLanguage == SystemLanguage.French)
                currentLang = Lang.French;
            if ((SystemLanguage) UnityEngine.Application.systemLanguage == SystemLanguage.Spanish)
                currentLang = Lang.Spanish;
            if ((SystemLanguage) UnityEngine.Application.systemLanguage == SystemLanguage.Polish)
                currentLang = Lang.Polish;
            if ((SystemLanguage) UnityEngine.Application.systemLanguage == SystemLanguage.Turkish)
                currentLang = Lang.Turkish;
            if ((SystemLanguage) UnityEngine.Application.systemLanguage == SystemLanguage.Portuguese)
                currentLang = Lang.BrazilianPortugal;
            if ((SystemLanguage) UnityEngine.Application.systemLanguage == SystemLanguage.Korean)
                currentLang = Lang.Korean;
            if ((SystemLanguage) UnityEngine.Application.systemLanguage == SystemLanguage.Japanese)
                currentLang = Lang.Japanese;
            if ((SystemLanguage) UnityEngine.Application.systemLanguage == SystemLanguage.Chinese ||
                UnityEngine.Application.systemLanguage == SystemLanguage.ChineseSimplified ||
                UnityEngine.Application.systemLanguage == SystemLanguage.ChineseTraditional)
                currentLang = Lang.ChineseSimp;
            // LoadDB must run before LoadCurrentLang, because ChangeLang reads db[currentLang] and
            // the dictionaries exist only after LoadDB adds them.
            db = new Dictionary<Lang, Dictionary<string, string>>();
            LoadDB();
            LoadCurrentLang();
        }

        /// <summary>
        /// The language passed in must have a dictionary in db. Subscribers run after currentDict
        /// is switched, so they already see the new texts, and the choice is then persisted.
        /// </summary>
        public void ChangeLang(Lang newLang)
        {
            currentLang = newLang;
            currentDict = db[currentLang];
            OnLangChanged();
            GC.Collect();
            Save();
        }

        /// <summary>
        /// Checks the active language only.
        /// </summary>
        public static bool HasKey(string key) => Instance.currentDict.ContainsKey(key);

        /// <summary>
        /// Copies the text stored under old to the key copy in every language that has old,
        /// overwriting any existing copy. Languages without old are left unchanged.
        /// </summary>
        public static void DuplicateKey(string old, string copy)
        {
            foreach (var pair in Instance.db)
            {
                var dict = pair.Value;
                if (dict.ContainsKey(old))
                    dict[copy] = dict[old];
            }
        }

        /// <summary>
        /// Returns the font of the first preset in FontPresets whose language list contains the
        /// active language, so list order decides between presets that share a language. Logs an
        /// error and returns null when no preset matches.
        /// </summary>
        public static TMP_FontAsset GetActualFont()
        {
            var fontPresets = LocalizationFontKeeper.Instance.FontPresets;
            var lang = Instance.currentLang;
            FontPreset foundPreset = null;
            foreach (var preset in fontPresets)
            {
                if (preset.AvaialableLangs.IndexOf(lang) == -1) continue;
                foundPreset = preset;
                break;
            }

            if (foundPreset == null)
            {
                Debug.LogError(
                    $"Error: Not found font preset for language {lang}.");
                return null;
            }

            return foundPreset.FontAsset;
        }

        /// <summary>
        /// Falls back to the key itself when the key is missing or its text is empty, without
        /// logging.
        /// </summary>
        public static string Get(string key)
        {
            if (Instance.currentDict.TryGetValue(key, out var rez))
            {
                if (string.IsNullOrEmpty(rez))
                    return key;
                else
                    return rez;
            }

            return key;
        }

        /// <summary>
        /// Unlike Get(key), this returns an empty text as is. It logs a warning for missing keys
        /// that are not in _warningExclusionTags, and the language must have a dictionary in db.
        /// </summary>
        public static string Get(string key, Lang language)
        {
            if (Instance.db[language].TryGetValue(key, out var rez))
                return rez;
            //didnt find it
            if (Instance._warningExclusionTags.IndexOf(key) == -1)
            {
                Debug.LogWarning(
                    $"LocalizationManager error: key '{key}' not found for language {language}.");
            }

            return key;
        }

        public static void ActualizeFontAndSize(TextMeshProUGUI text, TextContext context = TextContext.None)
        {
            ActualizeFontAndSize(text, Instance.currentLang, context);
        }

        /// <summary>
        /// Picks the first font preset listing forceLang, as GetActualFont does, and logs an error
        /// and leaves the text unchanged if there is none. Then the first ContextStyles entry whose
        /// Context equals context sets the bold flag and the size, using ExpandedFontSize when the
        /// LargeText setting is on. With no matching entry, the text keeps its size and bold state.
        /// Font, size and style are written only when they differ from the current values.
        /// </summary>
        public static void ActualizeFontAndSize(TextMeshProUGUI text, Lang forceLang, TextContext context = TextContext.None)
        {
            if (text == null || string.IsNullOrEmpty(text.text))
                return;

            if (text.text.IndexOf("\r") != -1)
            {
                text.text = text.text.Replace("\r", "");
            }

            TMP_FontAsset fontAsset = text.font;

            var fontPresets = LocalizationFontKeeper.Instance.FontPresets;
            FontPreset foundPreset = null;
            foreach (var preset in fontPresets)
            {
                if (preset.AvaialableLangs.IndexOf(forceLang) == -1) continue;
                foundPreset = preset;
                break;
            }

            if (foundPreset == null)
            {
                Debug.LogError(
                    $"Error: Not found font preset for language {forceLang}.");
                return;
            }

            fontAsset = foundPreset.FontAsset;
            if (text.font != fontAsset)
            {
                text.font = fontAsset;
            }     
            
            var expanded = GameSettings.Instance.LargeText;
            float fontSize = text.fontSize;
            var bold = text.fontStyle.HasFlag(FontStyles.Bold);
            
            foreach (var ctxAction in foundPreset.ContextStyles)
            {
                if (ctxAction.Context != context) continue;
                fontSize = expanded ? ctxAction.ExpandedFontSize : ctxAction.FontSize;
                bold = ctxAction.Bold;
                break;
            }

            // Compares with an epsilon so float rounding noise does not count as a size change.
            if (Math.Abs(text.fontSize - fontSize) > Mathf.Epsilon)
            {
                text.fontSize = fontSize;
            }

            if (text.fontStyle.HasFlag(FontStyles.Bold) != bold)
            {
                if (bold)
                {
                    // Only the bold bit changes; all other style flags are kept.
                    text.fontStyle = (text.fontStyle & ~FontStyles.Bold) | FontStyles.Bold;
                }
                else
                {
                    text.fontStyle = text.fontStyle & ~FontStyles.Bold;
                }
            }
        }
        private void Save()
        {
            // The language is stored as its numeric enum value.
            PlayerPrefs.SetInt("LocalizationManager.currentLang", (byte) currentLang);
            PlayerPrefs.Save();
        }

        private void LoadCurrentLang()
        {
            // When nothing was saved, the language picked from the system is the default;
            // ChangeLang then saves it.
            var lang = (Lang) PlayerPrefs.GetInt("LocalizationManager.currentLang", (byte) currentLang);
            ChangeLang(lang);
        }

        /// <summary>
        /// Each non-empty line of the resource is one entry split on tabs. Column 0 is the key, and
        /// columns 1 to 11 hold the texts in enum order, EnglishUS through ChineseSimp. For a line
        /// "k\tA\tB\t…", EnglishUS gets A and Russian gets B under key k.
        /// </summary>
        private void LoadDB()
        {
            // Clearing first lets the language dictionaries below be added with Add, which throws
            // on a language already present.
            db.Clear();
            var txt = CustomResources.Load("localization") as TextAsset;
            if (txt == null)
            {
                Debug.LogError("LocalizationManager error: Cannot open localization file.");
                return;
            }
            
            var rows1 = txt.text.Split('\n');

            // Once the file is loaded, all eleven dictionaries are created up front so every enum
            // value has an entry, even if no lines follow.
            db.Add(Lang.EnglishUS, new Dictionary<string, string>());
            db.Add(Lang.Russian, new Dictionary<string, string>());
            db.Add(Lang.German, new Dictionary<string, string>());
            db.Add(Lang.French, new Dictionary<string, string>());
            db.Add(Lang.Spanish, new Dictionary<string, string>());
            db.Add(Lang.Polish, new Dictionary<string, string>());
            db.Add(Lang.Turkish, new Dictionary<string, string>());
            db.Add(Lang.BrazilianPortugal, new Dictionary<string, string>());
            db.Add(Lang.Korean, new Dictionary<string, string>());
            db.Add(Lang.Japanese, new Dictionary<string, string>());
            db.Add(Lang.ChineseSimp, new Dictionary<string, string>());

            foreach (var str in rows1)
            {
                if (!String.IsNullOrEmpty(str))
                {
                    var localization = str.Split('\t');
                    var alreadyExists = false;

                    // In each language, the first line with a given key wins; a later duplicate is
                    // skipped, and the whole line is logged as an error below.
                    if (!db[Lang.EnglishUS].ContainsKey(localization[0]))
                        db[Lang.EnglishUS].Add(localization[0], localization[1]);
                    else
                        alreadyExists = true;

                    if (!db[Lang.Russian].ContainsKey(localization[0]))
                        db[Lang.Russian].Add(localization[0], localization[2]);
                    else
                        alreadyExists = true;

                    if (!db[Lang.German].ContainsKey(localization[0]))
                        db[Lang.German].Add(localization[0], localization[3]);
                    else
                        alreadyExists = true;

                    if (!db[Lang.French].ContainsKey(localization[0]))
                        db[Lang.French].Add(localization[0], localization[4]);
                    else
                        alreadyExists = true;

                    if (!db[Lang.Spanish].ContainsKey(localization[0]))
                        db[Lang.Spanish].Add(localization[0], localization[5]);
                    else
                        alreadyExists = true;
                    
                    if (!db[Lang.Polish].ContainsKey(localization[0]))
                        db[Lang.Polish].Add(localization[0], localization[6]);
                    else
                        alreadyExists = true;

                    if (!db[Lang.Turkish].ContainsKey(localization[0]))
                        db[Lang.Turkish].Add(localization[0], localization[7]);
                    else
                        alreadyExists = true;

                    if (!db[Lang.BrazilianPortugal].ContainsKey(localization[0]))
                        db[Lang.BrazilianPortugal].Add(localization[0], localization[8]);
                    else
                        alreadyExists = true;

                   if (!db[Lang.Korean].ContainsKey(localization[0]))
                       db[Lang.Korean].Add(localization[0], localization[9]);
                   else
                       alreadyExists = true;

                   if (!db[Lang.Japanese].ContainsKey(localization[0]))
                       db[Lang.Japanese].Add(localization[0], localization[10]);
                   else
                       alreadyExists = true;

                   if (!db[Lang.ChineseSimp].ContainsKey(localization[0]))
                       db[Lang.ChineseSimp].Add(localization[0], localization[11]);
                   else
                       alreadyExists = true;

                   if (alreadyExists)
                   {
                       Debug.LogError("Localization parse error: tag " + localization[0] +
                                      " already exists! Content of tag: " + string.Join(" ", localization));
                   }
                }
            }
        }
    }
}
