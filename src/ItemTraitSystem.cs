/*
 * Reads typed parameter values from item traits by parameter name. CreateItemTrait builds an
 * ItemTrait from its data record. The three TryGetValue overloads search trait ids, built traits,
 * or a plain parameter list, and return the first parameter whose name matches and whose stored
 * ValType fits T. TryExtractValue does that type matching for bool, int, float and string only, so
 * any other T never matches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public static class ItemTraitSystem
    {
        public static ItemTrait CreateItemTrait(string id)
        {
            // The record is passed to Initialize as returned, even if the lookup finds nothing.
            ItemTraitRecord record = Data.ItemTraits.GetRecord(id, false);
            ItemTrait result = new ItemTrait();
            result.Initialize(record);
            return result;
        }

        public static bool TryGetValue<T>(List<string> traitIds, string name, out T value)
        {
            foreach (string traitId in traitIds)
            {
                // Ids with no record are skipped without logging instead of ending the search.
                ItemTraitRecord record = Data.ItemTraits.GetRecord(traitId, ignoreLog: true);
                if (record == null)
                {
                    continue;
                }

                foreach (PerkParameter param in record.Parameters)
                {
                    // A parameter with the right name but the wrong stored type does not stop the
                    // search; later parameters and later traits are still checked.
                    if (param.Name == name && TryExtractValue(param, out value))
                    {
                        return true;
                    }
                }
            }

            value = default;
            return false;
        }

        public static bool TryGetValue<T>(List<ItemTrait> traits, string name, out T value)
        {
            foreach (ItemTrait trait in traits)
            {
                foreach (PerkParameter param in trait.Parameters)
                {
                    if (param.Name == name && TryExtractValue(param, out value))
                    {
                        return true;
                    }
                }
            }

            value = default;
            return false;
        }

        public static bool TryGetValue<T>(List<PerkParameter> traits, string name, out T value)
        {
            foreach (PerkParameter param in traits)
            {
                if (param.Name == name && TryExtractValue(param, out value))
                {
                    return true;
                }
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Reports the stored type of the first parameter with the given name, whatever its value.
        /// </summary>
        public static bool TryGetType(List<PerkParameter> traits, string name, out PerkParameter.ValueType value)
        {
            foreach (PerkParameter param in traits)
            {
                if (param.Name == name)
                {
                    value = param.ValType;
                    return true;
                }
            }

            // Int is also what a miss returns, so only the bool result shows whether the name was
            // found.
            value = PerkParameter.ValueType.Int;
            return false;
        }

        private static bool TryExtractValue<T>(PerkParameter param, out T value)
        {
            // value is set to default up front, because an out parameter must be assigned on every
            // path, including the false return.
            value = default;
            if (typeof(T) == typeof(bool) && param.ValType == PerkParameter.ValueType.Boolean)
            {
                // Going through object lets the unconstrained T be cast, and the typeof check just
                // above ensures the unboxing matches.
                value = (T) (object) param.BoolVal;
                return true;
            }

            if (typeof(T) == typeof(int) && param.ValType == PerkParameter.ValueType.Int)
            {
                value = (T) (object) param.IntVal;
                return true;
            }

            if (typeof(T) == typeof(float) && param.ValType == PerkParameter.ValueType.Float)
            {
                value = (T) (object) param.FloatVal;
                return true;
            }

            if (typeof(T) == typeof(string) && param.ValType == PerkParameter.ValueType.String)
            {
                value = (T) (object) param.StrVal;
                return true;
            }

            return false;
        }
    }
}
