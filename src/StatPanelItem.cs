/*
 * One stat row with a label, a value, a background, an icon and an optional upgrade hint. Marking
 * it upgradable writes the hint text and sets the animator's Upgradable flag. Clearing it empties
 * the text and resets the flag.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatPanelItem : MonoBehaviour
{
    public TextMeshProUGUI Label;

    [SerializeField] private TextMeshProUGUI UpgradeText;
    [SerializeField] private Animator animator;

    public TextMeshProUGUI Value;

    public Image Background;
    public Image Icon;

    public void SetUpgradable (string upgradeValue)
    {
        // Both upgrade references are null-checked, so rows without hint text or an animator still
        // accept these calls.
        if (UpgradeText != null)
            UpgradeText.text = upgradeValue;

        if (animator != null)
            animator.SetBool("Upgradable", true);
    }

    public void SetNotUpgradable ()
    {
        if (UpgradeText != null)
            UpgradeText.text = string.Empty;

        if (animator != null)
            animator.SetBool("Upgradable", false);
    }
}
