/*
 * Drives the bubble key cycle through whole engine frames and checks which staff is cast, what it
 * costs and what the hands hold afterwards. Every test starts with sword and shield in hand and
 * 100 Eitr. Cycle presses a key for one frame, runs three seconds and returns the right-hand item
 * seen during an attack, or null when none started.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace ValheimBubble.Tests;

public class BubbleCycleTests : World
{
    /// <summary>
    /// Humanoid keeps the hidden hand items in protected fields with no getter, so Harmony's field
    /// references read them by name.
    /// </summary>
    private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> HiddenRightItem =
        AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_hiddenRightItem");
    private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> HiddenLeftItem =
        AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_hiddenLeftItem");

    private readonly ItemDrop.ItemData _sword = new ItemDrop.ItemData();
    private readonly ItemDrop.ItemData _shield = new ItemDrop.ItemData { m_shared = { m_itemType = ItemType.Shield } };

    public BubbleCycleTests()
    {
        Player.GetInventory().m_inventory.AddRange(new[] { _sword, _shield });
        Player.EquipItem(_sword);
        Player.EquipItem(_shield);
        Player.m_eitr = Player.m_maxEitr = 100f;
    }

    /// <summary>Presses the key for a frame and runs three seconds: the item that was cast with, if any.</summary>
    private ItemDrop.ItemData Cycle(KeyCode key = KeyCode.F6)
    {
        ItemDrop.ItemData cast = null;
        ZInput.m_keysDown.Add(key);
        // 90 frames at 1/30 second make three seconds, well past the one-second attack in Player.
        for (int frame = 0; frame < 90; frame++)
        {
            Engine.Frame();
            ZInput.m_keysDown.Clear();
            // Sampled during the attack, when the staff is still in the right hand.
            if (Player.InAttack()) cast = Player.GetRightItem();
        }

        return cast;
    }

    [Fact]
    public void KeybindCastsTheBestStaffAndPutsTheWeaponsBack()
    {
        Staff(1, 100f);
        ItemDrop.ItemData best = Staff(3, 100f);

        Assert.Same(best, Cycle());
        Assert.Equal(40f, Player.GetEitr());
        Assert.Same(_sword, Player.GetRightItem());
        Assert.Same(_shield, Player.GetLeftItem());
    }

    [Fact]
    public void BestStaffTakesQualityThenDurabilityOfTheConfiguredPrefabAndNoneBroken()
    {
        Staff(2, 50f);
        // Quality 2 ties, so durability decides and 80 beats 50; quality 3 at zero durability
        // counts as broken, and quality 4 has another prefab.
        ItemDrop.ItemData sturdier = Staff(2, 80f);
        ItemDrop.ItemData broken = Staff(3, 0f);
        ItemDrop.ItemData fireball = Staff(4, 100f, "StaffFireball");
        Assert.Same(sturdier, BubbleCycle.BestStaff(Player));

        // New shared data turns durability off, so zero durability no longer rules it out and
        // quality 3 wins.
        broken.m_shared = new ItemDrop.ItemData.SharedData { m_useDurability = false };
        Assert.Same(broken, BubbleCycle.BestStaff(Player));

        ValheimBubblePlugin.StaffPrefab.Value = "StaffFireball";
        Assert.Same(fireball, BubbleCycle.BestStaff(Player));
    }

    [Fact]
    public void SaysWhyWhenTheStaffIsMissingOrEitrIsShort()
    {
        Assert.Null(Cycle());
        Assert.Equal("Missing StaffShield in inventory", Player.m_messages.Last());

        Staff(1, 100f);
        Player.m_maxEitr = 0f;
        Assert.Null(Cycle());
        Assert.Equal("$hud_eitrrequired", Player.m_messages.Last());

        Player.m_maxEitr = 100f;
        // At 60 of 100 Eitr the refusal is one Eitr-bar flash, not a third message.
        Player.m_eitr = 60f;
        Assert.Null(Cycle());
        Assert.Equal(1, Hud.instance.m_eitrBarFlashes);
        Assert.Equal(2, Player.m_messages.Count);
        Assert.Same(_sword, Player.GetRightItem());
    }

    [Fact]
    public void NoSwapWhileInputIsBlocked()
    {
        Staff(1, 100f);
        Chat.instance = new GameObject("Chat").AddComponent<Chat>();
        // Each action switches one blocker on or off; every one is tried alone and switched back
        // before the next.
        var blockers = new Action<bool>[]
        {
            on => Chat.instance.m_focused = on, on => Console.m_visible = on, on => TextInput.m_visible = on,
            on => StoreGui.m_visible = on, on => InventoryGui.m_visible = on, on => Menu.m_visible = on,
            on => Minimap.m_open = on, on => Player.m_dead = on, on => Player.m_inCutscene = on,
            on => Player.m_teleporting = on
        };
        foreach (Action<bool> block in blockers)
        {
            block(true);
            Assert.Null(Cycle());
            Assert.Same(_sword, Player.GetRightItem());
            block(false);
        }

        Assert.NotNull(Cycle());
    }

    [Fact]
    public void HiddenHandsComeBackHidden()
    {
        ItemDrop.ItemData staff = Staff(1, 100f);
        // Hands hidden before the cycle must end hidden again: both empty, with sword and shield
        // back in the hidden fields.
        Player.HideHandItems(false, false);

        Assert.Same(staff, Cycle());
        Assert.Null(Player.GetRightItem());
        Assert.Null(Player.GetLeftItem());
        Assert.Same(_sword, HiddenRightItem(Player));
        Assert.Same(_shield, HiddenLeftItem(Player));
    }

    [Fact]
    public void KeybindWithAModifierFiresOnlyWithTheModifierHeld()
    {
        Staff(1, 100f);
        ValheimBubblePlugin.Keybind.Value = new KeyboardShortcut(KeyCode.A, KeyCode.LeftControl);

        Assert.Null(Cycle(KeyCode.A));
        // With LeftControl held, the old F6 key no longer casts and only A does.
        ZInput.m_keysHeld.Add(KeyCode.LeftControl);
        Assert.Null(Cycle(KeyCode.F6));
        Assert.NotNull(Cycle(KeyCode.A));
    }
}
