using System.Collections;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace ValheimBubble;

internal class BubbleCycle : MonoBehaviour
{
    /// <summary>
    /// Hand slots are read through Harmony field refs by name. The names must match the game's
    /// fields exactly, and a mismatch shows up at run time, not at compile time.
    /// </summary>
    private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> RightItem = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_rightItem");
    private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> LeftItem = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_leftItem");
    private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> HiddenRightItem = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_hiddenRightItem");
    private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> HiddenLeftItem = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_hiddenLeftItem");

    /// <summary>
    /// Fixed limit for putting gear back, separate from the configurable cast timeout, because
    /// restoring may have to wait out charging or swimming.
    /// </summary>
    private const float RestoreTimeout = 30f;

    /// <summary>
    /// Stops a second key press from starting another cycle while one runs. It is cleared only in
    /// Run's finally block.
    /// </summary>
    private bool _running;

    private void Update()
    {
        // GetKeyDown fires only on the frame of the press, so holding the key starts at most one
        // cycle.
        if (_running || !IsShortcutDown(ValheimBubblePlugin.Keybind.Value)) return;

        Player player = Player.m_localPlayer;
        if (player == null || !CanTakeInput(player)) return;

        StartCoroutine(Run(player));
    }

    private static bool IsShortcutDown(KeyboardShortcut shortcut)
    {
        // A main key of None never triggers. Every modifier must already be held when the main key
        // goes down, and extra held keys do not block the shortcut.
        return shortcut.MainKey != KeyCode.None && ZInput.GetKeyDown(shortcut.MainKey, false) &&
               shortcut.Modifiers.All(key => ZInput.GetKey(key, false));
    }

    /// <summary>Whether gameplay input is currently accepted (not typing, dead, dialog open...).</summary>
    private static bool CanTakeInput(Player player)
    {
        // Any open text box or menu blocks the shortcut, so typing the key in chat does not cast.
        if (Chat.instance && Chat.instance.HasFocus() ||
            Console.IsVisible() ||
            TextInput.IsVisible() ||
            StoreGui.IsVisible() ||
            InventoryGui.IsVisible() ||
            Menu.IsVisible() ||
            Minimap.IsOpen()) return false;

        return !player.IsDead() && !player.InCutscene() && !player.IsTeleporting();
    }

    private IEnumerator Run(Player player)
    {
        _running = true;
        // The finally block clears _running on every exit, including the yield break when no staff
        // is found.
        try
        {
            ItemDrop.ItemData staff = FindStaff(player);
            if (staff == null) yield break;

            // Taken before the staff is equipped; otherwise the staff itself would be recorded as
            // the weapon to restore.
            HandSnapshot snapshot = Snapshot(player);

            if (RightItem(player) != staff)
                player.EquipItem(staff);

            // EquipItem resumes any attack held on the other weapon. Starting the
            // bubble at once cancels that attack: cancelling pulls the staff back
            // one frame later, so give the resume a frame to happen and cast after.
            float timeout = ValheimBubblePlugin.CastTimeout.Value;
            // With CastTimeout at 6 s, the attack has 6 s to start. It then gets a fresh 6 s to
            // finish charging.
            float deadline = Time.time + timeout;
            bool started = false;
            // Each pass waits a frame before trying, so the attack is never started on the frame
            // the staff was equipped.
            while (!started && Time.time < deadline && player && !player.IsDead())
            {
                yield return null;
                if (RightItem(player) == staff)
                    started = player.StartAttack(null, false);
            }

            if (started)
            {
                // Fresh deadline, so time spent waiting to start does not shorten the charge.
                deadline = Time.time + timeout;
                while (player && !player.InAttack() && Time.time < deadline)
                    yield return null;

                // Charge until the cast animation releases the protection.
                while (player && player.InAttack() && Time.time < deadline)
                    yield return null;

                // The animation lands a few frames before the ball is actually cast.
                yield return null;
            }
            else if (player && !player.IsDead())
            {
                // A failed start still falls through to restore, because the staff may already be
                // in hand.
                Fail(player, "Could not cast the protection staff");
            }

            // Keep trying all the way: the game holds the weapon back while charging
            // or swimming, and gives up on a missed attempt entirely.
            deadline = Time.time + RestoreTimeout;
            // Retried every frame. If the player dies or is gone, the loop stops quietly and
            // leaves the hands as they are.
            while (player && !player.IsDead() && !Restore(player, snapshot))
            {
                if (Time.time >= deadline)
                {
                    Fail(player, "Could not re-equip your previous weapon");
                    break;
                }

                yield return null;
            }
        }
        finally
        {
            _running = false;
        }
    }

