/*
 * Adds a keybinding row for the "OpenRadial" action to the game's radial settings page. Update
 * first checks whether a tracked RadialSettings page is still visible; if not, it scans for one
 * every half second. CreateOrRebuildRow then clones the keyboard page's "Attack" key row and
 * places it under the radial root. ConfigureRow hooks up its button and copies layout and font
 * styling from the "Flick Interact" row. Clicking the button starts ZInput's native key binding
 * and shows a cloned bind dialog, which OnNativeRebindFinished closes. Most UI access goes through
 * reflection on property names such as text, onClick and fontSize, so no concrete text component
 * type is needed.
 */
using System;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Valheim.SettingsGui;

/// <summary>
/// The GUID string here is also used as the Harmony instance id in Awake.
/// </summary>
[BepInPlugin("com.example.radialrebind", "Radial Rebind", "1.0.2")]
public class RadialRebind : BaseUnityPlugin
{
    /// <summary>
    /// Exposed through Instance so static code can reach the live plugin; OnDestroy clears it only
    /// if it still points to this object.
    /// </summary>
    private static RadialRebind _instance;
    private Harmony _harmony;

    internal static RadialRebind Instance => _instance;

    private const string ActionName = "OpenRadial";
    private const string DisplayName = "Open Radial Menu";

    /// <summary>
    /// Row clone and the components cached from it by ConfigureRow; all are reset to null when the
    /// radial page is hidden, so the next visit rebuilds from scratch.
    /// </summary>
    private RectTransform _radialRow;
    private Component _radialKeyButton;
    private Component _radialKeyText;
    private Component _radialNameText;
    /// <summary>
    /// Non-null means Update is tracking a shown radial page and skips the periodic scan.
    /// </summary>
    private Transform _currentRadialSettings;
    /// <summary>
    /// Earliest unscaled time at which Update may run the next scene-wide RadialSettings scan.
    /// </summary>
    private float _nextSettingsScanTime;
    private const float SettingsScanInterval = 0.5f;

    /// <summary>
    /// The dialog clone and the flag that marks a rebind as started from this row. The flag stops
    /// OnNativeRebindFinished from reacting to rebinds that began elsewhere.
    /// </summary>
    private GameObject _radialBindDialog;
    private bool _radialRebindActive;

    private void Awake()
    {
        _instance = this;

        _harmony = new Harmony("com.example.radialrebind");
        try
        {
            // PatchAll applies every Harmony patch class in this assembly. If it throws, the error
            // is logged and the plugin stays loaded with no patches.
            _harmony.PatchAll();
            Logger.LogInfo("Radial Rebind loaded.");
        }
        catch (Exception e)
        {
            Logger.LogError("[Radial Rebind] Harmony patching failed: " + e);
        }
    }

    private void OnDestroy()
    {
        // Another plugin instance may already have replaced the static, so only our own reference
        // is cleared.
        if (_instance == this)
            _instance = null;
    }

    private void Update()
    {
        // Tracking branch: GetComponent returns Unity-null once the object is destroyed, so a
        // torn-down page falls through to the reset below.
        if (_currentRadialSettings != null)
        {
            RadialSettings currentRadial = _currentRadialSettings.GetComponent<RadialSettings>();

            if (currentRadial != null && currentRadial.gameObject.activeInHierarchy)
            {
                // The page is still shown but the row was destroyed or never made, so it is
                // rebuilt. The return skips the scan whenever the page is visible.
                if (_radialRow == null)
                {
                    CreateOrRebuildRow(currentRadial);
                }

                return;
            }

            // The page closed: cancel any pending rebind, destroy the dialog clone and drop cached
            // references. A rebind that finishes later is then ignored by OnNativeRebindFinished.
            _radialRebindActive = false;
            HideNativeStyleRebindDialog();

            _currentRadialSettings = null;
            _radialRow = null;
            _radialKeyButton = null;
            _radialKeyText = null;
            _radialNameText = null;
        }

        // Unscaled time keeps the throttle running while timeScale is zero. For example, a scan at
        // 10.0 s blocks the next one until 10.5 s.
        if (Time.unscaledTime < _nextSettingsScanTime)
            return;

        _nextSettingsScanTime = Time.unscaledTime + SettingsScanInterval;

        // FindObjectsOfTypeAll also returns inactive objects and prefab assets. A valid scene
        // rules out assets, activeInHierarchy keeps only a shown page, and the first match wins.
        RadialSettings[] all = Resources.FindObjectsOfTypeAll<RadialSettings>();
        RadialSettings active = null;

        foreach (RadialSettings radial in all)
        {
            if (
                radial == null
                || radial.gameObject == null
                || !radial.gameObject.scene.IsValid()
                || !radial.gameObject.activeInHierarchy
            )
            {
                continue;
            }

            active = radial;
            break;
        }

        if (active == null)
            return;

        CreateOrRebuildRow(active);
    }

