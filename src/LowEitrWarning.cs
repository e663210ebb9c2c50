using UnityEngine;

namespace ValheimBubble;

/// <summary>
/// Chimes when the Eitr food has worn off far enough that maximum Eitr can
/// no longer cast the next bubbles.
/// </summary>
internal class LowEitrWarning : MonoBehaviour
{
    private const string Message = "Low Eitr - eat!";

    private AudioSource _audio;
    private AudioClip _chime;

    // Fires when maximum Eitr falls below the cast cost, and re-arms once it
    // climbs back above - not while it lingers below.
    private bool _armed;

    private void Awake()
    {
        _audio = Chime.AddSource(gameObject);
        _chime = Chime.Build("ValheimBubbleLowEitr", 988f, 740f);
    }

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (!ValheimBubblePlugin.LowEitrEnabled.Value || player == null || player.IsDead())
        {
            _armed = false;
            return;
        }

        // Same staff choice as the cast, so the cost matches what the key would spend.
        ItemDrop.ItemData staff = BubbleCycle.BestStaff(player);
        if (staff == null) return;

        float cost = staff.m_shared.m_attack.GetAttackEitr(player, staff);
        // With no staff or no cost, the arm state is left unchanged.
        if (cost <= 0f) return;

        // For example, a cost of 30 with CastsLeft 2 warns once maximum Eitr falls below 60.
        // Current Eitr is not checked.
        float needed = cost * ValheimBubblePlugin.LowEitrCasts.Value;
        if (player.GetMaxEitr() >= needed)
        {
            _armed = true;
            return;
        }

        // Starts unarmed, so being below the level on load never chimes. Maximum Eitr must reach
        // the level once first.
        if (!_armed) return;

        _armed = false;
        player.Message(MessageHud.MessageType.Center, Message);
        _audio.PlayOneShot(_chime, ValheimBubblePlugin.LowEitrVolume.Value);
    }
}
