/*
 * Tests the compendium page that lists the player's status effects as linked names with the
 * plug-in's icons placed over the text. Each test builds a World, opens the dialog with Setup on
 * the local player and plays frames so the icons can be created and positioned. It then checks the
 * text area's markup and its enabled, active Image children.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PerfectStatusHUD.Tests
{
    public class CompendiumTests
    {
        /// <summary>
        /// Searches inactive children too, then keeps only images that are enabled and active in
        /// the hierarchy, so hidden leftover icons do not count as shown.
        /// </summary>
        private static Image[] VisibleIcons(World world)
        {
            return world.Dialog.m_textArea.transform.GetComponentsInChildren<Image>(true)
                .Where(image => image.enabled && image.gameObject.activeInHierarchy).ToArray();
        }

        [Fact]
        public void Compendium_ListsLinkedEffectsWithIconsAtTheirNames()
        {
            using var world = new World();
            Localization.instance.AddWord("inventory_selectedgp", "Guardian power");
            world.Add("SE_Rested", "Rested").m_tooltip = "Stamina regenerates faster";
            // A hidden effect must be left out of the page text.
            world.Add("SE_Wet", "Soaked").m_hidden = true;
            // The guardian power is a prefab, not an active effect, yet it is listed under the
            // localized heading with the next link id, PSH_1.
            world.Player.m_guardianSE = world.Prefab("GP_Eikthyr", "Eikthyr");

            world.Dialog.Setup(world.Player);
            world.Play(0.5f);

            string text = world.Dialog.m_textArea.text;
            Assert.StartsWith("<indent=64><link=\"PSH_0\"><color=orange>Rested</color></link>\nStamina regenerates faster\n\n", text);
            Assert.DoesNotContain("Soaked", text);
            Assert.Contains("<color=yellow>Guardian power</color>\n<link=\"PSH_1\"><color=orange>Eikthyr</color></link>", text);
            Image[] icons = VisibleIcons(world);
            Assert.Equal(new[] { "PSH_rested", "PSH_eikthyr" }, icons.Select(icon => icon.sprite.name));
            // The text area's top is 400 with a top margin of 10; each line is 20 high.
            Assert.Equal(new Vector3(-264f, 392f, 0f), icons[0].rectTransform.localPosition);
            // The Eikthyr link sits four lines below the Rested one (name, tooltip, blank line,
            // heading), so 392 - 4 × 20 = 312.
            Assert.Equal(new Vector3(-264f, 312f, 0f), icons[1].rectTransform.localPosition);

            // Prepending a newline pushes every line down by one, so after more frames the first
            // icon moves from 392 to 372; positions follow the current text.
            world.Dialog.m_textArea.text = "\n" + text;
            world.Play(1f);

            Assert.Equal(new Vector3(-264f, 372f, 0f), icons[0].rectTransform.localPosition);
        }

        [Fact]
        public void Compendium_ClearsIconsOnAnotherPageOnCloseAndOnDestroy()
        {
            using var world = new World();
            world.Add("SE_Rested");
            world.Dialog.Setup(world.Player);
            world.Play(0.5f);
            Assert.Single(VisibleIcons(world));

            world.Dialog.ShowText(new TextsDialog.TextInfo("Lore", "Another page"));
            world.Play(0.5f);
            Assert.Empty(VisibleIcons(world));

            world.Add("SE_Wet");
            world.Dialog.Setup(world.Player);
            world.Play(0.5f);
            Assert.Equal(new[] { "PSH_rested", "PSH_wet" }, VisibleIcons(world).Select(icon => icon.sprite.name));
            // Reactivating the dialog after closing, without calling Setup, must show no icons, so
            // closing clears them.
            world.Dialog.OnClose();
            world.Dialog.gameObject.SetActive(true);
            world.Play(0.5f);
            Assert.Empty(VisibleIcons(world));

            Image[] images = world.Dialog.m_textArea.transform.GetComponentsInChildren<Image>(true);
            // Destroyed Unity objects compare equal to null, so every image under the text area
            // must go when the dialog is destroyed.
            Object.Destroy(world.Dialog.gameObject);
            Assert.All(images, image => Assert.True(image == null));
        }
    }
}
