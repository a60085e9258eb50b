/*
 * Checks the plug-in only through what it leaves on the settings screen and in the log. The
 * constructor sends standard output to _log, so the load message, the click and bind prints and
 * the warnings can be asserted, and Dispose empties the scene for the next test. Open shows the
 * Radial page and runs half a second, after which the tests expect the row under Radial.
 */
using System;
using System.IO;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the stand-in game's settings screen and adds the plug-in as the mod loader does,
/// then drives it as the example does: pages shown, frames run, buttons clicked, keys pressed.
/// </summary>
public class RadialRebindTests : IDisposable
{
    private const string Row = "Radial/OpenRadialVisual";
    private const string KeyButton = Row + "/Button";
    private const string Dialog = "RadialRebind_NativeBindDialog";

    private readonly StringWriter _log = new StringWriter();
    private readonly SettingsScreen _screen;

    public RadialRebindTests()
    {
        // Redirected before the plug-in is added, so its load message lands in _log for
        // LoadLogsAndPatchesRebindComplete.
        Console.SetOut(_log);
        ZInput.instance = new ZInput();
        // ZInput.instance must be set first: Build fills the Attack label through Localization,
        // which reads the bound key from it.
        _screen = SettingsScreen.Build();
        new GameObject("BepInEx_Manager").AddComponent<RadialRebind>();
    }

    public void Dispose()
    {
        // The engine's object list is static, so without this the previous test's screens and
        // plug-in would still get Update calls.
        foreach (GameObject gameObject in Resources.FindObjectsOfTypeAll<GameObject>())
            UnityEngine.Object.Destroy(gameObject);
    }

