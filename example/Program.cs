// The start: the host's part, as Valheim with BepInEx would play it. The loader adds the plug-in to a GameObject,
// the game gives the player a HUD, gear and food, and the engine runs the frames (the stand-ins in stubs/).
using System;
using System.Linq;
using UnityEngine;
using ValheimBubble;
using ItemType = ItemDrop.ItemData.ItemType;

// AddComponent runs Awake at once, so the HUD and its parts exist before the plug-in component
// wakes.
Hud.instance = new GameObject("Hud").AddComponent<Hud>();
Hud.instance.m_rootObject = new GameObject("HudRoot");
Hud.instance.m_statusEffectListRoot = new GameObject("StatusEffects").AddComponent<RectTransform>();
new GameObject("BepInEx_Manager").AddComponent<ValheimBubblePlugin>();

Player player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
// Each staff attack costs 60 Eitr and nothing refills it, so one cast takes 160 to 100.
player.m_eitr = player.m_maxEitr = 160f;
var breakEffect = new GameObject("sfx_StaffShield_break");
breakEffect.AddComponent<ZSFX>().m_audioClips = new[] { new AudioClip { name = "sfx_shield_break" } };
// Player.Update adds the bubble when a staff attack ends and drops it 120 seconds later.
var bubble = new SE_Shield { m_ttl = 120f };
bubble.m_breakEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = breakEffect } };
var staffPrefab = new GameObject("StaffShield");
// Both staffs use the StaffShield prefab, the plug-in's default staff setting, and differ only in
// quality.
ItemDrop.ItemData Staff(int quality) => new()
{
    m_dropPrefab = staffPrefab, m_quality = quality, m_durability = 100f,
    m_shared =
    {
        m_name = "Staff of Protection", m_itemType = ItemType.TwoHandedWeapon, m_useDurability = true,
        m_attack = { m_attackEitr = 60f }, m_attackStatusEffect = bubble
    }
};
var sword = new ItemDrop.ItemData { m_shared = { m_name = "Iron sword" } };
var shield = new ItemDrop.ItemData { m_shared = { m_name = "Banded shield", m_itemType = ItemType.Shield } };
player.GetInventory().m_inventory.AddRange(new[] { sword, shield, Staff(1), Staff(3) });
player.EquipItem(sword);
player.EquipItem(shield);
ItemDrop.ItemData meat = new() { m_shared = { m_name = "Cooked meat", m_food = 30f, m_foodBurnTime = 600f } };
ItemDrop.ItemData honey = new() { m_shared = { m_name = "Honey", m_foodStamina = 35f, m_foodBurnTime = 600f } };
player.m_foods.Add(new Player.Food { m_item = meat, m_time = 90f });
player.m_foods.Add(new Player.Food { m_item = honey, m_time = 110f });

string Hands() => $"Hands: {player.GetRightItem()?.m_shared.m_name} + {player.GetLeftItem()?.m_shared.m_name}, " +
                  $"Eitr {player.GetEitr():0}/{player.GetMaxEitr():0}";
System.Console.WriteLine(Hands());
System.Console.WriteLine("Pressing F6");
// The loop clears the set after each frame, so F6, the default keybind, is pressed for the first
// frame only.
ZInput.m_keysDown.Add(KeyCode.F6);

// The player glances at the HUD at these seconds.
float[] glances = { 2f, 60f, 110f, 117f, 122f, 126f };
// At 30 frames a second the loop ends at the 126-second glance, after about 3780 frames.
for (int next = 0; next < glances.Length;)
{
    // Read before the frame, so the cast line prints once, in the frame where the attack starts.
    bool wasCasting = player.InAttack();
    Engine.Frame();
    ZInput.m_keysDown.Clear();
    // After 117 seconds the maximum is 160 − 58.5 = 101.5.
    player.m_maxEitr -= 0.5f * Time.deltaTime; // The Eitr food wears off.
    if (!wasCasting && player.InAttack())
        System.Console.WriteLine($"Casting with {player.GetRightItem().m_shared.m_name} of quality {player.GetRightItem().m_quality}");
    if (Time.time < glances[next]) continue;

    if (next++ == 0) System.Console.WriteLine(Hands());
    var label = GUI.labels.LastOrDefault();
    // Other colours are amber when green is above one half, as (1, 0.6, 0), else red, as (1, 0.2,
    // 0).
    string colour = label.color.Equals(Color.white) ? "white" : label.color.g > 0.5f ? "amber" : "red";
    // The format prints 117 seconds as 1:57.
    System.Console.WriteLine($"{TimeSpan.FromSeconds(Time.time):m\\:ss} HUD: " +
                             (label.text == null ? "nothing" : $"{label.text} ({colour})"));
}
