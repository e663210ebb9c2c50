/*
 * Watches the local player's active foods every frame and, once per food, chimes with a center
 * message when a food that gives health or stamina fades past the configured percent. A dictionary
 * keyed by each Food holds whether that food was last seen above the threshold. Crossing from
 * above to at or below fires the warning, and climbing back above re-arms it. Foods the player no
 * longer has are pruned each frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValheimBubble;

/// <summary>
/// Chimes when a health or stamina food buff has worn down too far.
/// </summary>
internal class FoodWarning : MonoBehaviour
{
    private readonly Dictionary<Player.Food, bool> _armed = new Dictionary<Player.Food, bool>();

    private AudioSource _audio;
    private AudioClip _chime;

    private void Awake()
    {
        _audio = Chime.AddSource(gameObject);
        _chime = Chime.Build("ValheimBubbleFood", 523f, 784f);
    }

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (!ValheimBubblePlugin.FoodEnabled.Value || player == null || player.IsDead())
        {
            // Clearing here means foods are seeded again, without a warning, when the feature is
            // re-enabled or the player respawns.
            _armed.Clear();
            return;
        }

        List<Player.Food> foods = player.GetFoods();
        foreach (Player.Food food in _armed.Keys.Where(food => !foods.Contains(food)).ToList())
            _armed.Remove(food);

        float warnAt = ValheimBubblePlugin.FoodWarnPercent.Value / 100f;
        foreach (Player.Food food in foods)
        {
            ItemDrop.ItemData.SharedData item = food.m_item.m_shared;
            if (item.m_food <= 0f && item.m_foodStamina <= 0f) continue;

            bool fresh = Strength(food) > warnAt;
            // A food seen for the first time only records its state, so one that is already low at
            // that moment stays silent.
            if (!_armed.TryGetValue(food, out bool wasFresh) || fresh)
            {
                _armed[food] = fresh;
            }
            else if (wasFresh)
            {
                _armed[food] = false;
                Warn(player, food);
            }
        }
    }

    /// <summary>1 right after eating, 0 when spent. A food does not worsen the instant it starts to burn.</summary>
    private static float Strength(Player.Food food)
    {
        float burn = food.m_item.m_shared.m_foodBurnTime;
        // The power curve keeps strength high for most of the burn. With WarnAtPercent 50,
        // strength reaches 0.5 when the ratio is about 0.1, since 0.1 raised to 0.3 is roughly
        // 0.5. A zero burn time reads as full strength and never warns.
        return burn > 0f ? Mathf.Pow(Mathf.Clamp01(food.m_time / burn), 0.3f) : 1f;
    }

    private void Warn(Player player, Player.Food food)
    {
        ItemDrop.ItemData.SharedData item = food.m_item.m_shared;
        string needed = item.m_food > 0f && item.m_foodStamina > 0f ? "Health & Stamina" :
            item.m_food > 0f ? "Health" : "Stamina";

        player.Message(MessageHud.MessageType.Center, "Low " + needed + " - eat!\n" + item.m_name + " is wearing off");
        _audio.PlayOneShot(_chime, ValheimBubblePlugin.FoodVolume.Value);
    }
}
