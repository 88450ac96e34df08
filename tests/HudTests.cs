/*
 * Tests how the plug-in swaps status effect icons and lays out the HUD. Effects are matched by
 * prefab name, by display-name token, by effect class name and by localized display name. One
 * effect is matched only while a given plug-in is registered, and unmatched effects keep their
 * vanilla icon. Other tests cover the compact row layout, the periodic ObjectDB scan that swaps
 * prefabs and restores icons of effects no longer active, and the audit log of matched names. Time
 * moves only through World.Play, so the number and length of frames decide when scans and reports
 * run.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using Xunit;

namespace PerfectStatusHUD.Tests
{
    public class HudTests
    {
        /// <summary>
        /// A game effect class whose type name alone is in the name table.
        /// </summary>
        private sealed class SE_Wet : StatusEffect
        {
        }

        [Fact]
        public void IconSwap_OnHudRefreshMatchesPrefabDataAndTypeNames()
        {
            using var world = new World();
            // The first frame's scan is done; the next comes at 2.5 s, so only the HUD refresh swaps.
            world.Play(0.5f);
            // Each effect reaches a mapped name by a different route: the prefab name, the
            // display-name token, and for the third only its class name, since its prefab name is
            // not mapped.
            StatusEffect byPrefab = world.Add("SE_Rested");
            StatusEffect byData = world.Add("Custom_A", "$se_shelter");
            StatusEffect byType = world.Player.GetSEMan().AddStatusEffect(new SE_Wet { name = "Custom_B", m_icon = World.Vanilla("vanilla_B") });

            world.Play(0.5f);

            Assert.Equal("PSH_rested", byPrefab.m_icon.name);
            Assert.Equal("PSH_shelter", byData.m_icon.name);
            Assert.Equal("PSH_wet", byType.m_icon.name);
        }

        [Fact]
        public void IconSwap_ChitinPearlOnlyWhileItsPluginIsLoaded()
        {
            using var world = new World();
            StatusEffect pearl = world.Add("SE_ChitinPearl");
            world.Play(0.5f);
            Assert.Equal("vanilla_SE_ChitinPearl", pearl.m_icon.name);

            // Registering the plug-in id is enough; the next frame swaps the pearl's icon without
            // the effect being added again.
            Chainloader.PluginInfos["nova.chitinarmor"] = new PluginInfo();
            world.Play(0.5f);

            Assert.Equal("PSH_nova_chitin_pearl", pearl.m_icon.name);
        }

        [Fact]
        public void IconSwap_FallsBackToTheLocalizedDisplayName()
        {
            using var world = new World();
            Localization.instance.AddWord("test_custom", "Smoke");
            // Display names are tried as written, in Russian, and as a token resolved through
            // Localization, here to "Smoke".
            StatusEffect english = world.Add("Custom_A", "Rested");
            StatusEffect russian = world.Add("Custom_B", "Сырость");
            StatusEffect token = world.Add("Custom_C", "$test_custom");

            world.Play(0.5f);

            Assert.Equal("PSH_rested", english.m_icon.name);
            Assert.Equal("PSH_wet", russian.m_icon.name);
            Assert.Equal("PSH_smoke", token.m_icon.name);
        }

        [Fact]
        public void IconSwap_LogsAnUnmappedEffectOnceAndKeepsItsIcon()
        {
            using var world = new World();
            StatusEffect unknown = world.Add("SE_Unknown", "Mystery");

            // Ten half-second frames span several refreshes and scans, yet the unmatched name is
            // logged only once.
            world.Play(5f);

            Assert.Equal("vanilla_SE_Unknown", unknown.m_icon.name);
            Assert.Equal(1, world.Count("Unmapped status: SE_Unknown"));
        }

        [Fact]
        public void CompactHud_LaysRowsOutSevenToALineWithTheTimerUnderTheIcon()
        {
            using var world = new World();
            // These nine effects plus the potion below make ten rows; with seven to a line,
            // rows[9] is the third icon of the second line.
            foreach (string name in new[] { "SE_Rested", "SE_Wet", "SE_Shelter", "SE_Cold", "SE_Smoke", "SE_Poison", "SE_Burning", "SE_Frost", "SE_Lightning" })
            {
                world.Add(name, null, 60f);
            }
            world.Add("Potion_health_minor", null, 60f);

            world.Play(1f);

            // The row list is a private field on Hud, so it is read by reflection.
            var rows = (List<RectTransform>)typeof(Hud).GetField("m_statusEffects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(world.Hud);
            Assert.Equal(new Vector2(-80f, -56f), rows[9].anchoredPosition);
            var icon = (RectTransform)rows[9].Find("Icon");
            Assert.Equal(new Vector2(32f, 32f), icon.sizeDelta);
            Assert.Equal(new Vector2(0f, -27f), ((RectTransform)rows[9].Find("TimeText")).anchoredPosition);
            Assert.True(rows[9].Find("TimeText").GetComponent<TMP_Text>().enabled);
            Assert.False(rows[9].Find("Name").GetComponent<TMP_Text>().enabled);
            // In compact rows the cooldown object is hidden for the potion row but stays active
            // for the first row.
            Assert.False(rows[9].Find("Cooldown").gameObject.activeSelf);
            Assert.True(rows[0].Find("Cooldown").gameObject.activeSelf);
        }

        [Fact]
        public void Scan_SwapsObjectDbEffectsAndRestoresRetiredOnes()
        {
            using var world = new World();
            // This effect is only in ObjectDB and never active, yet the scan still swaps its icon.
            StatusEffect prefabOnly = world.Prefab("SE_Shelter");
            StatusEffect wet = world.Add("SE_Wet");
            world.Play(0.5f);
            Assert.Equal("PSH_shelter", prefabOnly.m_icon.name);

            world.Player.GetSEMan().RemoveStatusEffect(wet);
            // Half a second after removal the icon is still swapped; the restore waits for a later
            // scan, reached after 1.5 s more.
            world.Play(0.5f);
            Assert.Equal("PSH_wet", wet.m_icon.name);
            world.Play(1.5f);

            Assert.Equal("vanilla_SE_Wet", wet.m_icon.name);
        }

        [Fact]
        public void Scan_GivesARetiredCloneItsPrefabsVanillaIconFromTheCurrentObjectDb()
        {
            using var world = new World();
            StatusEffect prefab = world.Prefab("SE_Rested");
            world.Play(0.5f);
            Assert.Equal("PSH_rested", prefab.m_icon.name);
            // A retired clone gets its prefab's vanilla icon back, while the prefab itself keeps
            // the swapped one.
            StatusEffect clone = AddAndRetire(world, prefab);
            Assert.Equal("vanilla_SE_Rested", clone.m_icon.name);

            // Replacing ObjectDB with a new one that has a different vanilla icon checks that the
            // restore reads the database seen by the latest scan, which the 2 s of play lets run.
            Object.Destroy(world.Database.gameObject);
            ObjectDB database = new GameObject("ObjectDB").AddComponent<ObjectDB>();
            var newPrefab = new StatusEffect { name = "SE_Rested", m_icon = World.Vanilla("new_vanilla") };
            database.m_StatusEffects.Add(newPrefab);
            world.Play(2f);
            StatusEffect newClone = AddAndRetire(world, newPrefab);

            Assert.Equal("new_vanilla", newClone.m_icon.name);
        }

        /// <summary>
        /// Adds an instance of a swapped prefab, lets a scan see it, then takes it off again.
        /// </summary>
        private static StatusEffect AddAndRetire(World world, StatusEffect prefab)
        {
            // This assert comes before any frame plays, so the new instance shows the swapped icon
            // at once.
            StatusEffect clone = world.Player.GetSEMan().AddStatusEffect(prefab);
            Assert.Equal("PSH_rested", clone.m_icon.name);
            // Two seconds of play let a scan see the clone as active, and two more after removal
            // let a scan retire it.
            world.Play(2f);
            world.Player.GetSEMan().RemoveStatusEffect(clone);
            world.Play(2f);
            return clone;
        }

        [Fact]
        public void Audit_ReportsAt15sThenOnlyWhenTheMatchesChange()
        {
            using var world = new World();
            world.Add("SE_Rested");
            // Fourteen one-second frames bring no report.
            world.Play(14f, 1f);
            Assert.Equal(0, world.Count("Icon audit"));
            // The fifteenth frame brings the first report. 68 matches the embedded icon count
            // checked in LoadTests, and the list names mapped keys not yet seen.
            world.Play(1f, 1f);
            Assert.Contains("Icon audit: 1/68 matched; not yet observed: antidote_mead, archer,", world.Log);

            world.Play(65f, 1f);
            // SE_Wet is added after 80 s of play.
            world.Add("SE_Wet");
            world.Play(54f, 1f);
            Assert.Equal(1, world.Count("Icon audit"));
            // The second report comes only at 135 s, 55 s after the change, and none came in
            // between while the matches stayed the same.
            world.Play(1f, 1f);

            Assert.Equal(2, world.Count("Icon audit"));
            Assert.Contains("Icon audit: 2/68 matched", world.Log);
        }
    }
}