    private void CreateOrRebuildRow(RadialSettings radial)
    {
        // The root is stored before anything can fail. If no template is found below, Update calls
        // this again on each later frame while the page stays visible, because _radialRow remains
        // null.
        _currentRadialSettings = radial.transform;

        // Removes clones left under other radial roots before reusing or creating the one under
        // this root.
        DestroyStaleRows(radial.transform);

        // A clone already under this root is reconfigured instead of copied again, so repeat
        // visits never stack rows.
        RectTransform ownRow = FindOwnRowUnder(radial.transform);
        if (ownRow != null)
        {
            _radialRow = ownRow;
            ConfigureRow(radial, _radialRow);
            UpdateDisplayedKey();
            return;
        }

        // Template is the "Attack" row of the keyboard settings page. Without a loaded keyboard
        // page there is nothing to copy, and no row is created.
        RectTransform template = FindKeyboardTemplate("Attack");
        if (template == null)
        {
            Logger.LogWarning("[Radial Rebind] Could not find Attack visual template.");
            return;
        }

        // The clone is parented to the radial root. Its fixed name is what FindOwnRowUnder and
        // DestroyStaleRows use to recognise it.
        GameObject copy = Instantiate(
            template.gameObject,
            radial.transform
        );
        copy.name = "OpenRadialVisual";

        _radialRow = copy.GetComponent<RectTransform>();

        // A clone without a RectTransform cannot be positioned, so it is discarded.
        if (_radialRow == null)
        {
            Destroy(copy);
            return;
        }

        ConfigureRow(radial, _radialRow);

        Logger.LogInfo("[Radial Rebind] Created independent OpenRadial visual row.");
    }

    /// <summary>
    /// Depth-first search: Transform.Find with a plain name only checks direct children, so each
    /// level is searched in turn.
    /// </summary>
    private RectTransform FindOwnRowUnder(Transform root)
    {
        if (root == null)
            return null;

        Transform direct = root.Find("OpenRadialVisual");
        if (direct != null)
            return direct as RectTransform;

        foreach (Transform child in root)
        {
            RectTransform row = FindOwnRowUnder(child);
            if (row != null)
                return row;
        }

        return null;
    }

    /// <summary>
    /// Scans every RectTransform, inactive ones included. A row named "OpenRadialVisual" in a
    /// loaded scene is destroyed unless it lies under activeRoot. IsChildOf is also true for
    /// activeRoot itself. Destroy takes effect at the end of the frame.
    /// </summary>
    private void DestroyStaleRows(Transform activeRoot)
    {
        RectTransform[] all = Resources.FindObjectsOfTypeAll<RectTransform>();

        foreach (RectTransform rect in all)
        {
            if (
                rect == null
                || rect.name != "OpenRadialVisual"
                || !rect.gameObject.scene.IsValid()
            )
            {
                continue;
            }

            if (
                activeRoot != null
                && rect.transform.IsChildOf(activeRoot)
            )
            {
                continue;
            }

            Destroy(rect.gameObject);
        }
    }