    [Fact]
    public void LoadLogsAndPatchesRebindComplete()
    {
        Assert.Contains("[Info: Radial Rebind] Radial Rebind loaded.", _log.ToString());
        Patches patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(ZInput), "OnRebindComplete"));
        Assert.Contains(patches.Postfixes, p => p.PatchMethod.DeclaringType.Name == "RadialRebind_ZInputPatch");
    }

    [Fact]
    public void OpenPageGetsRowOneStepBelowFlick()
    {
        Open();

        RectTransform row = RectAt(Row);
        Assert.Equal("Open Radial Menu", TextAt(Row + "/Label").text);
        Assert.True(row.GetComponent<LayoutElement>().ignoreLayout);
        // 20 times 1.04 is 20.8, checked to three decimal places.
        Assert.Equal(20f * 1.04f, TextAt(Row + "/Label").fontSize, 3);
        // Flick Interact is 40 below Double Tap.
        Assert.Equal(RectAt("Radial/List/Flick Interact").position.y - 40f, row.position.y, 3);
        var corners = new Vector3[4];
        RectAt("Radial/List/Radial Size").GetWorldCorners(corners);
        // Radial Size is 200 by 30, centred at (100, 150), so its bottom-left corner is at x 0 and
        // the button is expected at x 120.
        Assert.Equal(corners[0].x + 120f, RectAt(KeyButton).position.x, 3);
    }

    [Fact]
    public void RowIsKeptSingleAndRebuilt()
    {
        Open();
        Transform first = Find(Row);
        _screen.ShowPage(null);
        Frame(0.25f);
        Open();
        Assert.Same(first, Find(Row));
        Assert.Single(Resources.FindObjectsOfTypeAll<RectTransform>(), r => r.name == "OpenRadialVisual");

        UnityEngine.Object.Destroy(first.gameObject);
        Frame(0.25f);
        Assert.NotNull(Find(Row));

        _screen.ShowPage(null);
        SettingsScreen second = SettingsScreen.Build();
        second.ShowPage("Radial");
        Frame(0.5f);
        Assert.Null(Find(Row));
        Assert.NotNull(second.transform.Find(Row));
    }

    [Fact]
    public void KeyButtonShowsOpenRadialKey()
    {
        Open();

        Assert.Equal("Q", TextAt(KeyButton + "/Label").text);
    }

    [Fact]
    public void ClickRebindsOpenRadialOnly()
    {
        Open();
        Click(KeyButton);

        Assert.Contains("[ButtonSfx] Button: click sound", _log.ToString());
        Assert.True(Find(Dialog).gameObject.activeSelf);
        Assert.False(Find("KeyboardMouse/BindDialog").gameObject.activeSelf);

        ZInput.instance.PressKey("F");
        // Binding the key removes the dialog, puts the new key on the row's label and leaves
        // Attack on Mouse0.
        Assert.Null(Find(Dialog));
        Assert.Equal("F", TextAt(KeyButton + "/Label").text);
        Assert.Equal("Mouse0", ZInput.instance.GetBoundKey("Attack"));
    }

    [Fact]
    public void ClosingPageMidRebindForgetsIt()
    {
        Open();
        Click(KeyButton);
        _screen.ShowPage(null);
        Frame(0.25f);

        // Hiding the page and running a frame removes the dialog; the later key press must not log
        // that rebinding finished.
        Assert.Null(Find(Dialog));
        ZInput.instance.PressKey("F");
        Assert.DoesNotContain("Rebinding finished", _log.ToString());
    }

    [Fact]
    public void ScanSkipsInactivePageAndWaitsHalfASecond()
    {
        Frame(0.25f);
        Assert.Null(Find(Row));

        _screen.ShowPage("Radial");
        Frame(0.25f);
        Assert.Null(Find(Row));
        // Together with the frame above this makes half a second on the shown page, the first
        // point at which the row is expected.
        Frame(0.25f);
        Assert.NotNull(Find(Row));
    }

    [Fact]
    public void WithoutFlickRowUsesFixedBox()
    {
        UnityEngine.Object.Destroy(Find("Radial/List/Flick Interact").gameObject);
        Open();

        // With Flick Interact gone the row gets a fixed 430 by 26 box placed 215 below its anchor.
        Assert.Equal(new Vector2(430f, 26f), RectAt(Row).sizeDelta);
        Assert.Equal(new Vector2(0f, -215f), RectAt(Row).anchoredPosition);
    }

    [Fact]
    public void WithoutAttackRowWarnsAndAddsNoRow()
    {
        UnityEngine.Object.Destroy(Find("KeyboardMouse/Attack").gameObject);
        Open();

        // The log source is the plug-in attribute's name, and the message carries its own
        // bracketed prefix as well.
        Assert.Contains("[Warning: Radial Rebind] [Radial Rebind] Could not find Attack visual template.", _log.ToString());
        Assert.Null(Find(Row));
    }

    [Fact]
    public void WithoutZInputClickOnlyPlaysSound()
    {
        Open();
        ZInput input = ZInput.instance;
        ZInput.instance = null;
        Click(KeyButton);

        Assert.Contains("click sound", _log.ToString());
        Assert.Null(Find(Dialog));
        input.PressKey("F");
        Assert.Equal("Q", input.GetBoundKey("OpenRadial"));
    }

    [Fact]
    public void AttackRebindLeavesModAlone()
    {
        Open();
        Click("KeyboardMouse/Attack/Button");
        ZInput.instance.PressKey("G");

        Assert.Equal("G", ZInput.instance.GetBoundKey("Attack"));
        Assert.DoesNotContain("Rebinding finished", _log.ToString());
    }

    private void Open()
    {
        _screen.ShowPage("Radial");
        Frame(0.5f);
    }

    private static void Frame(float seconds) => Engine.RunFrame(seconds);

    private Transform Find(string path) => _screen.transform.Find(path);

    private RectTransform RectAt(string path) => (RectTransform)Find(path);

    private Text TextAt(string path) => Find(path).GetComponent<Text>();

    private void Click(string path) => Find(path).GetComponent<Button>().onClick.Invoke();
}
