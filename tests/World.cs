using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

// The engine, the game and the plug-in keep static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValheimBubble.Tests;

/// <summary>A fresh world for each test: the HUD, the plug-in loaded as BepInEx loads it, and the local player.</summary>
public abstract class World
{
    protected readonly StringWriter Log = new StringWriter();
    protected readonly GameObject Plugin;
    protected readonly Player Player;
    protected readonly SE_Shield Bubble = new SE_Shield { m_ttl = 120f };
    protected readonly AudioClip BreakClip = new AudioClip { name = "sfx_shield_break" };

    protected World()
    {
        // Static engine state carries over between tests unless reset here.
        Engine.Reset();
        // Console output goes into Log so tests can read it.
        System.Console.SetOut(Log);
        ZInput.m_keysDown.Clear();
        ZInput.m_keysHeld.Clear();
        Chat.instance = null;
        Console.m_visible = TextInput.m_visible = StoreGui.m_visible = InventoryGui.m_visible = Menu.m_visible = false;
        Minimap.m_open = false;
        Hud.instance = new GameObject("Hud").AddComponent<Hud>();
        Hud.instance.m_rootObject = new GameObject("HudRoot");

        // The plug-in sits on the object BepInEx creates for plug-ins.
        Plugin = new GameObject("BepInEx_Manager");
        Plugin.AddComponent<ValheimBubblePlugin>();
        Player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();

        // The bubble's break effect carries BreakClip through a ZSFX, so tests can tell when that
        // clip plays.
        var breakEffect = new GameObject("sfx_StaffShield_break");
        breakEffect.AddComponent<ZSFX>().m_audioClips = new[] { BreakClip };
        Bubble.m_breakEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = breakEffect } };
    }

    /// <summary>The text of the label drawn last in the last frame, if any.</summary>
    protected static string Label => GUI.labels.Count == 0 ? null : GUI.labels.Last().text;

    protected List<(AudioClip clip, float volume)> Played =>
        Plugin.GetComponentsInChildren<AudioSource>(true).SelectMany(source => source.played).ToList();

    protected static void Frames(float seconds)
    {
        // Whole frames run until Time.time reaches the end, so the last frame may overshoot; zero
        // or negative seconds run no frame.
        for (float end = Time.time + seconds; Time.time < end;)
            Engine.Frame();
    }

    /// <summary>A Staff of Protection (or another prefab) in the inventory, 60 Eitr a cast.</summary>
    protected ItemDrop.ItemData Staff(int quality, float durability, string prefab = "StaffShield")
    {
        var staff = new ItemDrop.ItemData
        {
            m_dropPrefab = new GameObject(prefab), m_quality = quality, m_durability = durability,
            m_shared =
            {
                m_itemType = ItemType.TwoHandedWeapon, m_useDurability = true, m_attack = { m_attackEitr = 60f },
                m_attackStatusEffect = Bubble
            }
        };
        Player.GetInventory().m_inventory.Add(staff);
        return staff;
    }
}
