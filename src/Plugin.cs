/*
 * Replaces the sprites of game status effects with PNG sprites embedded in this assembly, and
 * shows them in the HUD and on the compendium's active-effects page. Awake turns each embedded
 * resource ending in .png under an ".Assets." path into a sprite cropped to its visible pixels,
 * then patches Hud.UpdateStatusEffects and three TextsDialog methods through Harmony. Update
 * rescans every two seconds, and the HUD prefix rescans the list about to be drawn. ReplaceAll
 * maps each effect's prefab name, data name, type name or localized display text to an icon key,
 * records the previous sprite and writes the replacement into m_icon. ScanEffects restores effects
 * that are no longer live, OnDestroy restores the rest, and the static active field links the
 * static Harmony callbacks to the enabled instance.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace PerfectStatusHUD
{
    /// <summary>
    /// The soft dependency lets this plugin load whether or not nova.chitinarmor is present, while
    /// ordering it after that plugin when it is installed.
    /// </summary>
    [BepInPlugin("com.pelrelor.statushud", "Perfect Status HUD", "0.2.0")]
    [BepInDependency("nova.chitinarmor", BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Keyed by the resource file name without extension, e.g. "X.Assets.wet.png" becomes
        /// "wet". The comparer is case-insensitive, so icon keys from the names table match
        /// regardless of case.
        /// </summary>
        private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// One-shot log keys: a message is written only when its key is added for the first time,
        /// so scans every two seconds do not repeat warnings.
        /// </summary>
        private readonly HashSet<string> logged = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Icon keys that have been applied at least once; the periodic audit in Update compares
        /// this against sprites.
        /// </summary>
        private readonly HashSet<string> matchedIcons = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Unscaled time of the next scan; it starts at zero, so the first Update scans
        /// immediately.
        /// </summary>
        private float nextScan;
        /// <summary>
        /// The first icon audit runs once unscaled time reaches 15 seconds, and later audits run
        /// every 60 seconds.
        /// </summary>
        private float nextAudit = 15f;
        /// <summary>
        /// Every sprite created in Awake. An m_icon found in this set means the effect already
        /// carries a replacement, and restores happen only while it still does.
        /// </summary>
        private readonly HashSet<Sprite> ownedSprites = new HashSet<Sprite>();
        /// <summary>
        /// Sprite seen on the first replacement for each prefab name with "(Clone)" stripped.
        /// Clones that already arrive with a replacement use it as their restore value. Cleared
        /// whenever ObjectDB.instance changes.
        /// </summary>
        private readonly Dictionary<string, Sprite> originalPrefabIcons = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Rebuilt on each scan from ObjectDB prefabs, the local player's effects and the guardian
        /// power; any originalIcons entry missing from it is retired.
        /// </summary>
        private readonly HashSet<StatusEffect> liveEffects = new HashSet<StatusEffect>();
        /// <summary>
        /// Scratch list, because originalIcons cannot be modified while it is being enumerated.
        /// </summary>
        private readonly List<StatusEffect> retiredEffects = new List<StatusEffect>();
        /// <summary>
        /// Sprite each instance carried before its first replacement; OnDestroy and ScanEffects
        /// write it back.
        /// </summary>
        private readonly Dictionary<StatusEffect, Sprite> originalIcons = new Dictionary<StatusEffect, Sprite>();
        /// <summary>
        /// Static because the Harmony postfixes are static. Maps each dialog to the TextInfo whose
        /// text was rewritten and the icon list whose positions match the PSH_n link numbers in
        /// that text.
        /// </summary>
        private static readonly Dictionary<TextsDialog, CompendiumEntry> compendiumEntries = new Dictionary<TextsDialog, CompendiumEntry>();

        /// <summary>
        /// Uses the harmony instance created in Awake. All three patches share one try block, so if
        /// one fails, any patch already applied stays in place and the failure is logged as an
        /// error.
        /// </summary>
        private void PatchCompendium()
        {
            try
            {
                // A postfix on AddActiveEffects rewrites the page text after the vanilla method
                // has built it.
                harmony.Patch(AccessTools.Method(typeof(TextsDialog), "AddActiveEffects"), null,
                    new HarmonyMethod(typeof(Plugin), "CompendiumEffectsPostfix"), null, null, null);
                // Targets the ShowText overload that takes a single TextInfo; its postfix attaches
                // icons only when that exact page is displayed.
                harmony.Patch(AccessTools.Method(typeof(TextsDialog), "ShowText", new Type[] { typeof(TextsDialog.TextInfo) }), null,
                    new HarmonyMethod(typeof(Plugin), "CompendiumShowPostfix"), null, null, null);
                // The close postfix drops the dialog's entry and clears any icons shown on it.
                harmony.Patch(AccessTools.Method(typeof(TextsDialog), "OnClose"), null,
                    new HarmonyMethod(typeof(Plugin), "CompendiumClosePostfix"), null, null, null);
                Logger.LogInfo("Compendium effect icons patch active");
            }
            catch (Exception e)
            {
                Logger.LogError("Compendium patch: " + e);
            }
        }

        /// <summary>
        /// Rebuilds the first TextInfo of the dialog as a list of the local player's HUD effects,
        /// plus the guardian power. Each effect becomes a numbered link, and its sprite goes into a
        /// parallel list saved for CompendiumShowPostfix.
        /// </summary>
        private static void CompendiumEffectsPostfix(TextsDialog __instance)
        {
            if (active == null || Player.m_localPlayer == null) return;
            try
            {
                // The scan runs first so the m_icon values collected below are already replacement
                // sprites.
                active.ScanEffects();
                // m_texts is read through reflection; FieldValue also searches base types and
                // returns null when the field is absent.
                List<TextsDialog.TextInfo> list = FieldValue(__instance, "m_texts") as List<TextsDialog.TextInfo>;
                if (list == null || list.Count == 0) return;
                // Only the first TextInfo is rewritten; the rest of the dialog's pages are left as
                // they are.
                TextsDialog.TextInfo primary = list[0];
                List<StatusEffect> effects = new List<StatusEffect>();
                Player.m_localPlayer.GetSEMan().GetHUDStatusEffects(effects);
                List<Sprite> icons = new List<Sprite>();
                // The TextMeshPro indent tag shifts all effect text right by 64 units, leaving a
                // left column beside the entries.
                var body = new System.Text.StringBuilder("<indent=64>");
                foreach (StatusEffect effect in effects)
                {
                    // Hidden and null effects are skipped, so the page lists what the HUD would
                    // show.
                    if (effect == null || effect.m_hidden) continue;
                    AppendCompendiumEffect(body, icons, effect);
                    // Every entry, including the last HUD effect, is followed by a blank line, so
                    // the guardian heading starts on its own paragraph.
                    body.Append("\n\n");
                }
                StatusEffect guardian; float guardianTime;
                Player.m_localPlayer.GetGuardianPowerHUD(out guardian, out guardianTime);
                if (guardian != null)
                {
                    // Force the guardian power icon once before appending it.
                    active.ReplaceAll(new StatusEffect[] { guardian });
                    // The heading carries no link, so it does not use an icon index; the
                    // guardian's link continues the numbering after the HUD effects.
                    body.Append("<color=yellow>").Append(Localization.instance.Localize("$inventory_selectedgp"))
                        .Append("</color>\n");
                    AppendCompendiumEffect(body, icons, guardian);
                }
                body.Append("</indent>");
                // TextArea is only a view over the TextInfo, so patch the source.
                primary.m_text = body.ToString();
                // The lifetime component is added once per dialog object and reused on later
                // openings instead of stacking duplicates.
                if (__instance.gameObject.GetComponent<CompendiumDialogLifetime>() == null)
                    __instance.gameObject.AddComponent<CompendiumDialogLifetime>();
                // The TextInfo reference is kept so CompendiumShowPostfix can tell, by reference
                // equality, whether the page being shown is the one rewritten here.
                compendiumEntries[__instance] = new CompendiumEntry { Text = primary, Icons = icons };
            }
            catch (Exception e) { if (active.logged.Add("compendium-effects-error")) active.Logger.LogWarning("Compendium effects: " + e); }
        }

        /// <summary>
        /// Appends a link named PSH_ followed by the current icon count, then adds the sprite, so
        /// link n always pairs with icons[n]. For example, with three HUD effects the guardian gets
        /// PSH_3 and icons[3].
        /// </summary>
        private static void AppendCompendiumEffect(System.Text.StringBuilder body, List<Sprite> icons, StatusEffect effect)
        {
            int index = icons.Count;
            body.Append("<link=\"PSH_").Append(index).Append("\"><color=orange>")
                .Append(Localization.instance.Localize(effect.m_name))
                .Append("</color></link>\n")
                .Append(Localization.instance.Localize(effect.GetTooltipString()));
            // The sprite is added even when m_icon is null, so link numbers and list positions
            // stay aligned.
            icons.Add(effect.m_icon);
        }

        /// <summary>
        /// __0 is the TextInfo being shown. Icons are attached only if it is the same object stored
        /// for this dialog; any other page clears the layout.
        /// </summary>
        private static void CompendiumShowPostfix(TextsDialog __instance, TextsDialog.TextInfo __0)
        {
            if (active == null || __instance.m_textArea == null) return;
            try
            {
                var layout = __instance.m_textArea.GetComponent<CompendiumIconLayout>();
                CompendiumEntry entry;
                // Both a missing entry and a different page object take this branch.
                if (!compendiumEntries.TryGetValue(__instance, out entry) || !object.ReferenceEquals(entry.Text, __0))
                {
                    if (layout != null) layout.SetIcons(null);
                    return; // never attach stale icons to another compendium page
                }
                // The layout component is created on the text area on first use and reused
                // afterwards.
                if (layout == null) layout = __instance.m_textArea.gameObject.AddComponent<CompendiumIconLayout>();
                layout.SetIcons(entry.Icons);
            }
            catch (Exception e)
            {
                if (active.logged.Add("compendium-layout-error")) active.Logger.LogWarning("Compendium layout: " + e);
            }
        }

        private static void CompendiumClosePostfix(TextsDialog __instance)
        {
            ClearCompendium(__instance);
        }

        /// <summary>
        /// Called from OnDestroy. It strips icon layouts and lifetime components from every tracked
        /// dialog that still exists, then empties the static map, which would otherwise outlive
        /// this instance.
        /// </summary>
        private static void CleanupCompendium()
        {
            foreach (TextsDialog dialog in new List<TextsDialog>(compendiumEntries.Keys))
            {
                // Unity's overloaded == treats destroyed dialogs as null; they are skipped here
                // and dropped by the Clear below.
                if (dialog == null) continue;
                if (dialog.m_textArea != null)
                {
                    var layout = dialog.m_textArea.GetComponent<CompendiumIconLayout>();
                    if (layout != null) { layout.SetIcons(null); UnityEngine.Object.Destroy(layout); }
                }
                var lifetime = dialog.GetComponent<CompendiumDialogLifetime>();
                if (lifetime != null) UnityEngine.Object.Destroy(lifetime);
            }
            compendiumEntries.Clear();
        }

        /// <summary>
        /// The first check tests for a true C# null only, so a destroyed dialog, whose managed
        /// object still exists, is still removed from the map. Unity's == is then used before its
        /// components are touched.
        /// </summary>
        internal static void ClearCompendium(TextsDialog dialog)
        {
            if (ReferenceEquals(dialog, null)) return;
            compendiumEntries.Remove(dialog);
            if (dialog == null || dialog.m_textArea == null) return;
            var layout = dialog.m_textArea.GetComponent<CompendiumIconLayout>();
            if (layout != null) layout.SetIcons(null);
        }

        /// <summary>
        /// Assigned in OnEnable and cleared in OnDestroy only if it still points at this instance;
        /// every static callback returns early while it is null.
        /// </summary>
        private static Plugin active;

        /// <summary>
        /// Holds sprite names rather than icon keys, so each carries the "PSH_" prefix that Awake
        /// gives every sprite name. Rows showing one of these have their cooldown object hidden.
        /// </summary>
        private static readonly HashSet<string> meadSprites = new HashSet<string>(new[] {
            "PSH_deathstinger_resist", "PSH_lightfoot_mead", "PSH_health_major", "PSH_health_medium",
            "PSH_health_minor", "PSH_love_potion", "PSH_powerful_healing_mead", "PSH_stamina_major",
            "PSH_stamina_medium", "PSH_stamina_minor", "PSH_troll_strength_mead", "PSH_eitr_minor",
            "PSH_vananidir_drink", "PSH_ratatosk_elixir", "PSH_frost_resist_mead", "PSH_antidote_mead",
            "PSH_barley_wine", "PSH_tasty_mead", "PSH_powerful_eitr", "PSH_berserker_mead"
        }, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Pairs a rewritten page with its icon list; see compendiumEntries.
        /// </summary>
        private sealed class CompendiumEntry { internal TextsDialog.TextInfo Text; internal List<Sprite> Icons; }
        private HarmonyLib.Harmony harmony;
        /// <summary>
        /// Hud's m_statusEffects is resolved once when the class loads and read as a list of row
        /// transforms. If it is missing, ResizeHudIcons returns without changing anything.
        /// </summary>
        private static readonly FieldInfo hudRowsField = AccessTools.Field(typeof(Hud), "m_statusEffects");
        /// <summary>
        /// cachedHud, cachedTemplateSize, cachedTimerHeight and hudRows together decide whether the
        /// HUD grid must be laid out again.
        /// </summary>
        private Hud cachedHud;
        private ObjectDB cachedDatabase;
        /// <summary>
        /// References cached for one HUD row, so later calls skip Find and GetComponent lookups.
        /// </summary>
        private sealed class HudRow { internal RectTransform Row, Icon, Timer; internal Image Image; internal Transform Cooldown; }
        private readonly List<HudRow> hudRows = new List<HudRow>();
        /// <summary>
        /// Full and cropped pixel sizes of shelter.png; both stay zero if that file is not
        /// embedded, and the plain square icon size is used instead.
        /// </summary>
        private Vector2 cachedTemplateSize, shelterTextureSize, shelterVisibleSize;
        private float cachedTimerHeight;
        /// <summary>
        /// Maps aliases (prefab names, type names, m_name tokens and clone-free variants) to icon
        /// keys, which must equal PNG file names to take effect.
        /// </summary>
        private static readonly Dictionary<string, string> names = CreateNames();
        /// <summary>
        /// Built once with a case-insensitive comparer. A key with no embedded PNG still resolves,
        /// but ReplaceAll then leaves the effect unchanged without logging, because it only logs
        /// unresolved names.
        /// </summary>
        private static Dictionary<string, string> CreateNames()
        {
            var m = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Add(m, "resting", "SE_Resting", "Resting", "$se_resting");
            Add(m, "fire", "SE_NearFire", "NearFire", "SE_Fire", "$se_fire", "$se_nearfire", "$se_fireplace");
            Add(m, "wisp_light", "SE_WispLight", "WispLight", "SE_Wisp", "Wisp", "$se_wisplight", "$se_wisp");
            Add(m, "no_skill_drain", "SE_NoSkillDrain", "NoSkillDrain", "$se_noskilldrain", "SE_Death", "Death", "$se_death", "SE_DeathProtection", "DeathProtection", "$se_deathprotection", "$se_noskillloss", "$se_no_skill_drain");
            Add(m, "rested", "SE_Rested", "Rested", "$se_rested");
            Add(m, "feather", "SE_FeatherFall", "FeatherFall", "SE_Feather", "$se_featherfall");
            Add(m, "wet", "SE_Wet", "Wet", "$se_wet");
            Add(m, "corpse_run", "SE_CorpseRun", "CorpseRun", "$se_corpserun");
            Add(m, "shelter", "SE_Shelter", "Shelter", "$se_shelter", "$se_sheltered");
            Add(m, "sneaky", "SE_Sneaky", "Sneaky", "SE_Sneak", "$se_sneaky");
            Add(m, "archer", "SE_SkilledArcher", "SkilledArcher", "$se_skilledarcher");
            Add(m, "berserker", "SE_Berserker", "Berserker", "SE_Berserk", "$se_berserker");
            Add(m, "encumbered", "SE_Encumbered", "Encumbered", "$se_encumbered");
            Add(m, "smoke", "SE_Smoke", "Smoke", "$se_smoke");
            Add(m, "freezing", "SE_Freezing", "Freezing", "$se_freezing");
            Add(m, "cold", "SE_Cold", "Cold", "$se_cold");
            Add(m, "burning", "SE_Burning", "Burning", "$se_burning", "SE_Burn", "$se_burn");
            Add(m, "immobilized", "SE_Immobilized", "Immobilized", "$se_immobilized", "SE_Rooted", "Rooted", "$se_rooted");
            Add(m, "harpooned", "SE_Harpooned", "Harpooned", "$se_harpooned");
            Add(m, "magic_barrier", "SE_Shield", "SE_StaffShield", "SE_Staff_shield", "StaffShield", "Staff_shield", "$se_shield", "$se_staffshield", "$se_staff_shield", "SE_MagicBarrier", "MagicBarrier", "$se_magicbarrier");
            Add(m, "fishing_hat", "SE_FishingHat", "FishingHat", "$se_fishinghat", "SE_Fishing", "Fishing", "$se_fishing");
            Add(m, "fenris_blessing", "SE_Fenris", "SE_FenrisBlessing", "SE_FenrisSet", "SetEffect_Fenris", "SetEffect_FenrisArmor", "$se_fenris", "$se_fenrisblessing");
            Add(m, "tarred", "SE_Tarred", "Tarred", "$se_tarred");
            Add(m, "slimed", "SE_Slimed", "Slimed", "$se_slimed");
            Add(m, "wind_run", "SE_WindRun", "WindRun", "$se_windrun");
            Add(m, "ask_endurance", "SE_Ask", "SE_AskEndurance", "SetEffect_AskArmor", "SetEffect_Ask", "$se_ask", "$se_askendurance");
            Add(m, "rotting_rage", "SE_RottingRage", "RottingRage", "$se_rottingrage");
            Add(m, "frost", "SE_Frost", "Frost", "$se_frost");
            Add(m, "lightning", "SE_Lightning", "Lightning", "$se_lightning");
            Add(m, "staggered", "SE_Stagger", "SE_Staggered", "Staggered", "$se_stagger", "$se_staggered");
            Add(m, "poison", "SE_Poison", "Poison", "$se_poison");
            Add(m, "harvester", "SetEffect_HarvesterArmor", "SE_Harvester", "Harvester", "$se_harvester");
            Add(m, "sick", "SE_Vomit", "SE_Sick", "SE_FeelingSick", "FeelingSick", "$se_sick", "$se_feelingsick", "$se_vomit");
            Add(m, "health_minor", "Potion_health_minor", "SE_Potion_health_minor", "$se_potion_health_minor");
            Add(m, "health_medium", "Potion_health_medium", "SE_Potion_health_medium", "$se_potion_health_medium");
            Add(m, "health_major", "Potion_health_major", "SE_Potion_health_major", "$se_potion_health_major");
            Add(m, "stamina_minor", "Potion_stamina_minor", "SE_Potion_stamina_minor", "$se_potion_stamina_minor");
            Add(m, "stamina_medium", "Potion_stamina_medium", "SE_Potion_stamina_medium", "$se_potion_stamina_medium");
            Add(m, "stamina_major", "Potion_stamina_major", "SE_Potion_stamina_major", "$se_potion_stamina_major");
            Add(m, "queen", "GP_Queen", "SE_Queen", "Queen", "$se_queen");
            Add(m, "bonemass", "GP_Bonemass", "SE_Bonemass", "Bonemass", "$se_bonemass");
            Add(m, "moder", "GP_Moder", "SE_Moder", "Moder", "$se_moder");
            Add(m, "yagluth", "GP_Yagluth", "SE_Yagluth", "Yagluth", "$se_yagluth");
            Add(m, "eikthyr", "GP_Eikthyr", "SE_Eikthyr", "Eikthyr", "$se_eikthyr");
            Add(m, "elder", "GP_TheElder", "SE_TheElder", "TheElder", "The Elder", "$se_theelder", "$se_elder");
            Add(m, "frost_resist_mead", "Potion_frostresist", "SE_Potion_frostresist", "$se_potion_frostresist");
            Add(m, "antidote_mead", "Potion_poisonresist", "SE_Potion_poisonresist", "$se_potion_poisonresist");
            Add(m, "barley_wine", "Potion_barleywine", "SE_Potion_barleywine", "$se_potion_barleywine");
            Add(m, "dvergr_power", "SE_DvergrPower", "DvergrPower", "$se_dvergrpower");
            Add(m, "megingjord", "SE_Megingjord", "Megingjord", "$se_megingjord");
            Add(m, "lox_set", "SE_LoxSet", "SetEffect_Lox", "SetEffect_LoxArmor", "LoxSet", "$se_loxset", "$se_loxarmor");
            Add(m, "duzhka", "SE_Duzhka", "Duzhka", "$se_duzhka");
            Add(m, "vanguard", "SE_Vanguard", "Vanguard", "$se_vanguard");
            Add(m, "love_potion", "SE_LovePotion", "LovePotion", "Potion_love", "SE_Potion_love", "$se_lovepotion", "$se_potion_love");
            Add(m, "eitr_minor", "SE_EitrMinor", "EitrMinor", "Potion_eitr_minor", "SE_Potion_eitr_minor", "$se_potion_eitr_minor");
            Add(m, "berserker_mead", "SE_BerserkerMead", "BerserkerMead", "Potion_berserker", "SE_Potion_berserker", "$se_berserkermead");
            Add(m, "lightfoot_mead", "SE_LightfootMead", "LightfootMead", "Potion_lightfoot", "SE_Potion_lightfoot", "$se_lightfootmead");
            Add(m, "troll_strength_mead", "SE_TrollStrengthMead", "TrollStrengthMead", "Potion_trollstrength", "SE_Potion_trollstrength", "$se_trollstrengthmead");
            Add(m, "vananidir_drink", "SE_Vananidir", "SE_VananidirDrink", "Vananidir", "VananidirDrink", "Potion_vananidir", "SE_Potion_vananidir", "$se_vananidir");
            Add(m, "beast_whisper", "SE_BeastWhisper", "BeastWhisper", "Potion_beastwhisper", "SE_Potion_beastwhisper", "$se_beastwhisper");
            Add(m, "deathstinger_resist", "SE_DeathstingerResist", "DeathstingerResist", "Potion_deathstingerresist", "SE_Potion_deathstingerresist", "$se_deathstingerresist");
            Add(m, "ratatosk_elixir", "SE_Ratatosk", "SE_RatatoskElixir", "Ratatosk", "RatatoskElixir", "Potion_ratatosk", "SE_Potion_ratatosk", "$se_ratatosk");
            Add(m, "powerful_eitr", "SE_PowerfulEitr", "PowerfulEitr", "Potion_eitr_major", "SE_Potion_eitr_major", "$se_powerfuleitr");
            Add(m, "tasty_mead", "SE_TastyMead", "TastyMead", "Potion_tasty", "SE_Potion_tasty", "$se_tastymead");
            Add(m, "powerful_healing_mead", "SE_PowerfulHealingMead", "PowerfulHealingMead", "Potion_health_mega", "SE_Potion_health_mega", "Potion_health_powerful", "SE_Potion_health_powerful", "$se_powerfulhealingmead");
            // This second block adds further aliases for keys already listed above. Because Add
            // writes through the indexer, an alias repeated here is simply reassigned.
            Add(m, "fire", "CampFire", "$se_fire_name");
            Add(m, "wisp_light", "Demister", "$item_demister");
            Add(m, "no_skill_drain", "SoftDeath", "$se_softdeath_name");
            Add(m, "feather", "SlowFall", "$se_slowfall_name");
            Add(m, "smoke", "Smoked", "$se_smoked_name");
            Add(m, "tarred", "Tared", "$se_tared_name");
            Add(m, "sick", "Puke", "$se_puke_name");
            Add(m, "megingjord", "BeltStrength", "$item_beltstrength");
            Add(m, "duzhka", "Wishbone", "$se_wishbone_name");
            Add(m, "fenris_blessing", "SetEffect_FenringArmor", "$se_fenringseteffect_name");
            Add(m, "ask_endurance", "SetEffect_AshlandsMediumArmor", "$se_ashlandsmediumarmorseteffect_name");
            Add(m, "rotting_rage", "SetEffect_BerserkerUndeadArmor", "$se_berserker_undead_effect_name");
            Add(m, "vanguard", "SetEffect_DeepNorthMediumArmor", "$se_deepnorthmediumarmorseteffect_name");
            Add(m, "fishing_hat", "SetEffect_FishingHat", "$item_helmet_fishinghat");
            Add(m, "archer", "SetEffect_RootArmor", "$se_rootseteffect_name");
            Add(m, "sneaky", "SetEffect_TrollArmor", "$se_trollseteffect_name");
            Add(m, "berserker", "SetEffect_BerserkerArmor", "$se_berserkereffect_name");
            Add(m, "lox_set", "SetEffect_LoxArmor", "$se_loxseteffect_name");
            Add(m, "dvergr_power", "SE_Dvergr_buff", "$dvergr_buff");
            Add(m, "stamina_major", "Potion_stamina_lingering", "$item_mead_stamina_lingering");
            Add(m, "powerful_eitr", "Potion_eitr_lingering", "$item_mead_eitr_lingering");
            Add(m, "powerful_healing_mead", "Potion_health_lingering", "$item_mead_hp_lingering");
            Add(m, "berserker_mead", "Potion_bzerker", "$item_mead_bzerker");
            Add(m, "lightfoot_mead", "Potion_LightFoot", "$item_mead_lightfoot");
            Add(m, "troll_strength_mead", "Potion_strength", "$item_mead_strength");
            Add(m, "vananidir_drink", "Potion_swimmer", "$item_mead_swimmer");
            Add(m, "beast_whisper", "Potion_tamer", "$item_mead_tamer");
            Add(m, "deathstinger_resist", "Potion_BugRepellent", "$item_mead_bugrepellent");
            Add(m, "ratatosk_elixir", "Potion_hasty", "$item_mead_hasty");
            Add(m, "love_potion", "Potion_TrollPheromones", "$item_mead_trollpheromones");
            // These two aliases have no "$" token, so only the prefab or type name can match them.
            Add(m, "immobilized", "ImmobilizedAshlands", "ImmobilizedLong");
            // fader and northern_vengeance appear only here and have no case in ResolveLocalized,
            // so only these aliases select them.
            Add(m, "fader", "GP_Fader", "SE_Fader", "$se_fader_name");
            Add(m, "northern_vengeance", "Staff_FrostOrbs", "$se_frostorbs");
            return m;
        }
        /// <summary>
        /// Writes through the indexer, so an alias given to two keys ends up with whichever Add
        /// runs last.
        /// </summary>
        private static void Add(Dictionary<string, string> m, string icon, params string[] aliases) { foreach (string n in aliases) m[n] = icon; }

        /// <summary>
        /// Loads the embedded icons first, then installs the HUD patch and the compendium patches;
        /// load errors are logged per file and skip only that file.
        /// </summary>
        private void Awake()
        {
            var asm = Assembly.GetExecutingAssembly();
            foreach (string resource in asm.GetManifestResourceNames())
            {
                // Only resources whose name contains ".Assets." and ends in .png are loaded; the
                // icon name is the part after that marker.
                int marker = resource.IndexOf(".Assets.", StringComparison.OrdinalIgnoreCase);
                if (marker < 0 || !resource.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) continue;
                // Example: "PerfectStatusHUD.Assets.shelter.png" becomes "shelter.png" after the
                // marker, then "shelter" once four characters are cut.
                string name = resource.Substring(marker + ".Assets.".Length); name = name.Substring(0, name.Length - 4);
                try
                {
                    using (Stream s = asm.GetManifestResourceStream(resource))
                    using (MemoryStream m = new MemoryStream())
                    {
                        s.CopyTo(m);
                        // The 2x2 texture is a placeholder; LoadImage resizes it to the PNG's
                        // dimensions.
                        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        // A failed decode destroys the placeholder texture and moves on to the
                        // next resource.
                        if (!ImageConversion.LoadImage(texture, m.ToArray(), false)) { UnityEngine.Object.Destroy(texture); Logger.LogWarning("Invalid PNG: " + name); continue; }
                        texture.name = "PSH_" + name; texture.wrapMode = TextureWrapMode.Clamp; texture.filterMode = FilterMode.Bilinear;
                        // Cropping reads pixels, so it must run before Apply(false, true) makes
                        // the texture non-readable.
                        Rect bounds = VisibleBounds(texture);
                        // The shelter sizes are saved as the reference for icon scaling in
                        // ResizeHudIcons.
                        if (name == "shelter") { shelterTextureSize = new Vector2(texture.width, texture.height); shelterVisibleSize = bounds.size; }
                        // Centre pivot at 100 pixels per unit; the rectangle is the cropped
                        // visible area, not the whole texture.
                        var sprite = Sprite.Create(texture, bounds, new Vector2(0.5f, 0.5f), 100f);
                        // Apply uploads the texture and frees its CPU copy. Each sprite is
                        // registered in ownedSprites so replaced icons can be recognised later.
                        texture.Apply(false, true); sprite.name = texture.name; sprites[name] = sprite; ownedSprites.Add(sprite);
                    }
                }
                catch (Exception e) { Logger.LogWarning("PNG load error " + name + ": " + e.Message); }
            }
            try
            {
                harmony = new HarmonyLib.Harmony("com.pelrelor.statushud.hudfix");
                // FindType searches loaded assemblies by full type name, so this works only for a
                // type named Hud in the global namespace.
                var hudType = FindType("Hud");
                var refreshMethod = hudType == null ? null : AccessTools.Method(hudType, "UpdateStatusEffects");
                if (refreshMethod != null)
                {
                    // The private static callbacks are looked up by reflection. The prefix swaps
                    // icons in the list about to be drawn; the postfix lays out the rows.
                    harmony.Patch(refreshMethod, new HarmonyMethod(typeof(Plugin).GetMethod("HudPrefix", BindingFlags.Static | BindingFlags.NonPublic)),
                        new HarmonyMethod(typeof(Plugin).GetMethod("HudPostfix", BindingFlags.Static | BindingFlags.NonPublic)), null, null, null);
                    Logger.LogInfo("HUD status refresh patch active");
                }
                else Logger.LogWarning("Hud.UpdateStatusEffects not found; using periodic replacement");
            }
            catch (Exception e) { Logger.LogWarning("HUD patch: " + e.Message); }
            // Runs after harmony is assigned, because it patches through that instance.
            PatchCompendium();
            Logger.LogInfo("Perfect Status HUD 0.2.0: loaded " + sprites.Count + " icons; direct StatusEffect.m_icon replacement only.");
        }

        /// <summary>
        /// Finds the smallest rectangle of pixels with alpha of at least 32, in texture coordinates
        /// with y counted from the bottom row. Example: a 64x64 image opaque from x 8..55 and y
        /// 4..59 gives Rect(8, 4, 48, 56).
        /// </summary>
        private static Rect VisibleBounds(Texture2D texture)
        {
            Color32[] pixels = texture.GetPixels32();
            int left = texture.width, right = -1, bottom = texture.height, top = -1;
            for (int y = 0; y < texture.height; y++)
                for (int x = 0; x < texture.width; x++)
                    if (pixels[y * texture.width + x].a >= 32)
                    {
                        left = Math.Min(left, x); right = Math.Max(right, x);
                        bottom = Math.Min(bottom, y); top = Math.Max(top, y);
                    }
            // A fully transparent image leaves right at -1, below left, so the whole texture is
            // returned.
            return right < left ? new Rect(0, 0, texture.width, texture.height) : new Rect(left, bottom, right - left + 1, top - bottom + 1);
        }

        private void OnEnable() { active = this; }
        /// <summary>
        /// Unpatching comes first so no callback runs during teardown. Icons are restored before
        /// the sprites they point to are destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (harmony != null) harmony.UnpatchSelf();
            if (active == this) active = null;
            CleanupCompendium();
            // An icon is written back only if the effect still shows one of this plugin's sprites,
            // so a sprite set by other code is left in place.
            foreach (var item in originalIcons) if (item.Key != null && item.Key.m_icon != null && ownedSprites.Contains(item.Key.m_icon)) item.Key.m_icon = item.Value;
            originalIcons.Clear();
            liveEffects.Clear();
            retiredEffects.Clear();
            foreach (var sprite in sprites.Values)
                if (sprite != null) { Texture2D texture = sprite.texture; UnityEngine.Object.Destroy(sprite); if (texture != null) UnityEngine.Object.Destroy(texture); }
            sprites.Clear(); ownedSprites.Clear(); originalPrefabIcons.Clear();
            hudRows.Clear();
        }

        /// <summary>
        /// __0 is the first argument of UpdateStatusEffects, the list about to be drawn, so its
        /// icons are swapped before drawing.
        /// </summary>
        private static void HudPrefix(List<StatusEffect> __0) { if (active != null) active.ReplaceAll(__0); }
        private static void HudPostfix(Hud __instance) { if (active != null) active.ResizeHudIcons(__instance); }
        /// <summary>
        /// Lays the HUD rows out as a compact grid, sizes each icon, moves the timer under it and
        /// hides other row texts. It only does this when the HUD, row list or template sizes have
        /// changed; the mead cooldown pass runs on every call.
        /// </summary>
        private void ResizeHudIcons(Hud hud)
        {
            try
            {
                if (hud == null || hud.m_statusEffectTemplate == null || hudRowsField == null) return;
                List<RectTransform> rows = hudRowsField.GetValue(hud) as List<RectTransform>;
                if (rows == null) return;
                var iconRect = hud.m_statusEffectTemplate.Find("Icon") as RectTransform;
                if (iconRect == null) return;
                // A zero-size template, such as one not yet laid out, skips the whole pass.
                Vector2 size = iconRect.rect.size; if (size.x <= 0 || size.y <= 0) return;
                var timerRect = hud.m_statusEffectTemplate.Find("TimeText") as RectTransform;
                // The timer strip is at least 18 units tall; 18 is also used when the template has
                // no TimeText child.
                float timerHeight = timerRect == null ? 18f : Mathf.Max(18f, timerRect.rect.height);
                // A rebuild is triggered when the HUD, row count, template size or timer height
                // changes, or, per the next line, when any row object differs at the same index.
                bool rebuild = cachedHud != hud || hudRows.Count != rows.Count || cachedTemplateSize != size || cachedTimerHeight != timerHeight;
                if (!rebuild) for (int i = 0; i < rows.Count; i++) if (hudRows[i].Row != rows[i]) { rebuild = true; break; }
                if (rebuild)
                {
                    hudRows.Clear(); cachedHud = hud; cachedTemplateSize = size; cachedTimerHeight = timerHeight;
                    float imageSize = Mathf.Min(size.x, size.y);
                    // Preserve source aspect inside the game's fixed square icon: therefore no stretching.
                    if (shelterTextureSize.x > 0 && shelterTextureSize.y > 0)
                        imageSize = Mathf.Max(shelterVisibleSize.x, shelterVisibleSize.y) * Mathf.Min(size.x / shelterTextureSize.x, size.y / shelterTextureSize.y);
                    for (int i = 0; i < rows.Count; i++)
                    {
                        // A HudRow is stored even for a null row, so hudRows stays index-aligned
                        // with rows for the identity check.
                        var row = rows[i]; var item = new HudRow { Row = row }; hudRows.Add(item); if (row == null) continue;
                        // Seven icons per row, growing leftward and downward. Example: size 32x32,
                        // timer 18, i = 9 gives column 2, row 1, so x = -4 - 2 * 38 = -80 and y =
                        // -(32 + 18 + 6) = -56.
                        row.anchoredPosition = new Vector2(-4f - (i % 7) * (size.x + 6f), -(i / 7) * (size.y + timerHeight + 6f));
                        item.Icon = row.Find("Icon") as RectTransform; item.Timer = row.Find("TimeText") as RectTransform; item.Cooldown = row.Find("Cooldown");
                        if (item.Icon == null) continue;
                        item.Icon.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, imageSize);
                        item.Icon.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, imageSize);
                        item.Image = item.Icon.GetComponent<Image>(); if (item.Image != null) item.Image.preserveAspect = true;
                        // Every TMP text in the row, including inactive ones, is disabled except
                        // the timer and its children.
                        foreach (TMPro.TMP_Text text in row.GetComponentsInChildren<TMPro.TMP_Text>(true))
                            if (item.Timer == null || (text.transform != item.Timer && !text.transform.IsChildOf(item.Timer))) text.enabled = false;
                        if (item.Timer != null)
                        {
                            // The timer is anchored at the centre of the icon's anchors, so its
                            // position shares the icon's reference point.
                            Vector2 iconAnchor = (item.Icon.anchorMin + item.Icon.anchorMax) * 0.5f;
                            item.Timer.anchorMin = item.Timer.anchorMax = iconAnchor; item.Timer.pivot = new Vector2(0.5f, 0.5f);
                            item.Timer.sizeDelta = new Vector2(size.x + 6f, timerHeight);
                            // Anchored local coordinates: place the timer just below the icon.
                            item.Timer.anchoredPosition = item.Icon.anchoredPosition + new Vector2((0.5f - item.Icon.pivot.x) * size.x, -item.Icon.pivot.y * size.y - timerHeight * 0.5f - 2f);
                        }
                    }
                }
                // Hide the cooldown sweep on rows showing a mead icon.
                foreach (HudRow item in hudRows)
                    if (item.Image != null && item.Image.sprite != null && item.Cooldown != null && item.Cooldown.gameObject.activeSelf && IsMeadIcon(item.Image.sprite.name))
                        item.Cooldown.gameObject.SetActive(false);
            }
            catch (Exception e) { if (logged.Add("hud-layout-error")) Logger.LogWarning("HUD compact layout: " + e.Message); }
        }

        /// <summary>
        /// Matches full sprite names, such as "PSH_tasty_mead", against meadSprites; a null name
        /// returns false.
        /// </summary>
        private static bool IsMeadIcon(string spriteName)
        {
            return spriteName != null && meadSprites.Contains(spriteName);
        }

        /// <summary>
        /// Throttled with unscaled time, so scans keep their two-second rhythm whatever the time
        /// scale is.
        /// </summary>
        private void Update()
        {
            if (Time.unscaledTime < nextScan) return;
            nextScan = Time.unscaledTime + 2f;
            ScanEffects();
            // Periodically report the icons that have not been matched yet.
            if (Time.unscaledTime >= nextAudit)
            {
                // Lists embedded icon keys that were never applied, sorted ordinally, and logs
                // only when the report text differs from the last one.
                nextAudit = Time.unscaledTime + 60f;
                List<string> missing = new List<string>();
                foreach (string icon in sprites.Keys) if (!matchedIcons.Contains(icon)) missing.Add(icon);
                missing.Sort(StringComparer.Ordinal);
                string report = "Icon audit: " + matchedIcons.Count + "/" + sprites.Count + " matched; not yet observed: " +
                    string.Join(", ", missing.ToArray());
                if (report != lastAudit) { Logger.LogInfo(report); lastAudit = report; }
            }
        }
        /// <summary>
        /// The last audit text logged, so an unchanged audit is not repeated.
        /// </summary>
        private string lastAudit;
        /// <summary>
        /// Rebuilds liveEffects, swaps icons on ObjectDB prefabs and the local player's active
        /// effects, then restores and forgets the recorded icons of effects no longer live.
        /// </summary>
        private void ScanEffects()
        {
            try
            {
                // Do not use FindObjectsOfType<StatusEffect>(): newly created
                // Environment clones would accumulate and grow without bound.
                liveEffects.Clear();
                // A new ObjectDB invalidates the saved prefab icons.
                if (cachedDatabase != ObjectDB.instance)
                {
                    // Prefab names can map to sprites of a different ObjectDB, so the saved prefab
                    // icons are discarded when the instance changes.
                    originalPrefabIcons.Clear(); cachedDatabase = ObjectDB.instance;
                }
                if (ObjectDB.instance != null)
                {
                    // ObjectDB prefabs count as live, so their replaced icons persist and clones
                    // made from them inherit those sprites.
                    foreach (StatusEffect effect in ObjectDB.instance.m_StatusEffects) if (effect != null) liveEffects.Add(effect);
                    ReplaceAll(ObjectDB.instance.m_StatusEffects);
                }
                // Also cover local-player effect instances and keep the guardian power live.
                if (Player.m_localPlayer != null)
                {
                    List<StatusEffect> live = Player.m_localPlayer.GetSEMan().GetStatusEffects();
                    foreach (StatusEffect effect in live) if (effect != null) liveEffects.Add(effect);
                    ReplaceAll(live);
                    StatusEffect guardian; float guardianTime;
                    Player.m_localPlayer.GetGuardianPowerHUD(out guardian, out guardianTime);
                    // The guardian power is only kept live here; its icon is swapped by the HUD
                    // prefix or the compendium postfix.
                    if (guardian != null) liveEffects.Add(guardian);
                }
                // Restore the original sprite of effects that are no longer live
                // and forget them instead of retaining every icon seen since the
                // game started.
                retiredEffects.Clear();
                // Destroyed keys, which compare equal to null, are retired too, but nothing is
                // written to them.
                foreach (KeyValuePair<StatusEffect, Sprite> row in originalIcons)
                    if (row.Key == null || !liveEffects.Contains(row.Key))
                    {
                        // The previous sprite is written back only while the effect still carries
                        // one of this plugin's sprites.
                        if (row.Key != null && row.Key.m_icon != null && ownedSprites.Contains(row.Key.m_icon))
                            row.Key.m_icon = row.Value;
                        retiredEffects.Add(row.Key);
                    }
                foreach (StatusEffect effect in retiredEffects) originalIcons.Remove(effect);
                retiredEffects.Clear();
            }
            catch (Exception e) { if (logged.Add("status-scan-error|" + e.Message)) Logger.LogWarning("Status scan: " + e.Message); }
        }

        /// <summary>
        /// Takes a non-generic sequence so both the HUD's list and single-element arrays fit; items
        /// that are not StatusEffects are skipped.
        /// </summary>
        private void ReplaceAll(IEnumerable effects)
        {
            if (effects == null) return;
            foreach (object item in effects)
            {
                var effect = item as StatusEffect; if (effect == null) continue;
                Sprite currentIcon = effect.m_icon;
                // An instance already showing a replacement, such as a clone of a replaced prefab,
                // gets its prefab's saved icon as its restore value, if one was recorded.
                if (currentIcon != null && ownedSprites.Contains(currentIcon))
                {
                    // An instance already carrying a custom icon: record the
                    // saved vanilla icon of its prefab and continue.
                    Sprite saved;
                    string prefabName = effect.name.Replace("(Clone)", "").Trim();
                    if (!originalIcons.ContainsKey(effect) && originalPrefabIcons.TryGetValue(prefabName, out saved))
                        originalIcons.Add(effect, saved);
                    continue;
                }
                // Candidates are tried in order: prefab name, then m_name, then type name; the
                // first alias that resolves wins.
                string prefab = effect.name, dataName = effect.m_name, type = effect.GetType().Name;
                string icon = Resolve(prefab, dataName, type);
                // The Nova pearl rule applies only when nova.chitinarmor is present in the BepInEx
                // plugin list.
                icon = icon ?? ResolveNovaPearl(BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("nova.chitinarmor"), prefab);
                icon = icon ?? ResolveLocalized(dataName);
                // Unresolved effects are skipped and logged once per prefab name with "(Clone)"
                // stripped.
                if (icon == null) { if (logged.Add("unmapped|" + prefab.Replace("(Clone)", "").Trim())) Logger.LogInfo("Unmapped status: " + prefab + " | " + dataName + " | " + type); continue; }
                Sprite replacement;
                if (sprites.TryGetValue(icon, out replacement))
                {
                    // Save exactly one unmodified icon per instance and per name-stable prefab key.
                    if (!originalIcons.ContainsKey(effect))
                        originalIcons.Add(effect, currentIcon);

                    string canonical = prefab.Replace("(Clone)", "").Trim();
                    // Only the first sprite seen per canonical prefab name is kept, and it becomes
                    // the restore value for later clones.
                    if (!originalPrefabIcons.ContainsKey(canonical)) originalPrefabIcons.Add(canonical, currentIcon);
                    effect.m_icon = replacement;

                    // Logged once per combination of type name and icon key.
                    if (logged.Add(type + "|" + icon)) Logger.LogInfo("Replaced icon: " + type + " -> " + icon);
                    matchedIcons.Add(icon);
                }
            }
        }

        /// <summary>
        /// Localizes the raw name, trims and lower-cases it, then matches it against the English
        /// and Russian display texts listed. If localization throws, the raw text is used instead;
        /// anything unmatched returns null.
        /// </summary>
        private static string ResolveLocalized(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return null;
            string s = raw;
            try
            {
                if (Localization.instance != null) s = Localization.instance.Localize(raw);
            }
            catch { }
            s = s.Trim().ToLowerInvariant();
            switch (s)
            {
                case "огонь": case "fire": return "fire";
                case "свет светлячка": case "свет виспа": case "wisp light": case "wisplight": return "wisp_light";
                case "укрытие": case "shelter": case "sheltered": return "shelter";
                case "сырость": case "wet": return "wet"; case "дым": case "smoke": return "smoke";
                case "бодрость": case "rested": return "rested"; case "словно перышко": case "feather fall": return "feather";
                case "нагруженность": case "encumbered": return "encumbered"; case "бег мертвеца": case "corpse run": return "corpse_run";
                case "без потери навыков": case "нет потери навыков": case "no skill drain": case "no skill loss": case "no skill loss on death": return "no_skill_drain";
                case "скрытный": case "sneaky": return "sneaky"; case "искусный лучник": case "skilled archer": return "archer";
                case "берсерк": case "berserker": return "berserker"; case "замерзание": case "freezing": return "freezing";
                case "холод": case "холодно": case "cold": return "cold";
                case "горение": case "горит": case "burning": return "burning";
                case "обездвиженность": case "immobilized": case "rooted": return "immobilized";
                case "harpooned": return "harpooned";
                case "магический барьер": case "magic barrier": case "staff shield": return "magic_barrier";
                case "рыбацкая шляпа": case "fishing hat": return "fishing_hat";
                case "благословение фенриса": case "fenris' blessing": return "fenris_blessing";
                case "в дёгте": case "в дегте": case "tarred": return "tarred"; case "в слизи": case "slimed": return "slimed";
                case "ветрокрылый": case "wind run": return "wind_run"; case "выносливость аска": case "ask's endurance": return "ask_endurance";
                case "гнилокостный гнев": case "гнилостный гнев": case "rotting rage": return "rotting_rage";
                case "лёд": case "лед": case "frost": return "frost"; case "молния": case "lightning": return "lightning";
                case "оглушение": case "staggered": return "staggered"; case "отравление": case "poisoned": case "poison": return "poison";
                case "сборщик урожая": case "harvester": return "harvester"; case "тошнота": case "feeling sick": return "sick";
                case "королева": case "queen": return "queen"; case "масса костей": case "костемасс": case "bonemass": return "bonemass";
                case "матерь": case "moder": return "moder"; case "яглут": case "yagluth": return "yagluth";
                case "эйктюр": case "eikthyr": return "eikthyr"; case "the elder": case "elder": return "elder";
                case "морозоустойчивая медовуха": case "frost resistance mead": return "frost_resist_mead";
                case "медовуха антидот": case "антидот": case "poison resistance mead": return "antidote_mead";
                case "ячменное вино": case "barley wine": return "barley_wine";
                case "мощь двергов": case "dvergr power": return "dvergr_power";
                case "мегингъёрд": case "megingjord": return "megingjord";
                case "благословение быкоящера": case "сет быкоящера": case "boon of the lox": case "lox set": return "lox_set";
                case "дужка": case "duzhka": return "duzhka"; case "авангард": case "vanguard": return "vanguard";
                case "любовное зелье": case "love potion": return "love_potion";
                case "малый эйтр": case "minor eitr": case "lesser eitr": return "eitr_minor";
                case "медовуха берсеркера": case "медовуха берсеркира": case "берсеркира": case "berserker mead": return "berserker_mead";
                case "медовуха легкоступа": case "легкоступ": case "lightfoot mead": return "lightfoot_mead";
                case "медовуха силы тролля": case "сила тролля": case "troll strength mead": return "troll_strength_mead";
                case "напиток вананидир": case "вананидир": case "vananidir drink": return "vananidir_drink";
                case "отвар звериного шёпота": case "отвар звериного шепота": case "звериный шёпот": case "звериный шепот": case "beast whisper": return "beast_whisper";
                case "средство от смертожалов": case "сопротивление смертожалам": case "deathstinger resistance": return "deathstinger_resist";
                case "элексир рататоска": case "эликсир рататоска": case "рататоск": case "ratatosk elixir": return "ratatosk_elixir";
                case "мощный эйтр": case "мощная медовуха эйтра": case "мощная медовуха эйтр": case "powerful eitr": case "powerful eitr mead": return "powerful_eitr";
                case "вкусная медовуха": case "tasty mead": return "tasty_mead";
                case "мощная медовуха лечения": case "мощная лечебная медовуха": case "powerful healing mead": return "powerful_healing_mead";
                case "большая медовуха выносливости": case "major stamina mead": case "lingering stamina mead": case "медовуха долгой выносливости": return "stamina_major";
                default: return null;
            }
        }

        /// <summary>
        /// Returns the first loaded assembly's type with that exact full name, or null if none has
        /// it.
        /// </summary>
        private static Type FindType(string name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) { Type t = assembly.GetType(name, false); if (t != null) return t; }
            return null;
        }
        /// <summary>
        /// Returns the "nova_chitin_pearl" key only when that plugin is installed and the prefab,
        /// with "(Clone)" stripped, equals SE_ChitinPearl ignoring case.
        /// </summary>
        private static string ResolveNovaPearl(bool installed, string prefab)
        {
            return installed && !string.IsNullOrEmpty(prefab) &&
                string.Equals(prefab.Replace("(Clone)", "").Trim(), "SE_ChitinPearl", StringComparison.OrdinalIgnoreCase) ?
                "nova_chitin_pearl" : null;
        }
        /// <summary>
        /// Tries each non-empty candidate as given, then with "(Clone)" removed and trimmed.
        /// Example: "SE_Wet(Clone)" misses, then "SE_Wet" resolves to "wet".
        /// </summary>
        private static string Resolve(params string[] candidates)
        {
            string found;
            foreach (string candidate in candidates)
            {
                if (string.IsNullOrEmpty(candidate)) continue;
                if (names.TryGetValue(candidate, out found)) return found;
                string withoutClone = candidate.Replace("(Clone)", "").Trim();
                if (names.TryGetValue(withoutClone, out found)) return found;
            }
            return null;
        }
        /// <summary>
        /// Reads a string field, searching base types, or else a string instance property; members
        /// of any other type yield null.
        /// </summary>
        private static string ReadString(object obj, string member)
        {
            FieldInfo field = FindField(obj.GetType(), member);
            if (field != null && field.FieldType == typeof(string)) return field.GetValue(obj) as string;
            PropertyInfo p = obj.GetType().GetProperty(member, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (p != null && p.PropertyType == typeof(string)) return p.GetValue(obj, null) as string;
            return null;
        }

        /// <summary>
        /// Walks the type chain with DeclaredOnly, because GetField on a derived type does not
        /// return private fields declared in its base classes.
        /// </summary>
        private static FieldInfo FindField(Type type, string name)
        {
            for (Type current = type; current != null; current = current.BaseType)
            {
                FieldInfo each = current.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (each != null) return each;
            }
            return null;
        }

        /// <summary>
        /// Returns null when no class in the type chain declares the field.
        /// </summary>
        private static object FieldValue(object obj, string name)
        {
            FieldInfo field = FindField(obj.GetType(), name);
            return field == null ? null : field.GetValue(obj);
        }

        /// <summary>
        /// Uses the first assembly that defines the type, checks fields before properties, and
        /// returns null when neither exists.
        /// </summary>
        private static object StaticMember(string className, string member)
        {
            Type type = null; foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) { type = assembly.GetType(className, false); if (type != null) break; }
            if (type == null) return null;
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
            FieldInfo field = type.GetField(member, flags); if (field != null) return field.GetValue(null);
            PropertyInfo prop = type.GetProperty(member, flags); return prop == null ? null : prop.GetValue(null, null);
        }

        /// <summary>
        /// Invokes a parameterless instance method by name; returns null when it is absent or
        /// returns void.
        /// </summary>
        private static object Call(object obj, string method)
        {
            MethodInfo m = obj.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            return m == null ? null : m.Invoke(obj, null);
        }
    }
}
