using UnityEngine;

namespace UnlockAwareness;

/// <summary>
/// A permanent, hidden-by-default marker child. Showing just switches it active: nothing is
/// instantiated or destroyed per state change.
/// </summary>
internal class UnseenBadge : MonoBehaviour
{
    public string Key;

    public void Show(string key)
    {
        Key = key;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        Key = null;
        gameObject.SetActive(false);
    }

    public bool Consume()
    {
        // Returns false on hidden or keyless badges so callers can skip follow-up work.
        if (!gameObject.activeSelf || Key == null) return false;
        // The store is updated before Hide clears the key.
        UnseenStore.MarkSeen(Key);
        Hide();
        return true;
    }
}
