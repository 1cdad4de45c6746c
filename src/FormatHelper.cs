/*
 * Static string helpers that turn game values into localized, rich-text display strings. Most of
 * them fetch labels through Localization.Get and wrap numbers in <color=#RRGGBB> tags; where the
 * percent sign goes depends on the current language. The perk, trait and strategy description
 * builders load a data record, pick a localized template and pass it to ReplaceLocalizationTokens.
 * That method swaps %Tag% or %Tag:Format% markers for parameter values formatted by FormatValue.
 * The ultimate-perk helpers instead fill numbered string.Format slots through SafeFormat, which
 * returns the raw template when formatting fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

namespace MELLAFEN
{
    public static class FormatHelper
    {
        public static string ToLog(this string text)
        {
            // Makes embedded NUL characters visible in logs, e.g. a NUL between "a" and "b"
            // becomes "a[NULL]b".
            return text.Replace("\0", "[NULL]");
        }

        public static string SafeFormat(this string text, params object[] args)
        {
            try
            {
                // string.Format throws FormatException for malformed braces or for a placeholder
                // index beyond args. That case is logged and the unformatted template is returned;
                // extra args are simply ignored.
                return string.Format(text, args);
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed format {text}, exception: {e}");
                return text;
            }
        }

        public static string To100Percent(float normalizedValue, bool showPlus = false)
        {
            // The plus sign appears only when requested and the value is strictly positive.
            // Negatives carry their own minus sign, and zero gets no sign.
            var plus = showPlus
                ? normalizedValue > 0
                    ? "+"
                    : string.Empty
                : string.Empty;
            // The language decides where the percent sign goes. For 0.25 with showPlus, Russian,
            // Spanish and Brazilian Portuguese give "+25 %", Turkish gives "%+25", and every other
            // language gives "+25%".
            switch (Singleton<Localization>.Instance.CurrentLang)
            {
                case Localization.Lang.Russian:
                case Localization.Lang.Spanish:
                case Localization.Lang.BrazilianPortugal:
                    return $"{plus}{Mathf.RoundToInt(normalizedValue * 100)} %";
                case Localization.Lang.Turkish:
                    return $"%{plus}{Mathf.RoundToInt(normalizedValue * 100)}";
                default:
                    return $"{plus}{Mathf.RoundToInt(normalizedValue * 100)}%";
            }
        }

        public static string ToInt(float value, bool showPlus = false)
        {
            var plus = showPlus
                ? value > 0
                    ? "+"
                    : string.Empty
                : string.Empty;
            // Rounds to the nearest integer, e.g. 2.6 with showPlus gives "+3".
            return $"{plus}{Mathf.RoundToInt(value)}";
        }

        public static string Localize(this CombatLogCreatureInfo info)
        {
            // Player-alliance creatures are shown in green and all others in light red.
            var color = info.Alliance == CreatureAlliance.PlayerAlliance ? Colors.Green : Colors.LightRed;
            return Localization.Get(info.LocalizationTag).WrapInColor(color);
        }

        public static string WrapInColor(this string text, Color color)
        {
            // ToHtmlStringRGB leaves out alpha, so the tag holds six hex digits and any
            // transparency in color is lost.
            return $"<color=#{ColorUtility.ToHtmlStringRGB(color)}>{text}</color>";
        }

        public static string WrapInColor(this string text, string color)
        {
            // Expects a hex string without the leading '#', which is added here.
            return $"<color=#{color}>{text}</color>";
        }

        public static string WrapInCal(float val, bool showPlus = true)
        {
            // Uses current-culture number formatting with no rounding. For example, 2.5 gives
            // "+2.5" followed by the localized cal label, while 0 or a negative value gets no
            // plus.
            return
                $"{((val > 0 && showPlus) ? "+" + val.ToString() : val.ToString())} {Localization.Get("ui.label.cal")}";
        }

        public static string WrapTo100PercentInCal(float normalizedValue)
        {
            return $"{To100Percent(normalizedValue, true)} {Localization.Get("ui.label.cal")}";
        }

        public static string ConvertBrToNewLine(this string text)
        {
            return text.Replace("<br>", Environment.NewLine);
        }

        /// <summary>
        /// Together with ConvertBrToNewLine this round-trips only the platform's
        /// Environment.NewLine; other line endings pass through unchanged.
        /// </summary>
        public static string ConvertNewLineToBr(this string text)
        {
            return text.Replace(Environment.NewLine, "<br>");
        }

        public static string ToLocalizedDaysAndHours(TimeSpan timeSpan)
        {
            return ToLocalizedDaysAndHours(timeSpan.TotalHours);
        }

        public static string ToLocalizedDaysAndHours(double hours)
        {
            // Days are floored from the total and the remainder is rounded to whole hours, e.g.
            // 49.7 hours gives 2 days and round(1.7) = 2 hours.
            var days = Mathf.FloorToInt((float)(hours / 24.0));
            var hoursLeft = Mathf.RoundToInt((float)(hours % 24.0));
            // Rounding can push the remainder up to 24. For example, 47.8 hours gives days 1 and
            // round(23.8) = 24, which is carried over to days 2, hours 0.
            if (hoursLeft >= 24)
            {
                days++;
                hoursLeft = 0;
            }

            // Once at least one whole day is present the hours are shown as well, even when they
            // are zero.
            if (days > 0)
                return
                    $"{days}{Localization.Get("ui.label.day_short")} {hoursLeft}{Localization.Get("ui.label.hour_short")}";

            // Under a day, a remainder that rounds to zero, e.g. 0.3 hours, is shown as "<1" plus
            // the hour label instead of 0.
            if (hoursLeft < 1)
                return "<1" + Localization.Get("ui.label.hour_short");

            return $"{hoursLeft}{Localization.Get("ui.label.hour_short")}";
        }

        [SuppressMessage("ReSharper", "CommentTypo")]
        public static void FormatTime(DateTime dateTime, out string formattedTime, out string timeSuffix, TimeFormatType timeFormat)
        {
            // Both outputs are reset first so every branch leaves the out parameters assigned;
            // timeSuffix stays empty outside the 12-hour case.
            formattedTime = string.Empty;
            timeSuffix = string.Empty;
            switch (timeFormat)
            {
                case TimeFormatType.Hours24:
                    formattedTime = dateTime.ToString("HH:mm");
                    break;
                case TimeFormatType.Hours12:
                    // Hours from 12 onward select the PM tag.
                    timeSuffix = Localization.Get(
                        dateTime.Hour >= 12 ? "ui.label.timeSuffixPM" : "ui.label.timeSuffixAM");
                    // "hh" yields 01 to 12, so 13:05 becomes "01:05" with the PM suffix and 00:30
                    // becomes "12:30" with the AM suffix.
                    formattedTime = dateTime.ToString("hh:mm");
                    break;
                default:
                    // An unknown enum value is logged and falls back to the 24-hour layout.
                    Debug.LogError($"TimeFormatType {timeFormat} is undefined!");
                    formattedTime = dateTime.ToString("HH:mm");
                    break;
            }
        }

        public static string FirstLetterToUpperCase(this string s)
        {
            // Null and empty input both return an empty string.
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            // Skips over rich-text tags so that the first visible character is the one
            // capitalised, e.g. "<b>hello" becomes "<b>Hello".
            var isInTag = false;
            for (var i = 0; i < s.Length; i++)
            {
                if (s[i] == '<')
                    isInTag = true;
                else if (s[i] == '>')
                    isInTag = false;
                else if (!isInTag)
                {
                    // Only the first visible character is considered. If it is not a letter, e.g.
                    // "3 turns", the string is returned unchanged; a string made only of tags also
                    // comes back as it was.
                    if (!char.IsLetter(s[i]))
                        break;

                    // Strings are immutable, so the characters are copied, one is changed and a
                    // new string is built.
                    char[] letters = s.ToCharArray();
                    letters[i] = char.ToUpper(letters[i]);
                    return new string(letters);
                }
            }

            return s;
        }

        public static string ToWeight(float weight)
        {
            return $"{weight:0.00} {Localization.Get("ui.label.kg")}";
        }

        public static string ColorFirstLetter(this string text, Color firstLetterColor)
        {
            // The closing tag goes right after the first character before the opening tag is
            // inserted at index 0, e.g. "Word" becomes "<color=#RRGGBB>W</color>ord".
            if (text.Length > 0)
                text = text.Insert(1, "</color>");
            return text.Insert(0, "<color=#" + ColorUtility.ToHtmlStringRGB(firstLetterColor) + ">");
        }

        public static string FormatCreditsName(this string text, Color firstLetterColor, bool isNewLineSeparator = false)
        {
            // Each space-separated word gets its own coloured initial, and isNewLineSeparator
            // joins the words with Environment.NewLine instead of a space. The whole result, tags
            // included, is then uppercased.
            if (text.Contains(' '))
            {
                var names = text.Split(' ');
                return string.Join(isNewLineSeparator ? Environment.NewLine : " ", names.Select(t =>
                    ColorFirstLetter(t, firstLetterColor))).ToUpper();
            }

            return ColorFirstLetter(text, firstLetterColor).ToUpper();
        }

        public static string ClearPerkGrades(string val)
        {
            // Removes every occurrence of the four grade suffixes wherever they appear, e.g.
            // "dodge_advanced" becomes "dodge".
            return val.Replace("_basic", string.Empty).Replace("_advanced", string.Empty)
                .Replace("_master", string.Empty).Replace("_legend", string.Empty);
        }

        public static string ToMissionSubTypeId(ProceduralMissionType missionType, FactionType beneficiary, FactionType victim, int variant)
        {
            // This mission type ignores the factions and the variant and uses only its enum name.
            if (missionType == ProceduralMissionType.BramfaturaInvasion)
                return string.Format("{0}", missionType);
            
            // Enum names and the variant are concatenated, e.g. beneficiary A, victim B, type T
            // and variant 2 give "A_B_T2".
            return $"{beneficiary}_{victim}_{missionType}{variant}";
        }
        
        public static string GetPerkDesc(string perkId)
        {
            // The perk record supplies the parameters that fill the %...% tokens in the localized
            // description.
            var perk = Data.Perks.GetRecord(perkId);
            return ReplaceLocalizationTokens(Localization.Get($"perk.{perkId}.desc"), perk.Parameters);
        }
        
        public static string GetTraitDesc(string traitId)
        {
            var trait = Data.ItemTraits.GetRecord(traitId);
            string desc = string.Empty;
            // A trait with an SExplosive parameter gets a sentence built from explosion parts
            // instead of its own localized description. The parameter's string value is the id of
            // the explosion record.
            if (ItemTraitSystem.TryGetValue(trait.Parameters, "SExplosive", out string explosiveId))
            { 
                var explosion = Data.Explosions.GetRecord(explosiveId);
                var builder = new StringBuilder();
                builder.Append(Localization.Get($"trait.desc.Explosion.ExplodeOnHit"));
                builder.Append(". ");
                builder.Append(Localization.Get($"trait.desc.Explosion.DamagePart"));
                // The optional parts follow the explosion record's flags. With throwback set and
                // fire unset, the result is the localized ExplodeOnHit, DamagePart and
                // ThrowbackPart, joined by ". " and ending with ".".
                if (explosion.Parameters.Throwback)
                {
                    builder.Append(". ");
                    builder.Append(Localization.Get($"trait.desc.Explosion.ThrowbackPart"));
                }

                if (explosion.Parameters.PropagateFire)
                {
                    builder.Append(". ");
                    builder.Append(Localization.Get($"trait.desc.Explosion.FirePart"));
                }
                builder.Append(".");
                desc = builder.ToString();
            }
            else
            {
                desc = Localization.Get($"trait.{traitId}.desc");
            }

            // Tokens are resolved against the trait parameters in both branches, which is how
            // %Explosion.*% tokens inside the explosion parts get their values.
            return ReplaceLocalizationTokens(desc, trait.Parameters);
        }
        
        public static string GetStrategyDesc(string strategyId, string overrideTag = null)
        {
            var strategy = Data.FactionStrategies.GetRecord(strategyId);
            // A non-empty overrideTag replaces the default localization key; tokens are still
            // filled from the strategy's win conditions.
            return ReplaceLocalizationTokens(
                Localization.Get(string.IsNullOrEmpty(overrideTag) ? $"strategy.{strategy.Tag}.desc" : overrideTag), strategy.WinConditions);
        }
        
        public static string GetStrategyName(string strategyId)
        {
            var strategy = Data.FactionStrategies.GetRecord(strategyId);
            return ReplaceLocalizationTokens(Localization.Get($"strategy.{strategy.Tag}.name"), strategy.WinConditions);
                
        }

        public static string FormatValue(float value, EffectViewShowValueFormat valueFormat)
        {
            // Maps each numeric display format to text; percent results follow the language layout
            // of To100Percent, shown here in the default layout. For 0.3, Percent100 gives "+30%"
            // and Percent100NoPlus gives "30%", and Percent100Abs of -0.3 gives "30%". For 12,
            // MinusInt gives "+12", Raw gives "12", MinusDamage gives "-12" and ReverseInt gives
            // "-12".
            switch (valueFormat)
            {
                case EffectViewShowValueFormat.Percent100:
                    return To100Percent(value, true);
                case EffectViewShowValueFormat.Percent100NoPlus:
                    return To100Percent(value);
                case EffectViewShowValueFormat.Percent100Abs:
                    return To100Percent(Mathf.Abs(value));
                case EffectViewShowValueFormat.MinusInt:
                    return ToInt(value, true);
                case EffectViewShowValueFormat.Raw:
                    return ToInt(value);
                case EffectViewShowValueFormat.MinusDamage:
                    return "-" + ToInt(value);
                case EffectViewShowValueFormat.None:
                    return string.Empty;
                case EffectViewShowValueFormat.ReverseInt:
                    return ToInt(-value);
            }

            // Formats not handled above, including the localization formats meant for string
            // values, fall back to an invariant-culture number such as "0.5".
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string FormatValue(string value, EffectViewShowValueFormat valueFormat)
        {
            switch (valueFormat)
            {
                case EffectViewShowValueFormat.LocalizeFaction:
                    return Localization.Get($"faction.{value}.name");
                case EffectViewShowValueFormat.LocalizeMission:
                    return Localization.Get($"mission.{value}.name");
                case EffectViewShowValueFormat.LocalizeMissionLocation:
                    // Resolves a story mission id to its station, then to that station's space
                    // object, and returns the space object's localized name.
                    var record = Data.StoryMissions.GetRecord(value);
                    var stationRecord = Data.Stations.GetRecord(record.StationId);
                    return Localization.Get($"spaceobject.{stationRecord.SpaceObjectId}.name");
                case EffectViewShowValueFormat.LocalizeSpaceObject:
                    return Localization.Get($"spaceobject.{value}.name");
                case EffectViewShowValueFormat.LocalizeItem:
                    return Localization.Get($"item.{value}.name");
                case EffectViewShowValueFormat.LocalizeProcMissionType:
                    return Localization.Get($"missiontype.{value}.name");
                case EffectViewShowValueFormat.LocalizeDamageType:
                    return Localization.Get($"ui.damage.{value}");
            }

            // Formats not handled above return the value untouched.
            return value;
        }

        public static string FormatFloatStringValue(float value)
        {
            // A positive value gets a plus and white, zero is white with no sign, and a negative
            // value is light red. Two decimals are kept, e.g. -1.234 gives "-1.23" in light red.
            var plus = value > 0 ? "+" : "";
            var color = value >= 0 ? Colors.White : Colors.LightRed;
            return $"{plus}{value:0.00}".WrapInColor(color);
        }

        public static string AddPlusPrefix(int value)
        {
            // Zero and negatives are printed as they are, e.g. 0 gives "0", while 5 gives "+5".
            return value <= 0 ? value.ToString() : $"+{value}";
        }

        public static string AddTurnsPostfix(this string value, Color color)
        {
            // Only the "/Turns" suffix is coloured; the incoming value keeps its own formatting.
            return value + ("/" + Localization.Get("ui.label.turns").FirstLetterToUpperCase())
                .WrapInColor(color);
        }

        public static string FormatIntStringValue(int value)
        {
            var plus = value > 0 ? "+" : "";
            var color = value >= 0 ? Colors.White : Colors.LightRed;
            return $"{plus}{value}".WrapInColor(color);
        }
        
        public static string GetUltimateBuffsText(this string text, PerkRecord perk, bool yellow = false)
        {
            Color textColor = yellow ? Colors.Yellow : Colors.White;
            // Each case reads the perk's parameters and fills the template's {0}, {1}, ... slots
            // in the order given, so the argument order must match the localized text. Values are
            // coloured yellow or white, and some slots take fixed literals instead of parameters.
            // Unknown perk ids return the text unformatted.
            switch (perk.Id)
            {
                case "ultimate_massacre_dance":
                {
                    string duration = perk.Get("IDuration").IntVal.ToString();
                    string percent = FormatHelper.To100Percent(perk.Get("FMDMeleeDmgMult").FloatVal);
                    return text.SafeFormat(percent.WrapInColor(textColor), duration.WrapInColor(textColor));
                }
                case "ultimate_stoneskin":
                {
                    string duration = perk.Get("IDuration").IntVal.ToString();
                    string resists = perk.Get("ISSResists").IntVal.ToString();
                    return text.SafeFormat(resists.WrapInColor(textColor), "1".WrapInColor(textColor), duration.WrapInColor(textColor));
                }
                case "ultimate_illusion":
                {
                    string allyLifetime = perk.Get("IAllyLifetime").IntVal.ToString();
                    return text.SafeFormat(allyLifetime.WrapInColor(textColor));
                }
                case "ultimate_blood_revival":
                {
                    string spend = FormatHelper.To100Percent(perk.Get("FBRHeal").FloatVal);
                    string radius = perk.Get("IRadius").IntVal.ToString();
                    return text.SafeFormat(spend.WrapInColor(textColor), radius.WrapInColor(textColor));
                }
                case "ultimate_fire_breath":
                {
                    string minDmg = perk.Get("IRayMinDamage").IntVal.ToString();
                    string maxDmg = perk.Get("IRayMaxDamage").IntVal.ToString();
                    return text.SafeFormat(minDmg.WrapInColor(textColor), maxDmg.WrapInColor(textColor));
                }
                case "ultimate_fire_wall":
                {
                    string radius = perk.Get("IRadius").IntVal.ToString();
                    return text.SafeFormat(radius.WrapInColor(textColor));
                }
                case "ultimate_explosion":
                {
                    string minDmg = perk.Get("IExplosionMinDamage").IntVal.ToString();
                    string maxDmg = perk.Get("IExplosionMaxDamage").IntVal.ToString();
                    string radius = perk.Get("IExplosionRadius").IntVal.ToString();
                    return text.SafeFormat(minDmg.WrapInColor(textColor), maxDmg.WrapInColor(textColor),
                        radius.WrapInColor(textColor));
                }
                case "ultimate_ray":
                {
                    string minDmg = perk.Get("IRayMinDamage").IntVal.ToString();
                    string maxDmg = perk.Get("IRayMaxDamage").IntVal.ToString();
                    return text.SafeFormat(minDmg.WrapInColor(textColor), maxDmg.WrapInColor(textColor));
                }
                case "ultimate_transformation":
                {
                    string radius = perk.Get("IItemExplodeRadius").IntVal.ToString();
                    return text.SafeFormat(radius.WrapInColor(textColor), "3".WrapInColor(textColor));
                }
                case "ultimate_blood_strike":
                {
                    string radius = perk.Get("IBloodRadius").IntVal.ToString();
                    string dmg = perk.Get("IBloodDamage").IntVal.ToString();
                    return text.SafeFormat(radius.WrapInColor(textColor), dmg.WrapInColor(textColor));
                }
                case "ultimate_bloodlust":
                {
                    string radius = perk.Get("IBloodRadius").IntVal.ToString();
                    string health = perk.Get("IBloodToHealth").IntVal.ToString();
                    return text.SafeFormat(radius.WrapInColor(textColor), health.WrapInColor(textColor));
                }
                case "ultimate_call_of_blood":
                {
                    string radius = perk.Get("IBloodRadius").IntVal.ToString();
                    return text.SafeFormat(radius.WrapInColor(textColor));
                }
                case "ultimate_contract_mercury":
                case "ultimate_contract_venus":
                case "ultimate_contract_luna":
                case "ultimate_contract_mars":
                case "ultimate_contract_ron":
                case "ultimate_contract_cattaram":
                case "ultimate_contract_scrivnus":
                case "ultimate_contract_flauros":
                {
                    string duration = perk.Get("IMutateDuration").IntVal.ToString();
                    return text.SafeFormat(duration.WrapInColor(textColor));
                }
                case "ultimate_resurrection":
                {
                    string radius = perk.Get("IRessurectRadius").IntVal.ToString();
                    return text.SafeFormat(radius.WrapInColor(textColor));
                }
                case "ultimate_feathered_serpent":
                {
                    string allyLifetime = perk.Get("IAllyLifetime").IntVal.ToString();
                    return text.SafeFormat(allyLifetime.WrapInColor(textColor));
                }
                default:
                {
                    return text;
                }
            }
        }
        
        
        public static string GetUltimateDebuffsText(this string text, PerkRecord perk)
        {
            // Follows the same scheme as the buff text, but always uses yellow and mostly fixed
            // literals. The fire wall case and unknown ids return the text without formatting,
            // leaving any braces in place.
            Color textColor = Colors.Yellow;
            switch (perk.Id)
            {
                case "ultimate_massacre_dance":
                {
                    string dot = perk.Get("IMDDot").IntVal.ToString();
                    string duration = perk.Get("IDuration").IntVal.ToString();
                    // The turns label is appended outside the colour tag, so only the number is
                    // highlighted.
                    return text.SafeFormat(dot.WrapInColor(textColor),
                        duration.WrapInColor(textColor) + " " + Localization.Get("ui.label.turns"));
                }
                case "ultimate_stoneskin":
                {
                    string resists = perk.Get("IDebuffDuration").IntVal.ToString();
                    return text.SafeFormat(
                        "0".WrapInColor(textColor), resists.WrapInColor(textColor));
                }
                case "ultimate_illusion":
                {
                    return text.SafeFormat("50%".WrapInColor(textColor));
                }
                case "ultimate_blood_revival":
                {
                    string dur = perk.Get("IDebuffDuration").IntVal.ToString();
                    return text.SafeFormat("0%".WrapInColor(textColor), dur.WrapInColor(textColor));
                }
                case "ultimate_fire_breath":
                {
                    string dur = perk.Get("IDebuffDuration").IntVal.ToString();
                    return text.SafeFormat("0".WrapInColor(textColor), dur.WrapInColor(textColor));
                }
                case "ultimate_fire_wall":
                {
                    return text;
                }
                case "ultimate_explosion":
                {
                    return text.SafeFormat("50%".WrapInColor(textColor));
                }
                case "ultimate_ray":
                {
                    string dur = perk.Get("IDebuffDuration").IntVal.ToString();
                    return text.SafeFormat("0".WrapInColor(textColor), dur.WrapInColor(textColor));
                }
                case "ultimate_transformation":
                {
                    return text.SafeFormat("1".WrapInColor(textColor), "3".WrapInColor(textColor));
                }
                case "ultimate_blood_strike":
                {
                    return text.SafeFormat("3".WrapInColor(textColor), "5".WrapInColor(textColor));
                }
                case "ultimate_bloodlust":
                {
                    return text.SafeFormat("5".WrapInColor(textColor), "1".WrapInColor(textColor));
                }
                case "ultimate_call_of_blood":
                {
                    return text.SafeFormat("0".WrapInColor(textColor));
                }
                case "ultimate_contract_mercury":
                case "ultimate_contract_venus":
                case "ultimate_contract_luna":
                case "ultimate_contract_mars":
                case "ultimate_contract_ron":
                case "ultimate_contract_cattaram":
                case "ultimate_contract_scrivnus":
                case "ultimate_contract_flauros":
                {
                    return text.SafeFormat("5".WrapInColor(textColor));
                }
                case "ultimate_resurrection":
                {
                    return text.SafeFormat("5".WrapInColor(textColor));
                }
                case "ultimate_feathered_serpent":
                {
                    // To100Percent(2.0f) gives "200%" in the default language layout.
                    return text.SafeFormat(FormatHelper.To100Percent(2.0f).WrapInColor(Colors.Yellow), "20".WrapInColor(Colors.Yellow));
                }
                default:
                {
                    return text;
                }
            }
        } 

        public static string GetDamageTypeFromWoundEffect(string effectId)
        {
            // Returns everything after the first underscore, e.g. "wound_fire" gives "fire" and
            // "a_b_c" gives "b_c". With no underscore, or an underscore as the last character, the
            // result is an empty string.
            var i = effectId.IndexOf('_');
            if (i != -1 && i < effectId.Length - 1)
                return effectId.Substring(i + 1);

            return string.Empty;
        }
        
        /// <summary>
        /// Replaces each %token% pair in template. A token is either a parameter name or an
        /// Explosion.-prefixed explosion field, optionally followed by :Format naming an
        /// EffectViewShowValueFormat; Raw is the default.
        /// </summary>
        private static string ReplaceLocalizationTokens(string template, List<PerkParameter> parameters)
        {
            string GetValue(string match)
            {
                var tagOrRef = match;
                var format = EffectViewShowValueFormat.Raw;
                // The text after the colon is parsed as an enum name, and Enum.Parse throws on an
                // unknown name. Anything after a second colon is ignored.
                if (match.Contains(':'))
                {
                    var parts = match.Split(':');
                    tagOrRef = parts[0];
                    format = Enum.Parse<EffectViewShowValueFormat>(parts[1]);
                }

                // Explosion tokens read from the explosion record named by the SExplosive
                // parameter, e.g. %Explosion.Radius:Raw%. DamageType is always localized as a
                // damage type, whatever format was requested.
                if (tagOrRef.Contains("Explosion."))
                {
                    tagOrRef = tagOrRef.Replace("Explosion.", string.Empty);
                    ItemTraitSystem.TryGetValue(parameters, "SExplosive", out string explosionId);
                    var explosion = Data.Explosions.GetRecord(explosionId);
                    switch (tagOrRef)
                    {
                        case "Damage":
                        {
                            return FormatValue(explosion.Parameters.Damage, format);
                        }
                        case "DamageType":
                        {
                            return FormatValue(explosion.Parameters.DamageType,
                                EffectViewShowValueFormat.LocalizeDamageType);
                        }
                        case "Radius":
                        {
                            return FormatValue(explosion.Parameters.Radius, format);
                        }
                        case "ThrowbackChance":
                        {
                            return FormatValue(explosion.Parameters.ThrowbackChance, format);
                        }
                        case "FireChance":
                        {
                            return FormatValue(explosion.Parameters.PropagateFireChance, format);
                        }
                        default:
                        {
                            return "<invalid explosion value>";
                        }
                    }
                }

                // Other tokens first look up the named parameter's type so the value can be read
                // with the matching getter. Int values go through the float overload of
                // FormatValue, since int converts implicitly to float.
                if (ItemTraitSystem.TryGetType(parameters, tagOrRef, out PerkParameter.ValueType parameterType))
                {
                    switch (parameterType)
                    {
                        case PerkParameter.ValueType.Int:
                        {
                            ItemTraitSystem.TryGetValue(parameters, tagOrRef, out int value);
                            return FormatValue(value, format);
                        }
                        case PerkParameter.ValueType.Float:
                        {
                            ItemTraitSystem.TryGetValue(parameters, tagOrRef, out float value);
                            return FormatValue(value, format);
                        }
                        case PerkParameter.ValueType.String:
                        {
                            ItemTraitSystem.TryGetValue(parameters, tagOrRef, out string value);
                            return FormatValue(value, format);
                        }
                    }
                }

                // A token whose parameter type is not found becomes "<no value>" in the output.
                return "<no value>";
            }

            // dollarStart marks an open % and start is the index just after it; the next % closes
            // the pair, and the text between is the token. A lone % with no partner stays in the
            // output.
            var dollarStart = false;
            var start = 0;
            for (var i = 0; i < template.Length; i++)
            {
                if (template[i] == '%')
                {
                    if (dollarStart)
                    {
                        dollarStart = false;

                        var value = GetValue(template.Substring(start, i - start));
                        // start - 1 is the opening %, so both % signs and the token are cut out
                        // and the value is spliced in.
                        template = template.Substring(0, start - 1)
                                   + value +
                                   template.Substring(i + 1, template.Length - (i + 1));
                        // Moves i to the last character of the inserted value, so scanning resumes
                        // right after it and never re-reads substituted text. For example, in
                        // "Deals %IDmg% dmg" start is 7 and the closing % is at 11. The value "5"
                        // gives "Deals 5 dmg" with i = 6, so the loop continues at index 7.
                        i = start - 2 + value.Length;
                    }
                    else
                    {
                        dollarStart = true;
                        start = i + 1;
                    }
                }
            }

            return template;
        }
    }
}
