/*
 * Classifies an argument-to-parameter type pair into a Phase through checks tried in order: exact
 * match, a SystemObject target, the numeric widening table, then the reference base. Phase.Value4,
 * which OverloadResolver rejects, is returned when none applies. It also gives byte sizes for
 * primitive type names.
 */
using System;
using System.Collections.Generic;

namespace App.Core
{
    internal static class TypeConversions
    {
        public static Phase Classify(string source, string target)
        {
            if (string.Equals(source, target, System.StringComparison.Ordinal)) return Phase.Value0;
            // The SystemObject target is checked before widening, so any source gets Value3 if
            // primitive and Value2 otherwise. SystemString is not in the primitive list, so it
            // gets Value2.
            if (target == "SystemObject") return IsPrimitive(source) ? Phase.Value3 : Phase.Value2;
            if (IsWidening(source, target)) return Phase.Value1;
            // SystemObject targets have already returned above, so this matches only
            // UnityEngine-prefixed sources other than UnityEngineObject. They match
            // UnityEngineObject, or SystemArray for names ending in Array.
            if (ReferenceBase(source) == target) return Phase.Value2;
            return Phase.Value4;
        }

        private static bool IsPrimitive(string typeName)
        {
            switch (typeName)
            {
                case "SystemInt32": case "SystemInt64": case "SystemSByte": case "SystemInt16":
                case "SystemUInt32": case "SystemUInt16": case "SystemSingle": case "SystemDouble":
                case "SystemBoolean": case "SystemChar": case "SystemByte": return true;
                default: return false;
            }
        }

        private static bool IsWidening(string source, string target)
        {
            return WideningTargets(source).Contains(target);
        }

        /// <summary>
        /// Builds a fresh list on each call. A type not listed has no widening targets.
        /// </summary>
        private static List<string> WideningTargets(string typeName)
        {
            List<string> list = new List<string>();
            switch (typeName)
            {
                case "SystemByte": list.Add("SystemInt16"); list.Add("SystemUInt16"); list.Add("SystemInt32"); list.Add("SystemUInt32"); list.Add("SystemInt64"); list.Add("SystemSingle"); list.Add("SystemDouble"); break;
                // SByte adds Int16, then falls into the Int16 case for the rest of its targets.
                case "SystemSByte": list.Add("SystemInt16"); goto case "SystemInt16";
                case "SystemInt16": list.Add("SystemInt32"); list.Add("SystemInt64"); list.Add("SystemSingle"); list.Add("SystemDouble"); break;
                case "SystemUInt16": list.Add("SystemInt32"); list.Add("SystemUInt32"); list.Add("SystemInt64"); list.Add("SystemSingle"); list.Add("SystemDouble"); break;
                case "SystemInt32": list.Add("SystemInt64"); list.Add("SystemSingle"); list.Add("SystemDouble"); break;
                case "SystemUInt32": list.Add("SystemInt64"); list.Add("SystemSingle"); list.Add("SystemDouble"); break;
                // Int64 and Single share the single target Double.
                case "SystemInt64": case "SystemSingle": list.Add("SystemDouble"); break;
                case "SystemChar": list.Add("SystemInt32"); list.Add("SystemUInt16"); break;
            }
            return list;
        }

        private static string ReferenceBase(string typeName)
        {
            return typeName.StartsWith("UnityEngine", StringComparison.Ordinal) && typeName != "UnityEngineObject" 
                ? (typeName.EndsWith("Array", StringComparison.Ordinal) ? "SystemArray" : "UnityEngineObject") 
                : "SystemObject";
        }

        /// <summary>
        /// Gives the byte size of each listed primitive name. Every other name counts as 8.
        /// </summary>
        public static int SizeOf(string typeName)
        {
            switch (typeName)
            {
                case "SystemBoolean": case "SystemByte": case "SystemSByte": return 1;
                case "SystemChar": case "SystemInt16": case "SystemUInt16": return 2;
                case "SystemInt32": case "SystemUInt32": case "SystemSingle": return 4;
                case "SystemInt64": case "SystemDouble": return 8;
                default: return 8;
            }
        }
    }
}
