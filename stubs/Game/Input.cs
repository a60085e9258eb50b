// Stand-in for the game's input, localization and click sound (not to be had here): a key bound
// per action, a key pressed while a bind is pending bound to it, and the bound key's display text.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZInput
{
    /// <summary>
    /// The game sets this at start-up; here the host's part does.
    /// </summary>
    public static ZInput instance;

    private readonly Dictionary<string, string> _bindings = new Dictionary<string, string>
    {
        { "Attack", "Mouse0" },
        { "OpenRadial", "Q" },
    };

    private string _pendingBind;

    public void StartBindKey(string name)
    {
        _pendingBind = name;
    }

    public bool IsBinding() => _pendingBind != null;

    /// <summary>
    /// The host's part: a key press. While a bind is pending, the key is bound to it.
    /// </summary>
    public void PressKey(string key)
    {
        if (_pendingBind == null)
            return;

        _bindings[_pendingBind] = key;
        OnRebindComplete();
    }

    public string GetBoundKey(string name)
    {
        string key;
        return _bindings.TryGetValue(name, out key) ? key : null;
    }

    /// <summary>
    /// Not inlined, so that a Harmony patch on it runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnRebindComplete()
    {
        Console.WriteLine("[ZInput] " + _pendingBind + " bound to " + _bindings[_pendingBind]);
        _pendingBind = null;
    }
}

public class Localization
{
    public static Localization instance { get; } = new Localization();

    public string GetBoundKeyString(string name, bool emptyIfUnbound)
    {
        return ZInput.instance.GetBoundKey(name) ?? (emptyIfUnbound ? "" : "None");
    }
}

public class ButtonSfx : MonoBehaviour
{
    public void OnClick()
    {
        Console.WriteLine("[ButtonSfx] " + name + ": click sound");
    }
}
