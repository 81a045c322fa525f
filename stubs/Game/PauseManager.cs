// Stand-in for the game's pause menu; its options screen is built here in code, as the game's scene lays it out.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PauseManager : MonoBehaviour {
    private static PauseManager _instance;
    private GameObject _optionsScreen;
    private readonly List<GameObject> _panels = new List<GameObject>();

    private void Awake() {
        _instance = this;
        _optionsScreen = Child(gameObject, "OptionsScreen", 1200f, 800f);
        GameObject tabs = Child(_optionsScreen, "UpperButtonHolder", 1000f, 80f);
        tabs.AddComponent<HorizontalLayoutGroup>().spacing = 10f;
        Tab(tabs, "GameplayButton", Panel("GameplayDisplay", "Gameplay", "CameraShake", "Nametags"));
        Tab(tabs, "AudioButton", Panel("AudioDisplay", "Audio", "Music"));
        Child(_optionsScreen, "BackButton", 200f, 80f).AddComponent<Button>();
        _panels[1].SetActive(false);
    }

    /// <summary>Opens the pause menu.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPause() {
        gameObject.SetActive(true);
    }

    private GameObject Panel(string name, string title, params string[] rows) {
        GameObject panel = Child(_optionsScreen, name, 1000f, 600f);
        GameObject layout = Child(panel, "Layout", 900f, 600f);
        Text(layout, title, 0f, 400f);
        foreach (string row in rows) {
            GameObject line = Child(layout, row, 800f, 60f);
            Text(line, row, -200f, 300f);
            GameObject toggle = Child(line, "Toggle", 60f, 60f);
            toggle.transform.localPosition = new Vector3(340f, 0f, 0f);
            toggle.AddComponent<Toggle>().SetIsOnWithoutNotify(true);
        }
        _panels.Add(panel);
        return panel;
    }

    private void Tab(GameObject tabs, string name, GameObject panel) {
        GameObject tab = Child(tabs, name, 400f, 80f);
        Text(tab, panel.name.Replace("Display", ""), 0f, 380f);
        tab.AddComponent<Button>().onClick.AddListener(() => {
            foreach (GameObject other in _panels) other.SetActive(other == panel);
        });
    }

    private static void Text(GameObject parent, string text, float x, float width) {
        GameObject label = Child(parent, "Text", width, 60f);
        label.transform.localPosition = new Vector3(x, 0f, 0f);
        label.AddComponent<TextMeshProUGUI>().text = text;
    }

    private static GameObject Child(GameObject parent, string name, float width, float height) {
        var child = new GameObject(name);
        ((RectTransform)child.transform).sizeDelta = new Vector2(width, height);
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