    private void ConfigureRow(RadialSettings radial, RectTransform row)
    {
        if (row == null)
            return;

        // Marks the row ignoreLayout so a layout group on the page will not move it; its position
        // is set by hand below.
        AddIgnoreLayout(row.gameObject);

        row.localScale = Vector3.one;
        row.localRotation = Quaternion.identity;

        // The cloned row is expected to have "Button" and "Label" children, as the template does.
        // Missing children just leave the related fields unset.
        Transform buttonChild = row.Find("Button");
        Transform labelChild = row.Find("Label");

        if (buttonChild != null)
        {
            Component button = FindComponentWithProperty(buttonChild.gameObject, "onClick");

            if (button != null)
            {
                // Listeners are cleared first so that reconfiguring a reused row does not register
                // OnRadialKeyClicked twice.
                RemoveAllClickListeners(button);
                AddClickListener(button, OnRadialKeyClicked);

                _radialKeyButton = button;

                Transform buttonLabel = buttonChild.Find("Label");
                // The key text sits in the button's own "Label" child. If that child is missing,
                // null is passed and _radialKeyText stays null.
                _radialKeyText = FindComponentWithProperty(
                    buttonLabel != null ? buttonLabel.gameObject : null,
                    "text"
                );
            }
        }

        if (labelChild != null)
        {
            _radialNameText = FindComponentWithProperty(labelChild.gameObject, "text");
            SetStringProperty(_radialNameText, "text", DisplayName);
        }

        // The reference row is the parent of the first node whose text contains "Flick Interact",
        // compared case-insensitively.
        RectTransform flickRow = FindRadialRowContainingText(radial.transform, "Flick Interact");

        if (flickRow != null)
        {
            // Geometry copying puts the row on top of the flick row. Assigning position afterwards
            // moves it one row step down in world space.
            CopyRowGeometry(flickRow, row);
            CopyLabelStyleFromFlickRow(flickRow, row);
            row.position = flickRow.position + GetRadialRowStep(radial.transform, flickRow);
        }
        else
        {
            // Without a flick row, the row is centred on the parent's midpoint, sized 430 by 26,
            // and placed 215 units below the centre.
            row.anchorMin = new Vector2(0.5f, 0.5f);
            row.anchorMax = new Vector2(0.5f, 0.5f);
            row.pivot = new Vector2(0.5f, 0.5f);
            row.sizeDelta = new Vector2(430f, 26f);
            row.anchoredPosition = new Vector2(0f, -215f);
        }

        // The button is placed last, after the row itself has its final position, and the name and
        // key text are written after all the copying.
        KeepRowBelowFlick(radial.transform, row);
        PositionKeyButtonToRightOfLabel(row);
        SetStringProperty(_radialNameText, "text", DisplayName);
        UpdateDisplayedKey();
    }

    /// <summary>
    /// Overload for callers that have no arguments: it works on the tracked page and row, and does
    /// nothing unless both are set.
    /// </summary>
    private void KeepRowBelowFlick()
    {
        if (_radialRow == null || _currentRadialSettings == null)
            return;

        KeepRowBelowFlick(_currentRadialSettings, _radialRow);
    }

    private void KeepRowBelowFlick(Transform radialRoot, RectTransform row)
    {
        if (radialRoot == null || row == null)
            return;

        RectTransform flickRow = FindRadialRowContainingText(radialRoot, "Flick Interact");
        if (flickRow == null)
            return;

        // Same placement rule as ConfigureRow, so reapplying it only resets the row when something
        // else has moved it.
        row.position = flickRow.position + GetRadialRowStep(radialRoot, flickRow);
        PositionKeyButtonToRightOfLabel(row);
    }

    /// <summary>
    /// Step is the vertical gap between the Flick and Double Tap rows, always pointing down. For
    /// example, flick at y=400 and double tap at y=458 give a gap of 58, so the result is
    /// (0,-58,0). Fallbacks are -58 when an argument is null and -70 when no Double Tap row exists.
    /// </summary>
    private Vector3 GetRadialRowStep(Transform radialRoot, RectTransform flickRow)
    {
        if (radialRoot == null || flickRow == null)
            return new Vector3(0f, -58f, 0f);

        RectTransform doubleTapRow = FindRadialRowContainingText(radialRoot, "Double Tap");
        if (doubleTapRow == null)
            return new Vector3(0f, -70f, 0f);

        float vertical = flickRow.position.y - doubleTapRow.position.y;
        return new Vector3(0f, -Mathf.Abs(vertical), 0f);
    }

