// Stand-in for the two members of BepInEx's HarmonyX that the plug-in calls and Lib.Harmony lacks;
// both hand on to Lib.Harmony.
using System;
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static MethodInfo Patch(this Harmony harmony, MethodBase original, HarmonyMethod prefix, HarmonyMethod postfix,
            HarmonyMethod transpiler, HarmonyMethod finalizer, HarmonyMethod ilmanipulator)
        {
            if (ilmanipulator != null)
            {
                throw new NotSupportedException("Lib.Harmony has no IL manipulators");
            }
            return harmony.Patch(original, prefix, postfix, transpiler, finalizer);
        }

        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
