/*
 * Finds sprites for global UI symbols, units, buildings and towers. An icon assigned on a
 * definition always wins. Otherwise the code loads a sprite from Resources under a fixed folder.
 * For units and towers the choice comes from keyword matches on the normalized id and display
 * name, with unit role as the fallback. Buildings use their kind first and keywords after that.
 * ApplyIconButton puts a global icon into a child Image of a button and hides the text fallback
 * only when a sprite was found.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Single runtime lookup point for assigned icons with resource/name fallbacks.
    /// When icon art is found for a button, its text fallback is hidden.
    /// </summary>
    public static class UiIconLibrary
    {
        /// <summary>
        /// Prefix for every name passed to Resources.Load, so all icons must sit in this Resources
        /// subfolder.
        /// </summary>
        private const string ResourceRoot = "UIIcons/";

        public static Sprite GetGlobalIcon(UiGlobalIcon icon)
        {
            switch (icon)
            {
                case UiGlobalIcon.Gold: return Load("icon_gold");
                case UiGlobalIcon.Hammer: return Load("icon_hammer");
                case UiGlobalIcon.Followers: return Load("icon_followers");
                case UiGlobalIcon.Plus: return Load("icon_plus");
                case UiGlobalIcon.Minus: return Load("icon_minus");
                case UiGlobalIcon.RingWhite: return Load("ring_white");
                case UiGlobalIcon.RingBlue: return Load("ring_blue");
                // A value with no case here gives null.
                default: return null;
            }
        }

        public static Sprite GetUnitIcon(UnitDefinition definition)
        {
            if (definition == null)
            {
                return null;
            }
            if (definition.Icon != null)
            {
                return definition.Icon;
            }

            // Both strings are trimmed and lowercased, and null or blank becomes empty, which
            // ContainsAny then skips.
            string id = Normalize(definition.Id);
            string name = Normalize(definition.DisplayName);
            // The first match wins, so order matters. Example: an id "heavy_archer" contains
            // "arch" and gets the archer icon before the heavy rule is tried. Latin and Cyrillic
            // fragments are checked alike.
            if (ContainsAny(id, name, "arch", "archer", "луч")) return Load("unit_archer");
            if (ContainsAny(id, name, "priest", "heal", "support", "свящ", "жрец")) return Load("unit_priest");
            if (ContainsAny(id, name, "siege", "ballista", "осад", "балист")) return Load("unit_ballista");
            // Resources.Load returns null for a missing sprite, so ?? falls back to the other
            // melee sprite.
            if (ContainsAny(id, name, "myrm", "merm", "мирм")) return Load("unit_myrmidon") ?? Load("unit_heavy");
            if (ContainsAny(id, name, "heavy", "sword", "тяж", "меч")) return Load("unit_heavy") ?? Load("unit_myrmidon");
            if (ContainsAny(id, name, "hoplite", "goplit", "front", "гопл", "копь", "пехот")) return Load("unit_hoplite");

            // The role is used only when no keyword matched; any role not listed gets the hoplite
            // sprite.
            switch (definition.Role)
            {
                case UnitRole.Ranged: return Load("unit_archer");
                case UnitRole.Support: return Load("unit_priest");
                case UnitRole.HeavyFront: return Load("unit_heavy") ?? Load("unit_myrmidon");
                case UnitRole.Siege: return Load("unit_ballista");
                default: return Load("unit_hoplite");
            }
        }

        public static Sprite GetBuildingIcon(BuildingDefinition definition)
        {
            if (definition == null)
            {
                return null;
            }
            if (definition.Icon != null)
            {
                return definition.Icon;
            }

            string id = Normalize(definition.Id);
            string name = Normalize(definition.DisplayName);
            // Unlike units, buildings check their kind before any keyword; an unmatched building
            // gets no icon.
            switch (definition.Kind)
            {
                case BuildingKind.Mine: return Load("building_mine");
                case BuildingKind.Barracks: return Load("building_barracks");
                case BuildingKind.Forge: return Load("building_forge");
                case BuildingKind.FollowersHouse: return Load("building_house");
            }

            if (ContainsAny(id, name, "mine", "шах")) return Load("building_mine");
            if (ContainsAny(id, name, "barr", "каз")) return Load("building_barracks");
            if (ContainsAny(id, name, "forg", "куз")) return Load("building_forge");
            if (ContainsAny(id, name, "house", "follow", "дом")) return Load("building_house");
            return null;
        }

        public static Sprite GetTowerIcon(TowerDefinition definition)
        {
            if (definition == null)
            {
                return null;
            }
            if (definition.Icon != null)
            {
                return definition.Icon;
            }

            string id = Normalize(definition.Id);
            string name = Normalize(definition.DisplayName);
            if (ContainsAny(id, name, "ballista", "балист")) return Load("tower_ballista");
            if (ContainsAny(id, name, "arch", "arrow", "стрел")) return Load("tower_archer");
            // Any tower that matches no keyword gets the athena sprite, or the archer sprite if
            // that is missing.
            return Load("tower_athena") ?? Load("tower_archer");
        }

        /// <summary>Places a global icon on an existing button and hides its text when art is present.</summary>
        public static bool ApplyIconButton(Button button, UiGlobalIcon icon, TMP_Text textFallback = null)
        {
            if (button == null)
            {
                return false;
            }

            Sprite sprite = GetGlobalIcon(icon);
            Image image = button.GetComponent<Image>();
            // With no Image or no sprite, the button and its text stay as they were and false
            // tells the caller.
            if (image == null || sprite == null)
            {
                return false;
            }

            textFallback?.gameObject.SetActive(false);
            // The button's own image is made empty and transparent so only the child icon shows.
            image.sprite = null;
            image.color = Color.clear;
            // An existing child named "Icon" is reused, so repeated calls do not stack children.
            Transform existing = button.transform.Find("Icon");
            Image visual = existing != null ? existing.GetComponent<Image>() : null;
            if (visual == null)
            {
                GameObject iconObject = new GameObject("Icon", typeof(RectTransform), typeof(Image));
                iconObject.transform.SetParent(button.transform, false);
                RectTransform rect = iconObject.GetComponent<RectTransform>();
                // Anchors inset 18% on each side, so the icon covers the middle 64% of the button.
                rect.anchorMin = new Vector2(0.18f, 0.18f);
                rect.anchorMax = new Vector2(0.82f, 0.82f);
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
                visual = iconObject.GetComponent<Image>();
                visual.raycastTarget = false;
                // The new icon becomes the button's target graphic, so colour transitions act on
                // it; a reused child leaves targetGraphic unchanged.
                button.targetGraphic = visual;
            }
            visual.enabled = true;
            visual.sprite = sprite;
            visual.color = Color.white;
            visual.preserveAspect = true;
            return true;
        }

        public static Sprite Load(string resourceName)
        {
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return null;
            }
            return Resources.Load<Sprite>(ResourceRoot + resourceName);
        }

        private static bool ContainsAny(string id, string name, params string[] needles)
        {
            for (int i = 0; i < needles.Length; i++)
            {
                string needle = needles[i];
                // A match in either the id or the name is enough; blank needles never match.
                if (!string.IsNullOrWhiteSpace(needle) &&
                    ((!string.IsNullOrWhiteSpace(id) && id.Contains(needle, StringComparison.OrdinalIgnoreCase)) ||
                     (!string.IsNullOrWhiteSpace(name) && name.Contains(needle, StringComparison.OrdinalIgnoreCase))))
                {
                    return true;
                }
            }
            return false;
        }

        private static string Normalize(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim().ToLowerInvariant();
        }
    }
}
