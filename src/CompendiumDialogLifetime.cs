/*
 * Caches the sibling TextsDialog in Awake and passes it to Plugin.ClearCompendium whenever this
 * component is disabled or destroyed, so both teardown paths reach the same cleanup.
 */
using UnityEngine;

namespace PerfectStatusHUD
{
    /// <summary>
    /// Keeps the dialog lifecycle handling localized.
    /// </summary>
    public sealed class CompendiumDialogLifetime : MonoBehaviour
    {
        private TextsDialog dialog;

        private void Awake()
        {
            this.dialog = base.GetComponent<TextsDialog>();
        }

        private void OnDisable()
        {
            Plugin.ClearCompendium(this.dialog);
        }

        private void OnDestroy()
        {
            Plugin.ClearCompendium(this.dialog);
        }
    }
}
