// Stand-in for R2API (PrefabAPI, LanguageAPI, SoundAPI and the attributes of R2API.Utils), HG.ReadOnlyArray, and the
// MMHOOK On.* hooks that RelicMod adds: a hook wraps the game's own method, the last one added outermost.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        // A copy that stays out of the scene, as a prefab does.
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            // registerNetwork is ignored here; R2API, given true, also registers the copy for
            // networking.
            GameObject prefab = GameObject.Clone(g, false, new Dictionary<UnityEngine.Object, UnityEngine.Object>());
            prefab.name = nameToSet;
            return prefab;
        }
    }

    public static class LanguageAPI
    {
        internal static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        public static void Add(string key, string value) => tokens[key] = value;
    }

    public static class SoundAPI { }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Class)]
    public class R2APISubmoduleDependency : Attribute
    {
        public R2APISubmoduleDependency(params string[] submodules) { }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness) { }
    }
}

namespace HG
{
    public readonly struct ReadOnlyArray<T>
    {
        readonly T[] src;
        public ReadOnlyArray(T[] src) { this.src = src; }
        public int Length => src.Length;
        public T this[int i] => src[i];
    }
}

namespace On
{
    internal static class Hooks
    {
        internal static TOrig Wrap<THook, TOrig>(List<THook> hooks, TOrig orig, Func<THook, TOrig, TOrig> around)
        {
            foreach (THook hook in hooks) orig = around(hook, orig);
            return orig;
        }
    }
}

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        static readonly List<hook_TakeDamage> hooks = new List<hook_TakeDamage>();
        public static event hook_TakeDamage TakeDamage { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Call(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo) =>
            Hooks.Wrap(hooks, orig, (hook, next) => (s, d) => hook(next, s, d))(self, damageInfo);
    }
}

namespace On.EntityStates
{
    public static class StunState
    {
        public delegate void orig_OnEnter(global::EntityStates.StunState self);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.StunState self);
        static readonly List<hook_OnEnter> hooks = new List<hook_OnEnter>();
        public static event hook_OnEnter OnEnter { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Call(orig_OnEnter orig, global::EntityStates.StunState self) =>
            Hooks.Wrap(hooks, orig, (hook, next) => s => hook(next, s))(self);
    }
}
