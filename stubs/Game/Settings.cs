// Stand-in for the game's settings screen (not to be had here): the keyboard page with its key
// rows and hidden bind dialog, the radial page, and SettingsScreen, which builds them in code in
// place of the game's scene and shows one page at a time.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Valheim.SettingsGui;

namespace Valheim.SettingsGui
{
    public class RadialSettings : MonoBehaviour
    {
    }

    public class KeySetting
    {
        public string m_keyName;
        public RectTransform m_keyTransform;
    }

    public class KeyboardMouseSettings : MonoBehaviour
    {
        private List<KeySetting> m_keys;
        private GameObject m_bindDialog;

        /// <summary>
        /// A click on a row's button plays its sound, shows the bind dialog and binds that key.
        /// </summary>
        internal void Init(List<KeySetting> keys, GameObject bindDialog)
        {
            m_keys = keys;
            m_bindDialog = bindDialog;
            foreach (KeySetting key in keys)
            {
                Transform button = key.m_keyTransform.Find("Button");
                UnityEvent onClick = button.GetComponent<Button>().onClick;
                onClick.AddListener(button.GetComponent<ButtonSfx>().OnClick);
                onClick.AddListener(() => OnKeyClicked(key.m_keyName));
            }
        }

        private void OnKeyClicked(string keyName)
        {
            m_bindDialog.SetActive(true);
            ZInput.instance.StartBindKey(keyName);
        }

        private void Update()
        {
            if (m_bindDialog.activeSelf && !ZInput.instance.IsBinding())
                m_bindDialog.SetActive(false);
        }
    }
}

/// <summary>
/// The "Panel" of the settings screen. Build can run more than once; each call makes a new screen
/// with every page hidden. ZInput.instance must be set first.
/// </summary>
public class SettingsScreen : MonoBehaviour
{
    private GameObject[] _pages;

    public static SettingsScreen Build()
    {
        var panel = new GameObject("Panel", typeof(RectTransform), typeof(SettingsScreen));
        ((RectTransform)panel.transform).sizeDelta = new Vector2(1000f, 700f);

        RectTransform keyboardPage = Rect(panel.transform, "KeyboardMouse", 0f, 0f, 1000f, 700f, typeof(KeyboardMouseSettings));
        RectTransform attack = Row(keyboardPage, "Attack", 250f, 18f);
        RectTransform button = Rect(attack, "Button", 130f, 0f, 120f, 30f, typeof(Button), typeof(ButtonSfx));
        Label(button, Localization.instance.GetBoundKeyString("Attack", true), 0f, 120f, 18f);
        RectTransform dialog = Rect(keyboardPage, "BindDialog", 0f, 0f, 300f, 120f);
        Label(dialog, "Press a key", 0f, 300f, 24f);
        dialog.gameObject.SetActive(false);
        keyboardPage.GetComponent<KeyboardMouseSettings>().Init(
            new List<KeySetting> { new KeySetting { m_keyName = "Attack", m_keyTransform = attack } },
            dialog.gameObject
        );

        RectTransform radialPage = Rect(panel.transform, "Radial", 0f, 0f, 1000f, 700f, typeof(RadialSettings));
        RectTransform list = Rect(radialPage, "List", 0f, 0f, 600f, 500f);
        Label(Rect(list, "Radial Size", 100f, 150f, 200f, 30f), "Radial Size", 0f, 200f, 20f);
        Row(list, "Double Tap", 110f, 20f);
        Row(list, "Flick Interact", 70f, 20f);

        var screen = panel.GetComponent<SettingsScreen>();
        screen._pages = new[] { keyboardPage.gameObject, radialPage.gameObject };
        screen.ShowPage(null);
        return screen;
    }

    /// <summary>
    /// Shows the page of that name ("KeyboardMouse" or "Radial") and hides the others; null hides
    /// them all.
    /// </summary>
    public void ShowPage(string name)
    {
        foreach (GameObject page in _pages)
            page.SetActive(page.name == name);
    }

    private static RectTransform Rect(Transform parent, string name, float x, float y, float width, float height, params Type[] components)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(width, height);
        foreach (Type type in components)
            rect.gameObject.AddComponent(type);
        return rect;
    }

    private static RectTransform Row(Transform parent, string text, float y, float fontSize)
    {
        RectTransform row = Rect(parent, text, 0f, y, 400f, 30f);
        Label(row, text, -100f, 200f, fontSize);
        return row;
    }

    private static void Label(Transform parent, string text, float x, float width, float fontSize)
    {
        var label = Rect(parent, "Label", x, 0f, width, 30f, typeof(Text)).GetComponent<Text>();
        label.text = text;
        label.fontSize = fontSize;
    }
}
