// Stand-in for MonoMod's HookEndpointManager: hands its detours on to Harmony, for instance methods without parameters.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new("MonoMod.RuntimeDetour.HookGen");
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new();

        // Set while the innermost orig calls the method again, to run its own body
        [ThreadStatic]
        private static bool runBody;

        public static void Add(MethodBase method, Delegate hookDelegate)
        {
            if (!hooks.TryGetValue(method, out var methodHooks))
            {
                hooks[method] = methodHooks = new List<Delegate>();
                harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager), nameof(Prefix)));
            }
            methodHooks.Add(hookDelegate);
        }

        public static void Remove(MethodBase method, Delegate hookDelegate)
        {
            if (hooks.TryGetValue(method, out var methodHooks))
            {
                methodHooks.Remove(hookDelegate);
            }
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance)
        {
            var methodHooks = hooks[__originalMethod];
            if (runBody || methodHooks.Count == 0)
            {
                runBody = false;
                return true;
            }
            RunHook(__originalMethod, methodHooks.Count - 1, __instance);
            return false;
        }

        // The orig handed to a hook runs the next older hook, and the oldest's runs the method's own body
        private static void RunHook(MethodBase method, int index, object instance)
        {
            if (index < 0)
            {
                runBody = true;
                method.Invoke(instance, null);
                return;
            }
            // Here orig takes only the instance, so only parameterless methods work; MonoMod's
            // orig matches any signature.
            Action<object> orig = self => RunHook(method, index - 1, self);
            hooks[method][index].DynamicInvoke(orig, instance);
        }
    }
}