    /// <summary>
    /// Sets the button's x to the left edge of "List/Radial Size" plus one scaled button width, and
    /// its y to the label's vertical centre. For example, a left edge of 100, a rect width of 120
    /// and lossyScale 0.5 give x=160. The position sets the button's pivot, so the result depends
    /// on the button's pivot. Needs _currentRadialSettings and returns silently if any element is
    /// missing.
    /// </summary>
    private void PositionKeyButtonToRightOfLabel(RectTransform row)
    {
        if (row == null || _currentRadialSettings == null)
            return;

        RectTransform button = row.Find("Button") as RectTransform;
        RectTransform label = row.Find("Label") as RectTransform;
        if (button == null || label == null)
            return;

        Transform list = _currentRadialSettings.Find("List");
        if (list == null)
            return;

        RectTransform sizeLabel = list.Find("Radial Size") as RectTransform;
        if (sizeLabel == null)
            return;

        Vector3[] sizeCorners = new Vector3[4];
        sizeLabel.GetWorldCorners(sizeCorners);
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so [0] is the
        // lower-left corner and [0] and [2] span the full height.
        float leftColumnX = sizeCorners[0].x;

        Vector3[] labelCorners = new Vector3[4];
        label.GetWorldCorners(labelCorners);
        float rowCenterY = (labelCorners[0].y + labelCorners[2].y) * 0.5f;

        float buttonWidth = button.rect.width * button.lossyScale.x;

        button.position = new Vector3(
            leftColumnX + buttonWidth,
            rowCenterY,
            button.position.z
        );
    }

    /// <summary>
    /// Copies anchors, pivot, size and anchored position onto the row, its button, the button's
    /// label and the row label. Every pair is matched by child name and skipped unless both sides
    /// are RectTransforms.
    /// </summary>
    private void CopyRowGeometry(RectTransform source, RectTransform target)
    {
        target.anchorMin = source.anchorMin;
        target.anchorMax = source.anchorMax;
        target.pivot = source.pivot;
        target.sizeDelta = source.sizeDelta;
        target.anchoredPosition = source.anchoredPosition;

        Transform sourceButton = source.Find("Button");
        Transform targetButton = target.Find("Button");

        if (sourceButton != null && targetButton != null)
        {
            RectTransform sourceButtonRect = sourceButton as RectTransform;
            RectTransform targetButtonRect = targetButton as RectTransform;

            if (sourceButtonRect != null && targetButtonRect != null)
            {
                targetButtonRect.anchorMin = sourceButtonRect.anchorMin;
                targetButtonRect.anchorMax = sourceButtonRect.anchorMax;
                targetButtonRect.pivot = sourceButtonRect.pivot;
                targetButtonRect.sizeDelta = sourceButtonRect.sizeDelta;
                targetButtonRect.anchoredPosition = sourceButtonRect.anchoredPosition;
                targetButtonRect.localScale = sourceButtonRect.localScale;
            }

            RectTransform sourceButtonLabelRect = sourceButton.Find("Label") as RectTransform;
            RectTransform targetButtonLabelRect = targetButton.Find("Label") as RectTransform;

            if (sourceButtonLabelRect != null && targetButtonLabelRect != null)
            {
                targetButtonLabelRect.anchorMin = sourceButtonLabelRect.anchorMin;
                targetButtonLabelRect.anchorMax = sourceButtonLabelRect.anchorMax;
                targetButtonLabelRect.pivot = sourceButtonLabelRect.pivot;
                targetButtonLabelRect.sizeDelta = sourceButtonLabelRect.sizeDelta;
                targetButtonLabelRect.anchoredPosition = sourceButtonLabelRect.anchoredPosition;
                targetButtonLabelRect.localScale = sourceButtonLabelRect.localScale;
            }
        }

        RectTransform sourceLabelRect = source.Find("Label") as RectTransform;
        RectTransform targetLabelRect = target.Find("Label") as RectTransform;

        if (sourceLabelRect != null && targetLabelRect != null)
        {
            targetLabelRect.anchorMin = sourceLabelRect.anchorMin;
            targetLabelRect.anchorMax = sourceLabelRect.anchorMax;
            targetLabelRect.pivot = sourceLabelRect.pivot;
            targetLabelRect.sizeDelta = sourceLabelRect.sizeDelta;
            targetLabelRect.anchoredPosition = sourceLabelRect.anchoredPosition;
            targetLabelRect.localScale = sourceLabelRect.localScale;
        }
    }

