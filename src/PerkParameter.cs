/*
 * A named, typed perk value. It is parsed from "name value" text and written to and read from JSON
 * by hand. The first letter of the name fixes the type, and only the field for that type holds a
 * value. Save and load each handle just Name, ValType and that one field, so other fields return
 * to defaults after a round trip.
 */
using System;
using SimpleJSON;

namespace MELLAFEN
{
    public class PerkParameter : IManualSave, IManualLoad
    {
        public enum ValueType
        {
            Int,
            Float,
            Boolean,
            String
        }

        public string Name;
        public ValueType ValType;

        public int IntVal;
        public float FloatVal;
        public bool BoolVal;
        public string StrVal;

        /// <summary>
        /// Splits on spaces and drops empty entries, so the text must have at least two tokens.
        /// Tokens after the second are ignored, which means string values cannot contain spaces.
        /// For example, "fDamage 1.5" becomes a Float with FloatVal 1.5.
        /// </summary>
        public static PerkParameter Parse(string data)
        {
            string[] s = data.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            PerkParameter perkParameter = new PerkParameter();
            perkParameter.Name = s[0];

            // The type letter is case-insensitive. Any other first letter leaves ValType at its
            // default, Int, so the value is then parsed as an integer.
            switch (perkParameter.Name[0])
            {
                case 'I':
                case 'i':
                    perkParameter.ValType = ValueType.Int;
                    break;
                case 'B':
                case 'b':
                    perkParameter.ValType = ValueType.Boolean;
                    break;
                case 'F':
                case 'f':
                    perkParameter.ValType = ValueType.Float;
                    break;
                case 'S':
                case 's':
                    perkParameter.ValType = ValueType.String;
                    break;
            }

            switch (perkParameter.ValType)
            {
                case ValueType.Int:
                    perkParameter.IntVal = System.Convert.ToInt32(s[1]);
                    break;
                case ValueType.Float:
                    perkParameter.FloatVal = ParseHelper.ParseFloat(s[1]);
                    break;
                case ValueType.Boolean:
                    perkParameter.BoolVal = ParseHelper.ParseBool(s[1]);
                    break;
                case ValueType.String:
                    perkParameter.StrVal = s[1];
                    break;
            }

            return perkParameter;
        }

        /// <summary>
        /// Writes the value under the key named after its type, so OnManualLoad can pick the same
        /// key.
        /// </summary>
        public JSONNode OnManualSave()
        {
            JSONObject root = new JSONObject();
            
            root["Name"] = Name;
            root["ValType"] = ParseHelper.ConvertToString(ValType);

            switch (ValType)
            {
                case ValueType.Boolean:
                    root["BoolVal"] = ParseHelper.ConvertToString(BoolVal);
                    break;
                
                case ValueType.Float:
                    root["FloatVal"] = ParseHelper.ConvertToString(FloatVal);
                    break;
                
                case ValueType.Int:
                    root["IntVal"] = ParseHelper.ConvertToString(IntVal);
                    break;
                
                case ValueType.String:
                    root["StrVal"] = StrVal;
                    break;
            }

            return root;
        }

        /// <summary>
        /// ValType must be read before the switch because it decides which value key to read.
        /// </summary>
        public void OnManualLoad(JSONNode node)
        {
            Name = node["Name"].Value;
            ValType = (ValueType)ParseHelper.ParseByType(typeof(ValueType), node["ValType"]);

            switch (ValType)
            {
                case ValueType.Boolean:
                    BoolVal = ParseHelper.ParseBool(node["BoolVal"].Value);
                    break;
                
                case ValueType.Float:
                    FloatVal = ParseHelper.ParseFloat(node["FloatVal"].Value);
                    break;
                
                case ValueType.Int:
                    IntVal = ParseHelper.ParseInt(node["IntVal"].Value);
                    break;
                
                case ValueType.String:
                    StrVal = node["StrVal"].Value;
                    break;
            }
        }
    }
}
