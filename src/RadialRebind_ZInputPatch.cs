using HarmonyLib;
using UnityEngine;

/// <summary>
/// Postfix against <c>ZInput.OnRebindComplete</c>. When the game reports that a
/// rebind has completed, the mod is told that the native rebind has finished,
/// so the gamepad "Assign" flow doesn't leave us locked out of our menu.
/// </summary>
[HarmonyPatch(typeof(ZInput), "OnRebindComplete")]
internal static class RadialRebind_ZInputPatch
{
    /// <summary>
    /// Postfix runs after the game's own rebind completion.
    /// </summary>
    [HarmonyPostfix]
    private static void OnRebindComplete_Postfix()
    {
        // Instance is null if the mod has not been set up yet or has been destroyed, so the
        // postfix returns without notifying.
        if (RadialRebind.Instance == null) return;
        RadialRebind.Instance.OnNativeRebindFinished();
    }
}