    /// <summary>
    /// Finds each label's component that exposes fontSize, copies the listed properties by name,
    /// then scales the three size values by 1.04. Copying again from the source first means the
    /// scale does not compound across repeated ConfigureRow calls. For example, 24 becomes 24.96
    /// each time.
    /// </summary>
    private void CopyLabelStyleFromFlickRow(RectTransform flickRow, RectTransform targetRow)
    {
        if (flickRow == null || targetRow == null)
            return;

        Transform source = flickRow.Find("Label");
        Transform target = targetRow.Find("Label");

        if (source == null || target == null)
            return;

        Component sourceText = FindComponentWithProperty(source.gameObject, "fontSize");
        Component targetText = FindComponentWithProperty(target.gameObject, "fontSize");

        if (sourceText == null || targetText == null)
            return;

        CopyProperty(sourceText, targetText, "fontSize");
        CopyProperty(sourceText, targetText, "fontSizeMin");
        CopyProperty(sourceText, targetText, "fontSizeMax");
        CopyProperty(sourceText, targetText, "enableAutoSizing");
        CopyProperty(sourceText, targetText, "font");
        CopyProperty(sourceText, targetText, "fontSharedMaterial");
        CopyProperty(sourceText, targetText, "alignment");
        CopyProperty(sourceText, targetText, "characterSpacing");
        CopyProperty(sourceText, targetText, "wordSpacing");
        CopyProperty(sourceText, targetText, "lineSpacing");

        ScaleNumericProperty(targetText, "fontSize", 1.04f);
        ScaleNumericProperty(targetText, "fontSizeMin", 1.04f);
        ScaleNumericProperty(targetText, "fontSizeMax", 1.04f);
    }

