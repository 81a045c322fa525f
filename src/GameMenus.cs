using System;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BetterSkinRolls {
    /// <summary>
    /// Puts the mod's options in a tab of the pause menu's Options panel. The tab, the panel and the toggle
    /// rows are cloned from the game's own Gameplay tab and panel, so they look like the game's.
    /// </summary>
    [HarmonyPatch(typeof(PauseManager), "OnPause")]
    internal static class GameMenus {
        /// <summary>
        /// The tab label and panel title are set as fixed text; the localisation components are
        /// stripped from the clones, so they won't overwrite these.
        /// </summary>
        private const string TabLabel = "Skin Rolls";
        private const string PanelTitle = "Better Skin Rolls";

        /// <summary>
        /// Private members of PauseManager read by reflection. If `_instance` can't be found,
        /// Instance is null and Postfix just returns.
        /// </summary>
        private static readonly AccessTools.FieldRef<PauseManager, GameObject> OptionsScreen
            = AccessTools.FieldRefAccess<PauseManager, GameObject>("_optionsScreen");
        private static readonly FieldInfo Instance = AccessTools.Field(typeof(PauseManager), "_instance");

        private static GameObject _panel;
        private static Toggle _self;
        private static Toggle _strike;
        private static TextMeshProUGUI _selfTitle;
        private static TextMeshProUGUI _selfHint;
        private static TextMeshProUGUI _strikeTitle;
        private static TextMeshProUGUI _strikeHint;

        // no panel if the options screen stopped looking like expected, and no retry every time the panel opens
        private static bool _optionsFailed;
        /// <summary>
        /// Refresh is static, so a single subscription serves every pause; without this flag it
        /// would be added again on each pause.
        /// </summary>
        private static bool _languageHooked;

        /// <summary>
        /// Runs after every OnPause. It builds the tab once, then refreshes texts and toggles so
        /// that setting changes made elsewhere show up.
        /// </summary>
        private static void Postfix() {
            var manager = Instance?.GetValue(null) as PauseManager;
            if (!manager) return;

            // Unity's null check also catches a destroyed panel, so a panel lost with its scene is
            // rebuilt on the next pause.
            if (!_panel && !_optionsFailed) {
                try {
                    BuildOptionsTab(manager);
                } catch (Exception e) {
                    // Set before logging, so a layout that doesn't match is tried once per session
                    // rather than on every pause.
                    _optionsFailed = true;
                    Plugin.Log.LogError($"Could not add the Options tab: {e}");
                }
            }

            if (!_languageHooked) {
                _languageHooked = true;
                Strings.LanguageChanged += Refresh;
            }

            // Also runs when building failed; SetTexts and Refresh check each field before using
            // it.
            Refresh();
        }

        private static void BuildOptionsTab(PauseManager manager) {
            Transform options = OptionsScreen.Invoke(manager)?.transform;
            if (!options) throw new InvalidOperationException("PauseManager._optionsScreen not found, the game was probably updated");

            Transform tabs = options.Find("UpperButtonHolder");
            // Matched by name prefix, so suffixes on the game's object names don't matter.
            Transform gameplay = FindChild(options, "GameplayDisplay");
            Transform tabTemplate = tabs ? FindChild(tabs, "GameplayButton") : null;
            if (!tabs || !gameplay || !tabTemplate) throw new InvalidOperationException("Options tabs or Gameplay panel not found, the game was probably updated");

            // the panel: a copy of the game's Gameplay panel, with everything but the title and one toggle row removed
            GameObject panel = CloneInactive(gameplay.gameObject, "BetterSkinRollsDisplay (To toggle)");
            Transform rows = panel.transform.Find("Layout");
            // The panel title is taken to be the first child of Layout.
            TextMeshProUGUI title = rows ? rows.GetChild(0).GetComponent<TextMeshProUGUI>() : null;
            Transform rowTemplate = null;
            if (rows) foreach (Transform child in rows) {
                if (!child.GetComponentInChildren<Toggle>(true)) continue;
                if (!rowTemplate || child.name.StartsWith("Nametags")) rowTemplate = child; // the Nametags row if there is one, else the first toggle row
            }
            if (!title || !rowTemplate) throw new InvalidOperationException("Gameplay panel layout not as expected");

            // Walks backwards so each removal leaves the indices still to visit unchanged.
            // DestroyImmediate makes childCount drop at once, which the hint indices below rely
            // on.
            for (int i = rows.childCount - 1; i >= 0; i--) {
                Transform child = rows.GetChild(i);
                if (child != title.transform && child != rowTemplate) UnityEngine.Object.DestroyImmediate(child.gameObject);
            }

            title.text = PanelTitle;
            _self = AddRow(rows, rowTemplate, Plugin.Enabled, out _selfTitle);
            // Passing childCount puts the hint last, under the row just added. The final order is
            // title, self row, self hint, strike row, strike hint.
            _selfHint = AddHint(rows, rowTemplate, rows.childCount);
            _strike = AddRow(rows, rowTemplate, Plugin.StrikeCompletedPrizes, out _strikeTitle);
            _strikeHint = AddHint(rows, rowTemplate, rows.childCount);
            // The template stays in the layout until here because AddHint clones it; removing it
            // last keeps it off the panel.
            UnityEngine.Object.DestroyImmediate(rowTemplate.gameObject);

            // Placed right after the Gameplay panel among the options' children.
            Place(panel, options, gameplay.GetSiblingIndex() + 1);
            // Hidden until the tab is clicked.
            panel.SetActive(false);
            _panel = panel;

            // the tab, next to the game's ones
            GameObject tab = CloneInactive(tabTemplate.gameObject, "BetterSkinRollsButton");
            Button button = tab.GetComponent<Button>();
            // A fresh event drops every listener copied from the Gameplay tab, including
            // persistent ones, so clicking only shows this panel.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() => ShowPanel(options));
            TextMeshProUGUI label = tab.GetComponentInChildren<TextMeshProUGUI>(true);
            if (label) label.text = TabLabel;
            // after the game's tabs; FitTabs then gives every tab an equal share of the row
            Place(tab, tabs, tabs.childCount);
            tab.SetActive(true);

            // Every other tab button (one whose parent name ends in "ButtonHolder", except
            // BackButton) hides this panel, so it doesn't stay open when another tab is picked.
            foreach (Button other in options.GetComponentsInChildren<Button>(true)) {
                if (other != button && other.transform.parent && other.transform.parent.name.EndsWith("ButtonHolder") && other.name != "BackButton")
                    other.onClick.AddListener(HidePanel);
            }

            // Runs after the new tab is placed and active, so it gets counted in the share.
            FitTabs(tabs);
        }

        /// <summary>
        /// Gives each tab an equal share of the row's width, shrinking their texts to match, so every
        /// tab stays within the options area instead of the tabs overlapping.
        /// </summary>
        private static void FitTabs(Transform tabs) {
            RectTransform holder = (RectTransform)tabs;
            HorizontalLayoutGroup group = tabs.GetComponent<HorizontalLayoutGroup>();

            int visible = 0;
            foreach (Transform tab in tabs) if (tab.gameObject.activeSelf) visible++;
            if (visible == 0) return;

            // Falls back to 10 when there is no layout group.
            float spacing = group ? group.spacing : 10f;
            // For example, a row 1000 wide with spacing 10 and 4 tabs gives (1000 - 30) / 4 =
            // 242.5 per tab.
            float width = (holder.rect.width - spacing * (visible - 1)) / visible;

            foreach (Transform tab in tabs) {
                RectTransform rt = (RectTransform)tab;
                rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
                // the layout group reads a LayoutElement's widths rather than the rect's
                LayoutElement element = tab.GetComponent<LayoutElement>() ?? tab.gameObject.AddComponent<LayoutElement>();
                element.preferredWidth = width;
                element.minWidth = width;
                // the text children don't stretch with the tab and keep their own width and font size
                foreach (TextMeshProUGUI text in tab.GetComponentsInChildren<TextMeshProUGUI>(true)) {
                    RectTransform trt = text.rectTransform;
                    // Only texts with unstretched horizontal anchors have a width of their own.
                    // Those are kept 8 units inside each side of the tab, e.g. at most 226.5 in a
                    // 242.5 tab.
                    if (trt.anchorMin.x == trt.anchorMax.x && trt.sizeDelta.x > width - 16f)
                        trt.sizeDelta = new Vector2(width - 16f, trt.sizeDelta.y);
                    AutoSize(text, 0.55f);
                }
            }
        }

        /// <summary>Adds a toggle row, the game's own one, to a panel's layout, under the rows already there.</summary>
        private static Toggle AddRow(Transform layout, Transform template, ConfigEntry<bool> entry, out TextMeshProUGUI title) {
            // Cloned from the template left in the layout; BuildOptionsTab's AddHint calls then
            // put each hint at the end, after its row.
            GameObject row = UnityEngine.Object.Instantiate(template.gameObject, layout, false);
            // Spaces are removed from the setting's key to build the object name.
            row.name = "BetterSkinRolls_" + entry.Definition.Key.Replace(" ", "");
            row.SetActive(true);
            return Wire(row, entry, out title);
        }

        /// <summary>Points a toggle row's toggle at a setting and returns the row's text for the caller to fill in.</summary>
        private static Toggle Wire(GameObject row, ConfigEntry<bool> entry, out TextMeshProUGUI title) {
            Toggle toggle = row.GetComponentInChildren<Toggle>(true);
            // Replacing the event drops the listeners copied from the game's row, so the toggle
            // drives only this setting.
            toggle.onValueChanged = new Toggle.ToggleEvent();
            // Set before the listener is added, so showing the initial value writes nothing back.
            toggle.SetIsOnWithoutNotify(entry.Value);
            toggle.onValueChanged.AddListener(value => entry.Value = value);

            // The row's first text, searching depth-first, is taken as its label.
            title = row.GetComponentInChildren<TextMeshProUGUI>(true);
            if (title) AutoSize(title, 0.6f);
            return toggle;
        }

        /// <summary>
        /// A line of text under a toggle row, made from a copy of the row: only its label is kept, stretched
        /// from the label's left edge to the toggle's right edge, in a smaller font that wraps.
        /// </summary>
        private static TextMeshProUGUI AddHint(Transform layout, Transform rowTemplate, int index) {
            GameObject hint = CloneInactive(rowTemplate.gameObject, "BetterSkinRolls_Hint");
            RectTransform rt = (RectTransform)hint.transform;
            Toggle toggle = hint.GetComponentInChildren<Toggle>(true);
            TextMeshProUGUI text = null;
            // Only direct children are searched, so texts nested inside the toggle aren't picked;
            // the first match wins.
            foreach (Transform child in hint.transform) {
                TextMeshProUGUI t = child.GetComponent<TextMeshProUGUI>();
                if (t && !text) text = t;
            }
            if (!text || !toggle) throw new InvalidOperationException("toggle row layout not as expected");

            // the label's left edge and the toggle's right edge, in the row's own units
            float left = EdgeX((RectTransform)text.transform, false);
            float right = EdgeX((RectTransform)toggle.transform, true);
            // Walks backwards, as for the panel's rows, so no child is skipped.
            for (int i = hint.transform.childCount - 1; i >= 0; i--) {
                Transform child = hint.transform.GetChild(i);
                if (child != text.transform) UnityEngine.Object.DestroyImmediate(child.gameObject);
            }

            RectTransform trt = text.rectTransform;
            trt.anchorMin = new Vector2(0f, 0f);
            trt.anchorMax = new Vector2(1f, 1f);
            trt.pivot = new Vector2(0.5f, 0.5f);
            // Offsets are measured from the row's own edges. For example, a label starting at x =
            // -300 in a row whose xMin is -400 gets offsetMin.x = 100.
            trt.offsetMin = new Vector2(left - rt.rect.xMin, 0f);
            trt.offsetMax = new Vector2(right - rt.rect.xMax, 0f);
            // a smaller font than the labels', shrinking further if the text doesn't fit
            text.fontSize = 24f;
            text.enableAutoSizing = true;
            text.fontSizeMax = 24f;
            text.fontSizeMin = 16f;
            text.textWrappingMode = TextWrappingModes.Normal;
            text.alignment = TextAlignmentOptions.TopLeft;
            Color color = text.color;
            color.a = 0.8f; // hints among the game's options; faded just enough to tell apart
            text.color = color;

            // A fixed height of 56, set both for the layout group and on the rect.
            LayoutElement element = hint.GetComponent<LayoutElement>() ?? hint.AddComponent<LayoutElement>();
            element.preferredHeight = 56f;
            element.minHeight = 56f;
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, 56f);

            Place(hint, layout, index);
            hint.SetActive(true);
            return text;
        }

        /// <summary>
        /// The child's left or right edge in its parent's units, ignoring rotation: its pivot
        /// position plus the rect edge times its scale. For example, x 50 with xMax 100 at scale
        /// 0.5 gives 100.
        /// </summary>
        private static float EdgeX(RectTransform child, bool right) {
            Rect rect = child.rect;
            return child.localPosition.x + (right ? rect.xMax : rect.xMin) * child.localScale.x;
        }

        /// <summary>
        /// Uses SetIsOnWithoutNotify so that syncing the toggles never writes the settings back.
        /// Errors are logged here so they don't escape into the LanguageChanged event.
        /// </summary>
        public static void Refresh() {
            try {
                SetTexts();
                if (_self) _self.SetIsOnWithoutNotify(Plugin.Enabled.Value);
                if (_strike) _strike.SetIsOnWithoutNotify(Plugin.StrikeCompletedPrizes.Value);
            } catch (Exception e) {
                Plugin.Log.LogWarning($"Could not update the menus: {e.Message}");
            }
        }

        private static void SetTexts() {
            if (_selfTitle) _selfTitle.text = Strings.Get("SelfToggle");
            if (_selfHint) _selfHint.text = Strings.Get("SelfHint");
            if (_strikeTitle) _strikeTitle.text = Strings.Get("StrikeToggle");
            if (_strikeHint) _strikeHint.text = Strings.Get("StrikeHint");
        }

        private static Transform FindChild(Transform parent, string prefix) {
            foreach (Transform child in parent) if (child.name.StartsWith(prefix)) return child;
            return null;
        }

        /// <summary>
        /// An inactive copy of a template, made under an inactive holder so its components don't wake up,
        /// with the localisation components removed so they don't overwrite the mod's texts.
        /// </summary>
        private static GameObject CloneInactive(GameObject template, string name) {
            // The clone is instantiated under an inactive holder, so its hierarchy is inactive
            // from the start and its Awake and OnEnable don't run.
            GameObject holder = new GameObject("BetterSkinRolls_Holder");
            holder.SetActive(false);
            GameObject clone = UnityEngine.Object.Instantiate(template, holder.transform, false);
            clone.name = name;
            foreach (Component component in clone.GetComponentsInChildren<Component>(true))
                if (component != null && component.GetType().Name.Contains("Localize")) UnityEngine.Object.DestroyImmediate(component);
            // Deactivated before leaving the holder, so it stays asleep once it sits at the root.
            clone.SetActive(false);
            clone.transform.SetParent(null, false);
            // Destroy is deferred, but the clone has already been detached, so it survives.
            UnityEngine.Object.Destroy(holder);
            return clone;
        }

        private static void Place(GameObject go, Transform parent, int index) {
            go.transform.SetParent(parent, false);
            // The index is clamped after reparenting, so childCount includes the object itself;
            // passing childCount therefore puts it last.
            go.transform.SetSiblingIndex(Mathf.Clamp(index, 0, parent.childCount - 1));
        }

        /// <summary>Lets a text shrink to fit its place, down to a readable size.</summary>
        private static void AutoSize(TextMeshProUGUI text, float minRatio) {
            // An existing auto-size maximum is kept as the maximum. The floor is 12: a maximum of
            // 36 at ratio 0.6 gives 21.6, and a maximum of 18 gives 12.
            float max = text.enableAutoSizing ? text.fontSizeMax : text.fontSize;
            text.enableAutoSizing = true;
            text.fontSizeMax = max;
            text.fontSizeMin = Mathf.Max(12f, max * minRatio);
        }

        /// <summary>Shows the mod's panel instead of the game's currently visible one.</summary>
        private static void ShowPanel(Transform options) {
            if (!_panel) return;
            foreach (Transform child in options) {
                if (child.gameObject == _panel) continue;
                // Every sibling with "Display" in its name, i.e. the game's panels, is hidden.
                if (child.name.Contains("Display")) child.gameObject.SetActive(false);
            }
            _panel.SetActive(true);
            // Refreshes so the toggles show the settings' current values.
            Refresh();
        }

        private static void HidePanel() {
            if (_panel) _panel.SetActive(false);
        }
    }
}
