// One test's game: its database, HUD, local player and closed compendium, with the plug-in loaded
// as BepInEx loads it and its log captured.
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

// The plug-in and the stand-ins keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PerfectStatusHUD.Tests
{
    internal sealed class World : IDisposable
    {
        private readonly StringWriter log = new StringWriter();
        private readonly TextWriter console = Console.Out;

        internal World()
        {
            Frame.Reset();
            Chainloader.PluginInfos.Clear();
            Console.SetOut(log);
            Database = new GameObject("ObjectDB").AddComponent<ObjectDB>();
            Hud = new GameObject("Hud", typeof(RectTransform)).AddComponent<Hud>();
            Player = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer = Player;
            Dialog = new GameObject("TextsDialog", typeof(RectTransform)).AddComponent<TextsDialog>();
            Dialog.OnClose();
            Chainloader.PluginInfos["com.pelrelor.statushud"] = new PluginInfo();
            Manager = new GameObject("BepInEx_Manager");
            Manager.AddComponent<Plugin>();
        }

        internal ObjectDB Database { get; }

        internal Hud Hud { get; }

        internal Player Player { get; }

        internal TextsDialog Dialog { get; }

        internal GameObject Manager { get; }

        internal string Log
        {
            get { return log.ToString(); }
        }

        internal static Sprite Vanilla(string name)
        {
            var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// A prefab in ObjectDB with a vanilla icon named "vanilla_" + its name.
        /// </summary>
        internal StatusEffect Prefab(string name, string displayName = null, float ttl = 0f)
        {
            var prefab = new StatusEffect { name = name, m_name = displayName ?? name, m_ttl = ttl, m_icon = Vanilla("vanilla_" + name) };
            Database.m_StatusEffects.Add(prefab);
            return prefab;
        }

        /// <summary>
        /// An instance of a new prefab, active on the local player.
        /// </summary>
        internal StatusEffect Add(string name, string displayName = null, float ttl = 0f)
        {
            return Player.GetSEMan().AddStatusEffect(Prefab(name, displayName, ttl));
        }

        internal void Play(float seconds, float step = 0.5f)
        {
            for (float played = 0f; played < seconds; played += step)
            {
                Frame.Play(step);
            }
        }

        internal int Count(string line)
        {
            return Log.Split(line).Length - 1;
        }

        public void Dispose()
        {
            Frame.Reset();
            Console.SetOut(console);
        }
    }
}