    /// <summary>
    /// Only float properties that can be read and written are scaled; any other type is left alone,
    /// and exceptions are swallowed.
    /// </summary>
    private static void ScaleNumericProperty(Component component, string propertyName, float multiplier)
    {
        if (component == null)
            return;

        PropertyInfo prop = component.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
        if (prop == null || !prop.CanRead || !prop.CanWrite)
            return;

        try
        {
            if (prop.PropertyType == typeof(float))
            {
                float value = (float)prop.GetValue(component, null);
                prop.SetValue(component, value * multiplier, null);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns the parent of the text holder, since a row holds its text in a child such as
    /// "Label". The result is null if that parent is not a RectTransform.
    /// </summary>
    private RectTransform FindRadialRowContainingText(Transform root, string wantedText)
    {
        Transform textTransform = FindTextTransform(root, wantedText);
        if (textTransform == null)
            return null;

        return textTransform.parent as RectTransform;
    }

    /// <summary>
    /// Depth-first: the node's own components are checked before its children, and the first node
    /// whose string text contains wantedText (case-insensitive) is returned. Getter exceptions are
    /// skipped.
    /// </summary>
    private Transform FindTextTransform(Transform root, string wantedText)
    {
        if (root == null)
            return null;

        Component[] components = root.GetComponents<Component>();
        foreach (Component component in components)
        {
            if (component == null)
                continue;

            PropertyInfo textProp = component.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public);
            if (textProp == null || textProp.PropertyType != typeof(string) || !textProp.CanRead)
                continue;

            try
            {
                string text = textProp.GetValue(component, null) as string;

                if (text != null && text.IndexOf(wantedText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return component.transform;
                }
            }
            catch
            {
            }
        }

        foreach (Transform child in root)
        {
            Transform found = FindTextTransform(child, wantedText);
            if (found != null)
                return found;
        }

        return null;
    }

    /// <summary>
    /// Asks Localization.instance.GetBoundKeyString through reflection for the current binding of
    /// the action. If any member is missing, the instance is null or the result is empty, the shown
    /// text stays as it was; exceptions are swallowed.
    /// </summary>
    private void UpdateDisplayedKey()
    {
        if (_radialKeyText == null)
            return;

        try
        {
            Type locType = AccessTools.TypeByName("Localization");
            if (locType == null)
                return;

            MethodInfo getBoundKeyString = AccessTools.Method(locType, "GetBoundKeyString");
            if (getBoundKeyString == null)
                return;

            PropertyInfo instanceProp = AccessTools.Property(locType, "instance");
            if (instanceProp == null)
                return;

            object localizationInstance = instanceProp.GetValue(null, null);
            if (localizationInstance == null)
                return;

            string value = getBoundKeyString.Invoke(localizationInstance, new object[] { ActionName, true }) as string;

            if (string.IsNullOrEmpty(value))
                return;

            SetStringProperty(_radialKeyText, "text", value);
        }
        catch
        {
        }
    }

    /// <summary>
    /// The click sound plays even when there is no ZInput instance, but then no dialog opens and no
    /// rebind starts. The dialog is shown before StartBindKey, and the flag is set only once
    /// binding has begun.
    /// </summary>
    private void OnRadialKeyClicked()
    {
        PlayNativeButtonSfx();

        if (ZInput.instance == null)
            return;

        ShowNativeStyleRebindDialog();

        ZInput.instance.StartBindKey(ActionName);

        _radialRebindActive = true;
        Logger.LogInfo("[Radial Rebind] Started native rebinding with visible native-style dialog.");
    }
    private void ShowNativeStyleRebindDialog()
    {
        // Any earlier clone is destroyed first, so at most one dialog exists.
        HideNativeStyleRebindDialog();

        KeyboardMouseSettings keyboardSettings = FindKeyboardMouseSettings();
        if (keyboardSettings == null)
        {
            Logger.LogWarning("[Radial Rebind] Could not find KeyboardMouseSettings for bind-dialog template.");
            return;
        }

        FieldInfo bindDialogField = AccessTools.Field(typeof(KeyboardMouseSettings), "m_bindDialog");
        if (bindDialogField == null)
        {
            Logger.LogWarning("[Radial Rebind] Could not find KeyboardMouseSettings.m_bindDialog.");
            return;
        }

        // m_bindDialog is read by reflection and may hold either a GameObject or a Component, so
        // both forms are accepted.
        object rawDialog = bindDialogField.GetValue(keyboardSettings);

        GameObject templateDialog = rawDialog as GameObject;
        if (templateDialog == null)
        {
            var component = rawDialog as Component;
            if (component != null)
                templateDialog = component.gameObject;
        }

        if (templateDialog == null)
        {
            Logger.LogWarning("[Radial Rebind] m_bindDialog is not a GameObject/Component.");
            return;
        }

        Transform parent = FindVisibleSettingsRoot();
        if (parent == null)
        {
            Logger.LogWarning("[Radial Rebind] Could not find visible Settings root.");
            return;
        }

        // The clone goes under the nearest "Panel" ancestor with worldPositionStays false. The
        // template's rect values are then copied so the dialog keeps its anchoring relative to the
        // new parent.
        _radialBindDialog = Instantiate(templateDialog, parent, false);
        _radialBindDialog.name = "RadialRebind_NativeBindDialog";

        RectTransform copiedRect = _radialBindDialog.GetComponent<RectTransform>();
        RectTransform templateRect = templateDialog.GetComponent<RectTransform>();

        if (copiedRect != null && templateRect != null)
        {
            copiedRect.anchorMin = templateRect.anchorMin;
            copiedRect.anchorMax = templateRect.anchorMax;
            copiedRect.pivot = templateRect.pivot;
            copiedRect.sizeDelta = templateRect.sizeDelta;
            copiedRect.anchoredPosition = templateRect.anchoredPosition;
            copiedRect.localScale = templateRect.localScale;
            copiedRect.localRotation = templateRect.localRotation;
        }

        // The clone keeps the template's active state, so it is activated explicitly.
        _radialBindDialog.SetActive(true);

        Logger.LogInfo("[Radial Rebind] Cloned native bind dialog from " + templateDialog.name + " into visible Settings root.");
    }

    private void HideNativeStyleRebindDialog()
    {
        if (_radialBindDialog == null)
            return;

        Destroy(_radialBindDialog);
        _radialBindDialog = null;
    }

    /// <summary>
    /// Walks up from the tracked radial root, including the root itself, to the first node named
    /// "Panel". Returns null if nothing is tracked or no such ancestor exists.
    /// </summary>
    private Transform FindVisibleSettingsRoot()
    {
        if (_currentRadialSettings != null)
        {
            for (Transform t = _currentRadialSettings; t != null; t = t.parent)
            {
                if (t.name == "Panel")
                    return t;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first KeyboardMouseSettings in a loaded scene, whether or not it is active.
    /// </summary>
    private KeyboardMouseSettings FindKeyboardMouseSettings()
    {
        KeyboardMouseSettings[] all = Resources.FindObjectsOfTypeAll<KeyboardMouseSettings>();

        foreach (KeyboardMouseSettings settings in all)
        {
            if (
                settings == null
                || settings.gameObject == null
                || !settings.gameObject.scene.IsValid()
            )
            {
                continue;
            }

            return settings;
        }

        return null;
    }

    /// <summary>
    /// Internal entry point for code outside this class. It acts only while a rebind begun by
    /// OnRadialKeyClicked is still pending, then closes the dialog and refreshes the shown key.
    /// </summary>
    internal void OnNativeRebindFinished()
    {
        if (!_radialRebindActive)
            return;

        _radialRebindActive = false;
        HideNativeStyleRebindDialog();
        UpdateDisplayedKey();

        Logger.LogInfo("[Radial Rebind] Rebinding finished; closed bind dialog.");
    }

    /// <summary>
    /// Resolves ButtonSfx by name on the button's object. It first tries the listed parameterless
    /// method names in order, then any parameterless method whose lower-cased name contains "click"
    /// and either "sfx" or "sound". Only the first match is invoked; exceptions are swallowed.
    /// </summary>
    private void PlayNativeButtonSfx()
    {
        if (_radialKeyButton == null)
            return;

        try
        {
            Type type = AccessTools.TypeByName("ButtonSfx");
            if (type == null)
                return;

            Component sfx = _radialKeyButton.gameObject.GetComponent(type);
            if (sfx == null)
                return;

            string[] preferredNames = new string[]
            {
                "OnClickSfx",
                "OnClickSFX",
                "OnClick",
                "PlayClickSfx",
                "PlayClickSFX",
                "PlaySfx",
                "PlaySFX",
                "PlayClickSound"
            };

            foreach (string name in preferredNames)
            {
                MethodInfo method = type.GetMethod(
                    name,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                );

                if (method == null || method.GetParameters().Length != 0)
                    continue;

                method.Invoke(sfx, null);
                return;
            }

            MethodInfo[] methods = type.GetMethods(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
            );

            foreach (MethodInfo method in methods)
            {
                string lower = method.Name.ToLowerInvariant();
                if (method.GetParameters().Length == 0
                    && lower.Contains("click")
                    && (lower.Contains("sfx") || lower.Contains("sound")))
                {
                    method.Invoke(sfx, null);
                    return;
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Reads the private m_keys list of each KeyboardMouseSettings in a loaded scene. It returns
    /// the first entry whose m_keyName equals keyName exactly (case-sensitive) and has a transform.
    /// </summary>
    private RectTransform FindKeyboardTemplate(string keyName)
    {
        KeyboardMouseSettings[] all = Resources.FindObjectsOfTypeAll<KeyboardMouseSettings>();

        FieldInfo keysField = AccessTools.Field(typeof(KeyboardMouseSettings), "m_keys");
        if (keysField == null)
            return null;

        foreach (KeyboardMouseSettings settings in all)
        {
            if (
                settings == null
                || settings.gameObject == null
                || !settings.gameObject.scene.IsValid()
            )
            {
                continue;
            }

            var keys = keysField.GetValue(settings)
                as System.Collections.Generic.List<KeySetting>;

            if (keys == null)
                continue;

            foreach (KeySetting key in keys)
            {
                if (
                    key != null
                    && key.m_keyName == keyName
                    && key.m_keyTransform != null
                )
                {
                    return key.m_keyTransform;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Unlike FindRadialRowContainingText, this returns the node holding the matching text itself.
    /// If that node is a plain Transform, the cast gives null and the search stops there without
    /// visiting its children.
    /// </summary>
    private RectTransform FindRowContainingText(Transform root, string wantedText)
    {
        if (root == null)
            return null;

        Component[] components = root.GetComponents<Component>();

        foreach (Component component in components)
        {
            if (component == null)
                continue;

            PropertyInfo textProp = component.GetType().GetProperty(
                "text",
                BindingFlags.Instance | BindingFlags.Public
            );

            if (textProp == null || textProp.PropertyType != typeof(string))
                continue;

            if (!textProp.CanRead)
                continue;

            try
            {
                string text = textProp.GetValue(component, null) as string;

                if (
                    text != null
                    && text.IndexOf(wantedText, StringComparison.OrdinalIgnoreCase) >= 0
                )
                {
                    return root as RectTransform;
                }
            }
            catch
            {
            }
        }

        foreach (Transform child in root)
        {
            RectTransform found = FindRowContainingText(child, wantedText);
            if (found != null)
                return found;
        }

        return null;
    }

    /// <summary>
    /// Resolves LayoutElement by assembly-qualified name, adds one if none exists, and sets
    /// ignoreLayout to true. Does nothing if the type cannot be found; exceptions are swallowed.
    /// </summary>
    private static void AddIgnoreLayout(GameObject gameObject)
    {
        if (gameObject == null)
            return;

        try
        {
            Type layoutType = Type.GetType("UnityEngine.UI.LayoutElement, UnityEngine.UI");
            if (layoutType == null)
                return;

            Component layout = gameObject.GetComponent(layoutType);
            if (layout == null)
            {
                layout = gameObject.AddComponent(layoutType);
            }

            PropertyInfo ignoreLayout = layoutType.GetProperty(
                "ignoreLayout",
                BindingFlags.Instance | BindingFlags.Public
            );

            if (ignoreLayout != null && ignoreLayout.CanWrite)
            {
                ignoreLayout.SetValue(layout, true, null);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns the first component, in GetComponents order, that has a public instance property
    /// with this name, whatever the property's type.
    /// </summary>
    private static Component FindComponentWithProperty(GameObject gameObject, string propertyName)
    {
        if (gameObject == null)
            return null;

        Component[] components = gameObject.GetComponents<Component>();

        foreach (Component component in components)
        {
            if (component == null)
                continue;

            PropertyInfo prop = component.GetType().GetProperty(
                propertyName,
                BindingFlags.Instance | BindingFlags.Public
            );

            if (prop != null)
                return component;
        }

        return null;
    }

    /// <summary>
    /// Empties the onClick event via RemoveAllListeners found by reflection; exceptions are
    /// swallowed.
    /// </summary>
    private static void RemoveAllClickListeners(Component button)
    {
        if (button == null)
            return;

        try
        {
            PropertyInfo onClickProp = button.GetType().GetProperty(
                "onClick",
                BindingFlags.Instance | BindingFlags.Public
            );

            if (onClickProp == null)
                return;

            object unityEvent = onClickProp.GetValue(button, null);
            if (unityEvent == null)
                return;

            MethodInfo removeAll = unityEvent.GetType().GetMethod(
                "RemoveAllListeners",
                BindingFlags.Instance | BindingFlags.Public
            );

            if (removeAll != null)
                removeAll.Invoke(unityEvent, null);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Builds a delegate of the AddListener parameter type from the callback's target and method,
    /// so an instance method such as OnRadialKeyClicked can be added. Unlike the other helpers,
    /// failures here are not caught and reach the caller.
    /// </summary>
    private static void AddClickListener(Component button, Action callback)
    {
        if (button == null || callback == null)
            return;

        PropertyInfo onClickProp = button.GetType().GetProperty(
            "onClick",
            BindingFlags.Instance | BindingFlags.Public
        );

        if (onClickProp == null)
            return;

        object unityEvent = onClickProp.GetValue(button, null);
        if (unityEvent == null)
            return;

        MethodInfo addListener = unityEvent.GetType().GetMethod(
            "AddListener",
            BindingFlags.Instance | BindingFlags.Public
        );

        if (addListener == null)
            return;

        Delegate del = Delegate.CreateDelegate(
            addListener.GetParameters()[0].ParameterType,
            callback.Target,
            callback.Method
        );

        addListener.Invoke(unityEvent, new object[] { del });
    }

    /// <summary>
    /// Writes only public, writable string properties; a getter-only or non-string property is
    /// ignored and setter exceptions are swallowed.
    /// </summary>
    private static void SetStringProperty(Component component, string propertyName, string value)
    {
        if (component == null)
            return;

        PropertyInfo prop = component.GetType().GetProperty(
            propertyName,
            BindingFlags.Instance | BindingFlags.Public
        );

        if (prop == null || prop.PropertyType != typeof(string))
            return;

        if (!prop.CanWrite)
            return;

        try
        {
            prop.SetValue(component, value, null);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Copies a value only when both sides expose the property with exactly the same type, the
    /// source can read it and the target can write it; setter exceptions are swallowed.
    /// </summary>
    private static void CopyProperty(Component source, Component target, string propertyName)
    {
        if (source == null || target == null)
            return;

        PropertyInfo sourceProp = source.GetType().GetProperty(
            propertyName,
            BindingFlags.Instance | BindingFlags.Public
        );

        PropertyInfo targetProp = target.GetType().GetProperty(
            propertyName,
            BindingFlags.Instance | BindingFlags.Public
        );

        if (
            sourceProp == null
            || targetProp == null
            || !sourceProp.CanRead
            || !targetProp.CanWrite
            || sourceProp.PropertyType != targetProp.PropertyType
        )
        {
            return;
        }

        try
        {
            targetProp.SetValue(
                target,
                sourceProp.GetValue(source, null),
                null
            );
        }
        catch
        {
        }
    }
}