    /// <summary>The protection staff to swap in: your best one, spare ones in reserve.</summary>
    internal static ItemDrop.ItemData BestStaff(Player player)
    {
        // Only the configured prefab name counts, and items with durability 0 are skipped when
        // durability is used. Highest quality wins, then most durability; returns null if none
        // match.
        string wanted = ValheimBubblePlugin.StaffPrefab.Value;
        return player.GetInventory().GetAllItems()
            .Where(item => item.m_dropPrefab != null &&
                           item.m_dropPrefab.name == wanted &&
                           (!item.m_shared.m_useDurability || item.m_durability > 0f))
            .OrderByDescending(item => item.m_quality)
            .ThenByDescending(item => item.m_durability)
            .FirstOrDefault();
    }

    private static ItemDrop.ItemData FindStaff(Player player)
    {
        // By operator precedence, swimming only blocks when off the ground. Busy states return
        // null with no message, so the press is simply ignored.
        if (player.InAttack() || player.InDodge() || player.InMinorAction() || player.IsAttached() ||
            player.IsSwimming() && !player.IsOnGround()) return null;

        ItemDrop.ItemData staff = BestStaff(player);
        if (staff == null)
        {
            Fail(player, "Missing " + ValheimBubblePlugin.StaffPrefab.Value + " in inventory");
            return null;
        }

        // A cost of 0 means the staff needs no Eitr, and both checks below are skipped.
        float needed = staff.m_shared.m_attack.GetAttackEitr(player, staff);
        if (needed > 0f)
        {
            if (player.GetMaxEitr() <= 0f)
            {
                // No Eitr at all: the game's own "Not enough Eitr" HUD cue.
                player.Message(MessageHud.MessageType.Center, "$hud_eitrrequired");
                return null;
            }

            // Requires the cost plus 0.1, e.g. 30.1 Eitr for a cost of 30.
            if (!player.HaveEitr(needed + 0.1f))
            {
                // Short on Eitr: flash the Eitr bar like a skill that's out of reach.
                Hud.instance.EitrBarEmptyFlash();
                ValheimBubblePlugin.Log.LogInfo($"Not enough Eitr to cast ({player.GetEitr():0}/{needed:0}).");
                return null;
            }
        }

        return staff;
    }

    private static HandSnapshot Snapshot(Player player)
    {
        // A holstered item counts as that hand's item so it can be put back. Hidden is set only
        // when both hands are empty and something is holstered.
        ItemDrop.ItemData right = RightItem(player) ?? HiddenRightItem(player);
        ItemDrop.ItemData left = LeftItem(player) ?? HiddenLeftItem(player);
        bool hidden = RightItem(player) == null && LeftItem(player) == null &&
                      (HiddenRightItem(player) != null || HiddenLeftItem(player) != null);
        return new HandSnapshot { Right = right, Left = left, Hidden = hidden };
    }

    /// <summary>True once the hands are back exactly as they were.</summary>
    private static bool Restore(Player player, HandSnapshot snapshot)
    {
        // Returns false while busy, so the caller simply tries again next frame.
        if (player.InAttack() || player.InDodge() || player.IsSwimming() && !player.IsOnGround()) return false;

        Inventory inventory = player.GetInventory();
        // Items that left the inventory during the cast count as an empty hand, so restoring can
        // still succeed.
        ItemDrop.ItemData right = Expected(inventory, snapshot.Right);
        ItemDrop.ItemData left = Expected(inventory, snapshot.Left);

        if (!snapshot.Hidden || RightItem(player) != null || LeftItem(player) != null)
        {
            // Holster whatever took our place (e.g. fist) so the items can come back.
            ItemDrop.ItemData displaced = RightItem(player);
            if (right != null) player.EquipItem(right);
            if (left != null) player.EquipItem(left);
            // Unequip only if the same item is still in the right hand after re-equipping and it
            // is not the item being restored.
            if (displaced != null && displaced != right && RightItem(player) == displaced)
                player.UnequipItem(displaced);

            // The items were equipped only to be holstered again, so they end up in the hidden
            // slots.
            if (snapshot.Hidden) player.HideHandItems(false, false);
        }

        // Success needs an exact match for both hands, so the caller keeps retrying until the game
        // has applied the equips.
        if (!snapshot.Hidden)
            return RightItem(player) == right && LeftItem(player) == left;

        return RightItem(player) == null && LeftItem(player) == null &&
               HiddenRightItem(player) == right && HiddenLeftItem(player) == left;
    }

    /// <summary>The item still expected in its slot, or none if it has gone from the inventory.</summary>
    private static ItemDrop.ItemData Expected(Inventory inventory, ItemDrop.ItemData item)
    {
        return item != null && inventory.ContainsItem(item) ? item : null;
    }

    private static void Fail(Player player, string reason)
    {
        player.Message(MessageHud.MessageType.Center, reason);
        ValheimBubblePlugin.Log.LogInfo(reason);
    }

    /// <summary>
    /// Hand state from before the swap; Right or Left is null for an empty hand.
    /// </summary>
    private class HandSnapshot
    {
        public ItemDrop.ItemData Right;
        public ItemDrop.ItemData Left;
        public bool Hidden;
    }
}
