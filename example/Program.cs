// The start: does what BepInEx and the game do, and no more. Each argument is one active effect,
// prefab[:display name], with a vanilla sprite of its own; a GP_ prefab is the guardian power.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using PerfectStatusHUD;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        // The game's side: its database, HUD, local player and compendium dialog.
        Localization.instance.AddWord("inventory_activeeffects", "Active effects");
        Localization.instance.AddWord("inventory_selectedgp", "Guardian power");
        ObjectDB database = new GameObject("ObjectDB").AddComponent<ObjectDB>();
        Hud hud = new GameObject("Hud", typeof(RectTransform)).AddComponent<Hud>();
        Player player = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer = player;
        TextsDialog dialog = new GameObject("TextsDialog", typeof(RectTransform)).AddComponent<TextsDialog>();
        dialog.OnClose();
        var effects = new List<StatusEffect>();
        foreach (string arg in args)
        {
            string[] parts = arg.Split(':', 2);
            var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            // Every sample effect is timed, so the HUD turns each row's cooldown on.
            var prefab = new StatusEffect
            {
                name = parts[0],
                m_name = parts.Length > 1 ? parts[1] : parts[0],
                m_tooltip = "Tooltip of " + parts[0],
                m_ttl = 300f,
                m_icon = Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 100f)
            };
            prefab.m_icon.name = "vanilla_" + parts[0];
            database.m_StatusEffects.Add(prefab);
            effects.Add(prefab);
            if (parts[0].StartsWith("GP_", StringComparison.Ordinal))
            {
                player.m_guardianSE = prefab;
            }
            else
            {
                effects.Add(player.GetSEMan().AddStatusEffect(prefab));
            }
        }

        // BepInEx's side: register the plug-in and add it to a new object.
        var metadata = (BepInPlugin)Attribute.GetCustomAttribute(typeof(Plugin), typeof(BepInPlugin));
        Chainloader.PluginInfos[metadata.GUID] = new PluginInfo();
        GameObject manager = new GameObject("BepInEx_Manager");
        manager.AddComponent<Plugin>();

        // Play 20 seconds, past the first icon audit at 15.
        for (int frame = 0; frame < 40; frame++)
        {
            Frame.Play(0.5f);
        }
        var hudEffects = new List<StatusEffect>();
        player.GetSEMan().GetHUDStatusEffects(hudEffects);
        var rows = (List<RectTransform>)typeof(Hud).GetField("m_statusEffects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hud);
        for (int i = 0; i < rows.Count; i++)
        {
            var icon = (RectTransform)rows[i].Find("Icon");
            Console.WriteLine("HUD row {0}: {1} icon={2} position={3} size={4} timer={5} cooldown={6}", i, hudEffects[i].name,
                icon.GetComponent<Image>().sprite.name, rows[i].anchoredPosition, icon.sizeDelta,
                ((RectTransform)rows[i].Find("TimeText")).anchoredPosition, rows[i].Find("Cooldown").gameObject.activeSelf ? "on" : "off");
        }

        // The ObjectDB prefabs are swapped by the plug-in's scan, not by the HUD.
        PrintEffectIcons(effects);

        dialog.Setup(player);
        Frame.Play(0.5f);
        Console.WriteLine("Compendium page:\n" + dialog.m_textArea.text);
        PrintCompendiumIcons(dialog);
        dialog.OnClose();
        Console.WriteLine("Compendium closed.");
        PrintCompendiumIcons(dialog);

        UnityEngine.Object.Destroy(manager);
        Console.WriteLine("Plug-in destroyed.");
        PrintEffectIcons(effects);
    }

    private static void PrintEffectIcons(List<StatusEffect> effects)
    {
        foreach (StatusEffect effect in effects)
        {
            Console.WriteLine("{0}: icon={1}", effect.name, effect.m_icon.name);
        }
    }

    private static void PrintCompendiumIcons(TextsDialog dialog)
    {
        foreach (Image image in dialog.m_textArea.transform.GetComponentsInChildren<Image>(true))
        {
            Console.WriteLine("Compendium icon: {0} position={1} visible={2}", image.sprite == null ? "none" : image.sprite.name,
                image.rectTransform.localPosition, image.enabled && image.gameObject.activeInHierarchy);
        }
    }
}
