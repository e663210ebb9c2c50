/*
 * Checks that loading the plug-in binds every setting to its default, adds one each of the cycle,
 * timer, low-Eitr and food components to its object, and logs the load line and each keybind
 * change.
 */
using UnityEngine;
using Xunit;
using static ValheimBubble.ValheimBubblePlugin;

namespace ValheimBubble.Tests;

public class PluginTests : World
{
    [Fact]
    public void LoadBindsTheDefaultsAddsTheComponentsAndLogsKeybindChanges()
    {
        Assert.Equal(("F6", "StaffShield", 6f), (Keybind.Value.ToString(), StaffPrefab.Value, CastTimeout.Value));
        Assert.Equal((true, 0f, 70f, 20), (TimerEnabled.Value, TimerOffsetX.Value, TimerOffsetY.Value, TimerFontSize.Value));
        Assert.Equal((ExpiryCue.Both, 0.4f, 5f), (Cue.Value, CueVolume.Value, WarningSeconds.Value));
        Assert.Equal((true, 2, 0.4f), (LowEitrEnabled.Value, LowEitrCasts.Value, LowEitrVolume.Value));
        Assert.Equal((true, 50, 0.4f), (FoodEnabled.Value, FoodWarnPercent.Value, FoodVolume.Value));

        // Single also proves no component is added twice.
        Assert.Single(Plugin.GetComponentsInChildren<BubbleCycle>(true));
        Assert.Single(Plugin.GetComponentsInChildren<ShieldTimerHud>(true));
        Assert.Single(Plugin.GetComponentsInChildren<LowEitrWarning>(true));
        Assert.Single(Plugin.GetComponentsInChildren<FoodWarning>(true));
        Assert.Contains("[Info: Valheim Bubble] Valheim Bubble v1.1.1 loaded. Keybind: F6", Log.ToString());

        // Setting Value raises SettingChanged, and the logged shortcut uses its ToString form, A +
        // LeftControl.
        Keybind.Value = new BepInEx.Configuration.KeyboardShortcut(KeyCode.A, KeyCode.LeftControl);
        Assert.Contains("[Info: Valheim Bubble] Keybind changed to A + LeftControl", Log.ToString());
    }
}
