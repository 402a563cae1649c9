using UnityEngine;
using UnityEngine.UI;

namespace UnlockAwareness;

/// <summary>
/// A mark-all-as-seen button: enabled, tinted and glowing only while something is unseen, with
/// the unseen count shown in its tooltip.
/// </summary>
internal class MarkAllButton
{
    private const string TooltipText = "Mark all as seen";

    public Button Button;
    public Image Icon;
    public GameObject Glow;
    public UITooltip Tooltip;

    /// <summary>
    /// Read on every call, so the tint follows UiFactory.EyeColor.
    /// </summary>
    private static Color EyeTint => UiFactory.EyeColor;

    public void Refresh(int count)
    {
        if (Button == null) return;

        Button.interactable = count > 0;
        if (Icon != null)
            Icon.color = count > 0 ? EyeTint : new Color(EyeTint.r, EyeTint.g, EyeTint.b, 0.35f);
        if (Glow != null) Glow.SetActive(count > 0);
        if (Tooltip != null)
            Tooltip.m_text = count > 0 ? $"{TooltipText} ({count})" : TooltipText;
    }

    public void SetTooltip(UITooltip tooltip)
    {
        Tooltip = tooltip;
        // An empty topic leaves only the text line in the tooltip.
        Tooltip.m_topic = "";
        Tooltip.m_text = TooltipText;
    }
}
