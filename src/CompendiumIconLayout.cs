/*
 * Positions a pool of child Image icons beside linked effect names in a TextMeshPro text. SetIcons
 * only stores the sprite list; the next LateUpdate forces a mesh update, captures positions,
 * resizes the pool and applies the positions. The text's pre-render event also re-captures
 * positions whenever TMP rebuilds the mesh, and LateUpdate moves icons only when a capture has
 * flagged them. Icons are matched to the text through link IDs made of PSH_ followed by a sprite
 * index.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PerfectStatusHUD
{
    /// <summary>
    /// Places the compendium's effect icons at the measured start of each effect name.
    /// </summary>
    public sealed class CompendiumIconLayout : MonoBehaviour
    {
        /// <summary>
        /// Icons are created on demand and reused across sprite sets; extras are hidden, and all of
        /// them are destroyed only with this component.
        /// </summary>
        private readonly List<Image> images = new List<Image>();
        /// <summary>
        /// One slot per sprite index; null means no matching link was found, which keeps that icon
        /// disabled.
        /// </summary>
        private readonly List<Vector3?> positions = new List<Vector3?>();
        private TMP_Text text;
        private List<Sprite> sprites;
        private bool spritesDirty;
        private bool positionsDirty;

        private void OnEnable()
        {
            this.text = base.GetComponent<TMP_Text>();
            if (this.text != null)
            {
                // Fires whenever TMP regenerates the mesh, so icons follow later reflows without a
                // new SetIcons call.
                this.text.OnPreRenderText += this.CapturePositions;
            }
        }

        private void OnDisable()
        {
            if (this.text != null)
            {
                this.text.OnPreRenderText -= this.CapturePositions;
            }
        }

        private void OnDestroy()
        {
            foreach (Image image in this.images)
            {
                if (image != null)
                {
                    UnityEngine.Object.Destroy(image.gameObject);
                }
            }
        }

        /// <summary>
        /// Receives the icons for one immutable text generation.
        /// </summary>
        public void SetIcons(List<Sprite> newSprites)
        {
            // Work is deferred to LateUpdate, so several calls in one frame apply only the last
            // list.
            this.sprites = newSprites;
            this.spritesDirty = true;
        }

        private void LateUpdate()
        {
            // Skipped during canvas rebuilds; the dirty flags stay set, so the work runs on a
            // later frame.
            if (this.text == null || CanvasUpdateRegistry.IsRebuildingGraphics() || CanvasUpdateRegistry.IsRebuildingLayout())
            {
                return;
            }

            int count = this.sprites == null ? 0 : this.sprites.Count;
            if (this.spritesDirty)
            {
                this.spritesDirty = false;
                this.positions.Clear();
                if (count > 0)
                {
                    // Recalculate the already-assigned word-wrapped string, then capture its
                    // characters before this Canvas rebuild pass rasterizes the old table shape.
                    this.text.ForceMeshUpdate();
                    this.CapturePositions(this.text.textInfo);
                }

                this.positionsDirty = true;
                this.UpdateSprites(count);
            }

            if (!this.positionsDirty)
            {
                return;
            }

            this.positionsDirty = false;
            for (int i = 0; i < this.images.Count; i++)
            {
                Image image = this.images[i];
                Vector3? position = i < this.positions.Count ? this.positions[i] : null;
                if (position != null && image.rectTransform.localPosition != position.Value)
                {
                    image.rectTransform.localPosition = position.Value;
                }

                // Shown only with a captured position and a sprite; e.g. with two sprites and only
                // PSH_0 in the text, icon 1 stays disabled.
                image.enabled = position != null && image.sprite != null;
            }
        }

        private void UpdateSprites(int visibleCount)
        {
            while (this.images.Count < visibleCount)
            {
                GameObject iconObject = new GameObject(
                    "PSH_CompendiumIcon",
                    typeof(RectTransform),
                    typeof(CanvasRenderer),
                    typeof(Image));
                iconObject.layer = base.gameObject.layer;
                iconObject.transform.SetParent(base.transform, false);

                Image image = iconObject.GetComponent<Image>();
                image.preserveAspect = true;
                image.raycastTarget = false;
                RectTransform rectTransform = image.rectTransform;
                rectTransform.anchorMin = rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                // The top-centre pivot puts the icon's top edge, horizontally centred, at the
                // captured point.
                rectTransform.pivot = new Vector2(0.5f, 1f);
                rectTransform.sizeDelta = new Vector2(48f, 48f);
                this.images.Add(image);
            }

            for (int i = 0; i < this.images.Count; i++)
            {
                // Slots past the visible count lose their sprite and are deactivated, not
                // destroyed.
                this.images[i].sprite = i < visibleCount ? this.sprites[i] : null;
                this.images[i].gameObject.SetActive(i < visibleCount);
            }
        }

        private void CapturePositions(TMP_TextInfo info)
        {
            if (this.sprites == null || this.sprites.Count == 0)
            {
                return;
            }

            this.positions.Clear();
            for (int i = 0; i < this.sprites.Count; i++)
            {
                this.positions.Add(null);
            }

            // Put the icon at the rendered start of the effect name.
            const float iconPadding = 26f;
            // Every icon shares one x: the rect's left edge plus the left margin plus padding, in
            // the text's local space.
            float xPos = this.text.rectTransform.rect.xMin + this.text.margin.x + iconPadding;
            for (int linkIndex = 0; linkIndex < info.linkCount; linkIndex++)
            {
                TMP_LinkInfo link = info.linkInfo[linkIndex];
                string id = link.GetLinkID();
                // The part after the four-character prefix must parse to a valid sprite index:
                // with five sprites, PSH_4 qualifies and PSH_5 is ignored.
                if (!id.StartsWith("PSH_", StringComparison.Ordinal) ||
                    !int.TryParse(id.Substring(4), out int iconIndex) ||
                    iconIndex < 0 ||
                    iconIndex >= this.sprites.Count)
                {
                    continue;
                }

                int characterIndex = link.linkTextfirstCharacterIndex;
                if (characterIndex < 0 || characterIndex >= info.characterCount)
                {
                    continue;
                }

                TMP_CharacterInfo character = info.characterInfo[characterIndex];
                // Two units above the ascender of the link's first character; if an ID repeats,
                // the last link wins.
                this.positions[iconIndex] = new Vector3(xPos, character.ascender + 2f, 0f);
            }

            // LateUpdate applies these on its next pass outside a canvas rebuild.
            this.positionsDirty = true;
        }
    }
}
