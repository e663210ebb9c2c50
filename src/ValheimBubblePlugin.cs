/*
 * Entry point for the plugin loader. Awake binds every setting under the General, Gear, Timer,
 * LowEitr and Food sections and stores each entry in a static field. It then attaches the four
 * behaviour components to the plugin's own GameObject. The components read these entries' Value
 * while running, so most edits apply without a restart.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace ValheimBubble;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class ValheimBubblePlugin : BaseUnityPlugin
{
    public const string PluginGuid = "com.evnedex.valheimbubble";
    public const string PluginName = "Valheim Bubble";
    public const string PluginVersion = "1.1.1";

    /// <summary>
    /// Static so the other components can log through the plugin's source; it is assigned first in
    /// Awake.
    /// </summary>
    internal static ManualLogSource Log;

    /// <summary>
    /// These stay null until Awake runs, which is why the components are added only after every
    /// Bind below.
    /// </summary>
    internal static ConfigEntry<KeyboardShortcut> Keybind;
    internal static ConfigEntry<string> StaffPrefab;
    internal static ConfigEntry<float> CastTimeout;

    internal static ConfigEntry<bool> TimerEnabled;
    internal static ConfigEntry<float> TimerOffsetX;
    internal static ConfigEntry<float> TimerOffsetY;
    internal static ConfigEntry<int> TimerFontSize;
    internal static ConfigEntry<ExpiryCue> Cue;
    internal static ConfigEntry<float> CueVolume;
    internal static ConfigEntry<float> WarningSeconds;

    internal static ConfigEntry<bool> LowEitrEnabled;
    internal static ConfigEntry<int> LowEitrCasts;
    internal static ConfigEntry<float> LowEitrVolume;

    internal static ConfigEntry<bool> FoodEnabled;
    internal static ConfigEntry<int> FoodWarnPercent;
    internal static ConfigEntry<float> FoodVolume;

    private void Awake()
    {
        Log = Logger;

        // The main key must be pressed this frame while each modifier is held, e.g. A +
        // LeftControl.
        Keybind = Config.Bind("General", "Keybind", new KeyboardShortcut(KeyCode.F6),
            "Key that swaps to the protection staff, casts the bubble and swaps back to your weapon. A key, optionally with modifiers held first, e.g. F6, F12, or A + LeftControl.");

        // Compared with each inventory item's drop prefab name when the staff is chosen.
        StaffPrefab = Config.Bind("Gear", "StaffPrefab", "StaffShield",
            "Prefab name of the staff to cast with (vanilla Staff of Protection = StaffShield).");
        // Applied twice per cast: first as the limit for the attack to start, then again for it to
        // finish. After that, restoring the previous gear begins.
        CastTimeout = Config.Bind("Gear", "CastTimeoutSeconds", 6f,
            "Give up and restore gear if the cast has not finished after this many seconds.");

        TimerEnabled = Config.Bind("Timer", "Enabled", true, "Show a countdown while a protection bubble is active.");
        TimerOffsetX = Config.Bind("Timer", "OffsetX", 0f, "Horizontal offset in pixels from the status-effect bar.");
        TimerOffsetY = Config.Bind("Timer", "OffsetY", 70f, "Vertical offset in pixels below the status-effect bar.");
        TimerFontSize = Config.Bind("Timer", "FontSize", 20, "Font size of the countdown.");
        Cue = Config.Bind("Timer", "ExpiryCue", ExpiryCue.Both,
            "Flash: \"Bubble down!\" when the bubble expires or breaks. Sound: a chime WarningSeconds before the bubble expires.");
        // AcceptableValueRange keeps the volume between 0 and 1.
        CueVolume = Config.Bind("Timer", "CueVolume", 0.4f, new ConfigDescription("Volume of the warning chime.",
            new AcceptableValueRange<float>(0f, 1f)));
        // Also sets the point where the timer turns amber, once it is above 10 seconds.
        WarningSeconds = Config.Bind("Timer", "WarningSeconds", 5f,
            new ConfigDescription("Seconds before the bubble expires that the chime plays.",
                new AcceptableValueRange<float>(1f, 60f)));

        LowEitrEnabled = Config.Bind("LowEitr", "Enabled", true,
            "Chime and show \"Low Eitr - eat!\" when your Eitr food has worn down too far to keep casting bubbles.");
        // Multiplied by the staff's Eitr cost. A cast costing 30 with CastsLeft 2 warns once
        // maximum Eitr falls below 60.
        LowEitrCasts = Config.Bind("LowEitr", "CastsLeft", 2,
            new ConfigDescription("Warn when your maximum Eitr can no longer hold this many bubble casts.",
                new AcceptableValueRange<int>(1, 10)));
        LowEitrVolume = Config.Bind("LowEitr", "Volume", 0.4f,
            new ConfigDescription("Volume of the Low Eitr chime.", new AcceptableValueRange<float>(0f, 1f)));

        FoodEnabled = Config.Bind("Food", "Enabled", true,
            "Chime and show \"Low Health - eat!\" or \"Low Stamina - eat!\" when a health or stamina food wears off.");
        // Compared with FoodWarning's curved strength, so the default of 50 fires with roughly a
        // tenth of the burn time left.
        FoodWarnPercent = Config.Bind("Food", "WarnAtPercent", 50,
            new ConfigDescription("Warn when a food's health/stamina has faded to this percent of its full value.",
                new AcceptableValueRange<int>(5, 95)));
        FoodVolume = Config.Bind("Food", "Volume", 0.4f,
            new ConfigDescription("Volume of the food chime.", new AcceptableValueRange<float>(0f, 1f)));

        // Each component's Awake runs as it is added, creating its audio source and, for the
        // warnings, its chime.
        gameObject.AddComponent<BubbleCycle>();
        gameObject.AddComponent<ShieldTimerHud>();
        gameObject.AddComponent<LowEitrWarning>();
        gameObject.AddComponent<FoodWarning>();
        Log.LogInfo($"{PluginName} v{PluginVersion} loaded. Keybind: {Keybind.Value}");

        // BubbleCycle reads Keybind.Value every frame, so this handler only logs the change.
        Keybind.SettingChanged += (_, _) => Log.LogInfo($"Keybind changed to {Keybind.Value}");
    }
}
