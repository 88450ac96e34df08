/*
 * Attaches sprite icons to a TextMeshPro text and clears compendium state when its dialog goes
 * away. CompendiumDialogLifetime caches the TextsDialog on its object and hands it to
 * Plugin.ClearCompendium on both disable and destroy. CompendiumIconLayout keeps a growing pool of
 * child Images. SetIcons assigns the sprites and hides every image. Each pre-render pass then
 * shows and moves only the icons whose index matches a link ID of the form PSH_<n> in the text.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PerfectStatusHUD.Legacy
{
    public sealed class CompendiumDialogLifetime : MonoBehaviour
    {
        private TextsDialog dialog;

        private void Awake()
        {
            dialog = GetComponent<TextsDialog>();
        }

        private void OnDisable()
        {
            // Runs when the dialog is merely disabled, not only when it is destroyed.
            Plugin.ClearCompendium(dialog);
        }

        private void OnDestroy()
        {
            Plugin.ClearCompendium(dialog);
        }
    }

    public sealed class CompendiumIconLayout : MonoBehaviour
    {
        private readonly System.Collections.Generic.List<Image> images =
            new System.Collections.Generic.List<Image>();
        private TMP_Text text;
        private int visibleCount;
        /// <summary>
        /// Prevents adding UpdatePositions to OnPreRenderText twice, since both OnEnable and
        /// SetIcons call Subscribe.
        /// </summary>
        private bool subscribed;

        private void OnEnable()
        {
            text = GetComponent<TMP_Text>();
            Subscribe();
        }

        private void Subscribe()
        {
            // While disabled it does nothing; OnEnable subscribes once the component is enabled
            // again.
            if (text == null || subscribed || !isActiveAndEnabled)
            {
                return;
            }
            text.OnPreRenderText += UpdatePositions;
            subscribed = true;
        }

        private void OnDisable()
        {
            if (text != null && subscribed)
            {
                text.OnPreRenderText -= UpdatePositions;
            }
            subscribed = false;
        }

        public void SetIcons(System.Collections.Generic.List<Sprite> sprites)
        {
            if (text == null)
            {
                text = GetComponent<TMP_Text>();
            }
            // A null list counts as zero icons, so every pooled image is deactivated below and
            // UpdatePositions returns early.
            visibleCount = sprites == null ? 0 : sprites.Count;
            if (visibleCount > 0)
            {
                Subscribe();
            }
            // The pool only grows; surplus images stay as children but are deactivated. The
            // top-center pivot makes an image's y position mark its top edge.
            while (images.Count < visibleCount)
            {
                GameObject go = new GameObject("PSH_CompendiumIcon", typeof(RectTransform),
                    typeof(CanvasRenderer), typeof(Image));
                go.layer = gameObject.layer;
                go.transform.SetParent(transform, false);
                Image image = go.GetComponent<Image>();
                image.preserveAspect = true;
                image.raycastTarget = false;
                RectTransform rectTransform = image.rectTransform;
                rectTransform.anchorMin = rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                rectTransform.pivot = new Vector2(0.5f, 1f);
                rectTransform.sizeDelta = new Vector2(48f, 48f);
                images.Add(image);
            }
            for (int i = 0; i < images.Count; i++)
            {
                images[i].sprite = i < visibleCount ? sprites[i] : null;
                // Images stay hidden until UpdatePositions finds a matching link, so an icon whose
                // link is missing from the text never shows.
                images[i].enabled = false;
                images[i].gameObject.SetActive(i < visibleCount);
            }
            if (visibleCount > 0 && text != null)
            {
                // Rebuilds the mesh now so OnPreRenderText fires and places the icons without
                // waiting for the next update.
                text.ForceMeshUpdate();
            }
        }

        private void UpdatePositions(TMP_TextInfo info)
        {
            if (text == null || visibleCount == 0)
            {
                return;
            }
            for (int i = 0; i < visibleCount; i++)
            {
                images[i].enabled = false;
            }
            for (int linkIndex = 0; linkIndex < info.linkCount; linkIndex++)
            {
                TMP_LinkInfo link = info.linkInfo[linkIndex];
                string id = link.GetLinkID();
                int iconIndex;
                // For example, "PSH_2" parses to index 2 and is used only when visibleCount is at
                // least 3; "PSH_x" or an ID without the prefix is skipped.
                if (!id.StartsWith("PSH_", StringComparison.Ordinal) ||
                    !int.TryParse(id.Substring(4), out iconIndex) ||
                    iconIndex < 0 || iconIndex >= visibleCount)
                {
                    continue;
                }
                int glyphIndex = link.linkTextfirstCharacterIndex;
                if (glyphIndex < 0 || glyphIndex >= info.characterCount)
                {
                    continue;
                }
                TMP_CharacterInfo character = info.characterInfo[glyphIndex];
                RectTransform rt = images[iconIndex].rectTransform;
                // x is fixed at 26 units inside the text's left margin, whatever the link's own
                // horizontal place; y is 2 units above the ascender of the link's first character.
                Vector3 position = new Vector3(
                    text.rectTransform.rect.xMin + text.margin.x + 26f,
                    character.ascender + 2f, 0f);
                // Assigns only when the position changed, so an unchanged layout leaves the
                // transform untouched on each pass.
                if (rt.localPosition != position)
                {
                    rt.localPosition = position;
                }
                images[iconIndex].enabled = images[iconIndex].sprite != null;
            }
        }
    }
}
