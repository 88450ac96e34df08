/*
 * Tests loading and unloading the plug-in. At load every embedded PNG becomes an icon and both
 * patches report themselves in the log. At unload, destroying the BepInEx manager object undoes
 * the plug-in's changes.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace PerfectStatusHUD.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Load_TurnsEveryEmbeddedPngIntoASpriteAndPatches()
        {
            using var world = new World();

            // Counts resources in the plug-in assembly whose names contain ".Assets." and end in
            // ".png"; the log must report the same 68.
            int pngs = typeof(Plugin).Assembly.GetManifestResourceNames().Count(n => n.Contains(".Assets.") && n.EndsWith(".png"));
            Assert.Equal(68, pngs);
            Assert.Contains("HUD status refresh patch active", world.Log);
            Assert.Contains("Compendium effect icons patch active", world.Log);
            Assert.Contains("loaded 68 icons", world.Log);
        }

        [Fact]
        public void Unload_RestoresVanillaIconsAndSwapsNoMore()
        {
            using var world = new World();
            StatusEffect rested = world.Add("SE_Rested");
            Sprite vanilla = rested.m_icon;
            world.Dialog.Setup(world.Player);
            world.Play(0.5f);
            Sprite ours = rested.m_icon;
            Assert.Equal("PSH_rested", ours.name);

            // The asserts follow with no frame played, so the restore happens as the manager is
            // destroyed: the original sprite object comes back, the plug-in's sprite is destroyed
            // and both compendium components are removed.
            Object.Destroy(world.Manager);

            Assert.Same(vanilla, rested.m_icon);
            Assert.True(ours == null);
            Assert.Null(world.Dialog.m_textArea.GetComponent<CompendiumIconLayout>());
            Assert.Null(world.Dialog.GetComponent<CompendiumDialogLifetime>());
            StatusEffect wet = world.Add("SE_Wet");
            // 2.5 s reaches past the next scan, yet a newly added effect keeps its vanilla icon.
            world.Play(2.5f);
            Assert.Equal("vanilla_SE_Wet", wet.m_icon.name);
        }
    }
}
