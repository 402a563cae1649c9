/*
 * Builds the mod's overlay widgets at runtime from plain Unity components: an exclamation-mark (or
 * dot) badge and a bold "?" label for slots, plus "mark all" buttons cloned from the crafting
 * panel's Repair button and from the build menu's piece button prefab. The badge creators first
 * look for a child with a fixed name, so repeated calls on one parent reuse a single object. Both
 * button builders strip the game's input handling, swap in a generated eye sprite via SetEyeIcon,
 * attach a tooltip and route clicks to the caller's callback. Sprites come either from the game's
 * loaded assets, cached by name, or from CreateSprite, which rasterises an alpha function into a
 * white texture so Image.color supplies the tint.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UnlockAwareness
{
    // Procedurally built UI helpers. Everything is constructed from plain Unity
    // components so nothing depends on a particular version of an AssetBundle or
    // of the game's own prefabs existing.
    internal static class UiFactory
    {
        /// <summary>
        /// These child names are the lookup keys for parent.Find, so renaming one makes every
        /// parent get a second badge instead of reusing the first.
        /// </summary>
        private const string BadgeName = "UnlockAwareness_Badge";
        private const string UnknownBadgeName = "UnlockAwareness_Unknown";
        private const string BadgeSpriteName = "exclamation_mark";

        /// <summary>
        /// Harmony field accessors that read the piece button's private Image fields, so the icon
        /// can be reused and the upgrade arrow and favourite star hidden before the component is
        /// destroyed.
        /// </summary>
        private static readonly AccessTools.FieldRef<BuildUiPieceButton, Image> PieceIconRef = AccessTools.FieldRefAccess<BuildUiPieceButton, Image>("m_icon");
        private static readonly AccessTools.FieldRef<BuildUiPieceButton, Image> PieceUpgradeArrowRef = AccessTools.FieldRefAccess<BuildUiPieceButton, Image>("m_upgradeArrow");
        private static readonly AccessTools.FieldRef<BuildUiPieceButton, Image> PieceFavoriteStarRef = AccessTools.FieldRefAccess<BuildUiPieceButton, Image>("m_favoriteStar");
        /// <summary>
        /// Name-to-sprite cache that also stores null for names that were not found, so a missing
        /// sprite is searched for only once.
        /// </summary>
        private static readonly Dictionary<string, Sprite> s_sprites = new Dictionary<string, Sprite>();

        internal static readonly Color EyeColor = new Color(0.93f, 0.88f, 0.78f, 1f);
        /// <summary>
        /// Created lazily by SetEyeIcon and shared by every mark-all button.
        /// </summary>
        private static Sprite s_eyeSprite;

        public static UnseenBadge GetOrCreateBadge(Transform parent, float height, Vector2 anchor, Vector2 offset)
        {
            // A badge made by an earlier call is returned as is, without re-applying height,
            // anchor, offset or colour.
            Transform existing = parent.Find(BadgeName);
            if (existing != null)
            {
                return existing.GetComponent<UnseenBadge>();
            }

            GameObject go = new GameObject(BadgeName, typeof(RectTransform), typeof(Image), typeof(UnseenBadge));
            RectTransform rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = anchor;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = offset;
            rect.SetAsLastSibling();

            Image image = go.GetComponent<Image>();
            image.raycastTarget = false;
            image.color = UnlockAwarenessPlugin.BadgeColor.Value;

            // Width follows the sprite's own aspect ratio: with height 20 and a 16x32 sprite, the
            // badge is 10x20.
            Sprite sprite = FindGameSprite(BadgeSpriteName);
            if (sprite != null)
            {
                image.sprite = sprite;
                rect.sizeDelta = new Vector2(height * sprite.rect.width / sprite.rect.height, height);
            }
            else
            {
                // The fallback dot is square at 80% of the height, so 20 gives 16x16.
                image.sprite = CreateDotSprite();
                rect.sizeDelta = new Vector2(height * 0.8f, height * 0.8f);
            }

            // Black drop shadow, offset toward the bottom-right, so the badge reads
            // against bright icons too.
            Outline shadow = go.AddComponent<Outline>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.9f);
            shadow.effectDistance = new Vector2(1.2f, -1.2f);

            UnseenBadge badge = go.GetComponent<UnseenBadge>();
            // New badges start hidden, and the caller decides when to show them.
            badge.Hide();
            return badge;
        }

        // Little "?" badge for container items the player has never had
        public static GameObject GetOrCreateUnknownBadge(Transform parent, TMP_Text styleSource, float fontSize, Vector2 anchor, Vector2 offset)
        {
            // An existing label is reused whether or not it is currently active.
            Transform existing = parent.Find(UnknownBadgeName);
            if (existing != null)
            {
                return existing.gameObject;
            }

            GameObject go = new GameObject(UnknownBadgeName, typeof(RectTransform), typeof(TextMeshProUGUI));
            RectTransform rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = anchor;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = offset;
            // Bounding box is just the glyph so positioning stays tight.
            rect.sizeDelta = new Vector2(fontSize, fontSize);
            rect.SetAsLastSibling();

            TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
            // Without a style source, TextMeshPro keeps its default font and material.
            if (styleSource != null)
            {
                tmp.font = styleSource.font;
                tmp.fontSharedMaterial = styleSource.fontSharedMaterial;
            }
            tmp.text = "?";
            tmp.fontSize = fontSize;
            tmp.fontStyle = FontStyles.Bold;
            tmp.color = UnlockAwarenessPlugin.BadgeColor.Value;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.raycastTarget = false;
            tmp.outlineColor = new Color(0f, 0f, 0f, 0.9f);
            tmp.outlineWidth = 0.25f;

            // Starts inactive so it appears only once its slot holds an unknown item.
            go.SetActive(false);
            return go;
        }

        public static MarkAllButton CreateCraftingMarkAllButton(InventoryGui gui, Action onClick)
        {
            Button repair = gui.m_repairButton;
            // Returns null when the inventory GUI has no Repair button, so callers must handle a
            // missing button.
            if (repair == null)
            {
                return null;
            }
            RectTransform repairRect = (RectTransform)repair.transform;
            RectTransform repairSimple = gui.m_crafting.Find("RepairSimple") as RectTransform;
            // Row height is RepairSimple's height when that object exists; otherwise it is the
            // Repair button's height plus 16.
            float rowHeight = repairSimple != null ? repairSimple.sizeDelta.y : repairRect.sizeDelta.y + 16f;

            // Non-interactable backing plate copied from RepairSimple, placed one
            // row below it, behind the Repair button copy.
            if (repairSimple != null)
            {
                GameObject backingGo = UnityEngine.Object.Instantiate(repairSimple.gameObject, repairSimple.parent, false);
                backingGo.name = "UnlockAwareness_MarkAllBacking";
                RectTransform backingRect = (RectTransform)backingGo.transform;
                backingRect.anchoredPosition = repairSimple.anchoredPosition - new Vector2(0f, rowHeight);
                // Placing the backing plate directly after RepairSimple in sibling order draws it
                // on top of RepairSimple and before later siblings.
                backingRect.SetSiblingIndex(repairSimple.GetSiblingIndex() + 1);
                backingGo.SetActive(true);
            }

            // The clone stays next to vanilla Repair, so it shows and hides
            // together with the crafting panel.
            GameObject go = UnityEngine.Object.Instantiate(repair.gameObject, repair.transform.parent, false);
            go.name = "UnlockAwareness_MarkAllCrafting";
            ((RectTransform)go.transform).anchoredPosition = repairRect.anchoredPosition - new Vector2(0f, rowHeight);

            // Strip gamepad handling - it would hijack the repair button's gamepad
            // bindings.
            foreach (UIGamePad clone in go.GetComponentsInChildren<UIGamePad>(true))
            {
                // DestroyImmediate removes the cloned gamepad components right away rather than at
                // the end of the frame.
                UnityEngine.Object.DestroyImmediate(clone);
            }
            Transform gamepadHint = go.transform.Find("gamepad_hint");
            if (gamepadHint != null)
            {
                UnityEngine.Object.Destroy(gamepadHint.gameObject);
            }

            // Replace the repair tool icon with the eye.
            Image icon = go.transform.Find("Image")?.GetComponent<Image>();
            SetEyeIcon(icon, 46f);

            // Glow stays null when the cloned hierarchy has no child named "Glow".
            MarkAllButton result = new MarkAllButton { Button = go.GetComponent<Button>(), Icon = icon };
            result.Glow = go.transform.Find("Glow")?.gameObject;

            // Reuses a tooltip copied with the clone, or adds one. The prefab is borrowed from
            // Repair only when the copy lacks one.
            UITooltip tooltip = go.GetComponent<UITooltip>() ?? go.AddComponent<UITooltip>();
            if (tooltip.m_tooltipPrefab == null)
            {
                tooltip.m_tooltipPrefab = repair.GetComponent<UITooltip>()?.m_tooltipPrefab;
            }
            result.SetTooltip(tooltip);

            // A fresh event drops any persistent listeners serialised on the Repair button, so a
            // click runs only the caller's callback.
            result.Button.onClick = new Button.ButtonClickedEvent();
            result.Button.onClick.AddListener(delegate { onClick(); });

            go.SetActive(true);
            return result;
        }

        public static MarkAllButton CreateBuildMarkAllButton(GameObject pieceButtonPrefab, Transform topBar, Action onClick)
        {
            if (pieceButtonPrefab == null || topBar == null)
            {
                return null;
            }

            // Build a clean button from the game's BuildUiPieceButton prefab:
            // instantiated under an inactive holder, then the piece behaviour,
            // its input handler and the piece-only widgets are stripped off.
            GameObject holder = new GameObject("UnlockAwareness_Holder");
            // Because the holder is inactive, the clone is inactive in the hierarchy and its
            // scripts are not enabled before the piece-specific parts are removed.
            holder.SetActive(false);
            GameObject go = UnityEngine.Object.Instantiate(pieceButtonPrefab, holder.transform, false);
            go.name = "UnlockAwareness_MarkAllBuild";

            BuildUiPieceButton source = go.GetComponent<BuildUiPieceButton>();
            // The icon reference must be read before the component is destroyed, because the field
            // lives on that component.
            Image icon = PieceIconRef(source);
            PieceUpgradeArrowRef(source)?.gameObject.SetActive(false);
            PieceFavoriteStarRef(source)?.gameObject.SetActive(false);
            // Destroying immediately ensures the piece behaviour and input handler are gone when
            // the object is later reparented and activated.
            UnityEngine.Object.DestroyImmediate(source);
            UnityEngine.Object.DestroyImmediate(go.GetComponent<UIInputHandler>());

            go.transform.SetParent(topBar, false);
            // The clone has already been moved to the top bar, so destroying the holder only
            // removes the empty container.
            UnityEngine.Object.Destroy(holder);

            // Square icon button sized to the top bar.
            RectTransform rect = (RectTransform)go.transform;
            // The size is the top bar's height with a floor of 32, so a 28-high bar gives a 32x32
            // button and a 48-high bar gives 48x48 with a 36-wide eye.
            float size = Mathf.Max(32f, ((RectTransform)topBar).rect.height);
            rect.sizeDelta = new Vector2(size, size);
            // Fixed minimum and preferred sizes with zero flexibility keep a layout group from
            // stretching or shrinking the square.
            LayoutElement layout = go.GetComponent<LayoutElement>() ?? go.AddComponent<LayoutElement>();
            layout.minWidth = layout.preferredWidth = size;
            layout.minHeight = layout.preferredHeight = size;
            layout.flexibleWidth = layout.flexibleHeight = 0f;
            go.transform.SetAsLastSibling();

            // The eye goes into the piece icon slot.
            SetEyeIcon(icon, size * 0.75f);

            MarkAllButton result = new MarkAllButton { Button = go.GetComponent<Button>(), Icon = icon };

            // Don't grey the button out when it is disabled.
            ColorBlock colors = result.Button.colors;
            // Setting the disabled tint to the normal tint makes a non-interactable button look
            // the same as an enabled one.
            colors.disabledColor = colors.normalColor;
            result.Button.colors = colors;

            UITooltip tooltip = go.AddComponent<UITooltip>();
            // The prefab comes from the inventory GUI's Repair button through a null-conditional
            // chain, so it is null if any link in the chain is missing.
            tooltip.m_tooltipPrefab = InventoryGui.instance?.m_repairButton?.GetComponent<UITooltip>()?.m_tooltipPrefab;
            result.SetTooltip(tooltip);

            result.Button.onClick = new Button.ButtonClickedEvent();
            result.Button.onClick.AddListener(delegate { onClick(); });

            go.SetActive(true);
            return result;
        }

        // Puts the generated eye sprite into the given icon, centered.
        private static void SetEyeIcon(Image image, float width)
        {
            if (image == null)
            {
                return;
            }
            // Unity's bool conversion treats a destroyed sprite as false, so the eye is
            // regenerated rather than reused after destruction.
            Sprite sprite = s_eyeSprite ? s_eyeSprite : (s_eyeSprite = CreateEyeSprite());
            image.sprite = sprite;
            // Keep the artwork's own proportions inside the icon slot.
            image.preserveAspect = true;
            // One warm tone for the eye and its pupil.
            image.color = EyeColor;
            // Center in the button.
            RectTransform rect = image.rectTransform;
            rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            // The height follows the sprite's 256x128 ratio, so a width of 46 gives 46x23.
            image.rectTransform.sizeDelta = new Vector2(width, width * sprite.rect.height / sprite.rect.width);
        }

        private static Sprite FindGameSprite(string name)
        {
            // Unity's bool is false for a destroyed sprite. ReferenceEquals accepts a stored
            // negative lookup, and a destroyed cached sprite fails both checks, which triggers a
            // fresh search.
            if (s_sprites.TryGetValue(name, out Sprite cached) && (cached || ReferenceEquals(cached, null)))
            {
                // Cached result, including negative lookups.
                return cached;
            }
            // This scans every loaded sprite, including ones not in any scene, and returns the
            // first with an exact name match.
            foreach (Sprite sprite in Resources.FindObjectsOfTypeAll<Sprite>())
            {
                if (sprite.name == name)
                {
                    return s_sprites[name] = sprite;
                }
            }
            UnlockAwarenessPlugin.Log.LogWarning($"Sprite '{name}' not found, using fallback");
            return s_sprites[name] = null;
        }

        private static Sprite CreateDotSprite()
        {
            // A 32x32 disc centred at pixel 15.5: alpha is 1 within 14.5 pixels of the centre and
            // fades to 0 at 15.5. For example, pixel (0,15) lies 15.5 away and gets alpha 0.
            return CreateSprite(32, 32, (x, y) =>
            {
                float distance = Vector2.Distance(new Vector2(x, y), new Vector2(15.5f, 15.5f));
                return Mathf.Clamp01(15f - distance + 0.5f);
            });
        }

        // Distance field of an eye: a lens bounded above and below by circular
        // arcs, and a pupil with a small highlight cut out of it.
        private static Sprite CreateEyeSprite()
        {
            const float r = 155.92592f;
            // Placing the circle centres dy above and below the middle makes each arc cross the
            // vertical axis at r - dy = 54 pixels from the centre, so the lens spans 108 pixels
            // vertically.
            const float dy = r - 54f;       // circle centres above/below the center
            const float cx = 127.5f, cy = 63.5f;
            return CreateSprite(256, 128, (x, y) =>
            {
                float px = x - cx, py = y - cy;
                // The max of the two circle distances is the distance to their intersection, which
                // is negative inside the lens.
                float lens = Mathf.Max(Hypot(px, py + dy) - r, Hypot(px, py - dy) - r);
                // This is negative only for lens values between -9 and 0, giving a ring that runs
                // just inside the lens edge.
                float eye = Mathf.Abs(lens + 4.5f) - 4.5f;            // 9px stroke
                // The pupil is a radius-33 disc, kept at least 16 pixels inside the lens edge,
                // minus a radius-6.5 highlight centred 11 pixels right of and above the middle.
                float pupil = Mathf.Max(Hypot(px, py) - 33f,
                    Mathf.Max(lens + 9f + 7f, -(Hypot(px - 11f, py - 11f) - 6.5f)));
                return Mathf.Max(Coverage(eye), Coverage(pupil));
            }, mipmaps: true);
        }

        private static float Hypot(float x, float y) => Mathf.Sqrt(x * x + y * y);

        /// <summary>
        /// Turns a signed distance into one pixel of antialiasing: -0.5 or less is opaque, +0.5 or
        /// more is transparent, and 0 is half coverage.
        /// </summary>
        private static float Coverage(float signedDistance) => Mathf.Clamp01(0.5f - signedDistance);

        private static Sprite CreateSprite(int width, int height, Func<int, int, float> alpha, bool mipmaps = false)
        {
            // With mipmaps, trilinear filtering blends between mip levels, so the large eye stays
            // smooth when drawn at small button sizes.
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, mipmaps)
            {
                filterMode = mipmaps ? FilterMode.Trilinear : FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Pixels are white with only alpha varying, so the Image colour alone sets the
                    // final tint.
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha(x, y)));
                }
            }
            // Apply uploads the SetPixel writes to the GPU. Without it, the sprite would show the
            // texture's initial contents.
            tex.Apply();
            // The centred pivot matches the centre pivot that SetEyeIcon and the badge creators
            // use.
            return Sprite.Create(tex, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f));
        }
    }
}
