/*
 * Shows a countdown for the active SE_Shield status effect and cues its end. Update polls the
 * local player's status effects each frame and caches the shield and its remaining time. For each
 * new shield instance it also caches the first break-sound clip, which UpdateWarning plays once as
 * the time drops to WarningSeconds. When the shield vanishes, Update opens a three-second window
 * in which OnGUI draws a pulsing "Bubble down!" instead of the timer. OnGUI places the label
 * against the status-effect row.
 */
using System.Linq;
using UnityEngine;

namespace ValheimBubble;

/// <summary>
/// Flash gates the "Bubble down!" label, Sound gates the warning clip, Both enables the two and
/// None enables neither.
/// </summary>
public enum ExpiryCue
{
    None,
    Flash,
    Sound,
    Both
}

/// <summary>Live countdown for the protection bubble, drawn under the status-effect row.</summary>
internal class ShieldTimerHud : MonoBehaviour
{
    private const float FlashSeconds = 3f;

    private StatusEffect _shield;
    private float _remaining;
    private bool _warned;
    private AudioClip _cueClip;
    private float _flashUntil;

    private AudioSource _audio;
    private GUIStyle _style;

    private void Awake()
    {
        _audio = gameObject.AddComponent<AudioSource>();
        _audio.playOnAwake = false;
        _audio.spatialBlend = 0f;
    }

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            // Dropping the cache without setting the flash window keeps a missing player from
            // showing as a broken bubble.
            _shield = null;
            return;
        }

        StatusEffect shield = player.GetSEMan().GetStatusEffects().FirstOrDefault(se => se is SE_Shield);
        if (shield != null)
        {
            // The clip lookup walks effect prefabs, so it runs once per new shield instance and
            // not every frame.
            if (shield != _shield)
                _cueClip = FindClip((SE_Shield)shield);

            _shield = shield;
            _remaining = shield.GetRemaningTime();
            UpdateWarning();
        }
        else if (_shield != null)
        {
            // The bubble ended: by timing out, or by absorbing too much damage.
            _shield = null;
            _warned = false;

            ExpiryCue cue = ValheimBubblePlugin.Cue.Value;
            if (cue == ExpiryCue.Flash || cue == ExpiryCue.Both)
                _flashUntil = Time.time + FlashSeconds;
        }
    }

    private void UpdateWarning()
    {
        // Rising back above the threshold re-arms the cue, so a recast bubble warns again near its
        // own end.
        if (_remaining > ValheimBubblePlugin.WarningSeconds.Value)
        {
            _warned = false;
            return;
        }

        if (_warned) return;
        _warned = true;

        ExpiryCue cue = ValheimBubblePlugin.Cue.Value;
        if ((cue == ExpiryCue.Sound || cue == ExpiryCue.Both) && _cueClip != null)
            _audio.PlayOneShot(_cueClip, ValheimBubblePlugin.CueVolume.Value);
    }

    /// <summary>The sound the game plays when the bubble breaks.</summary>
    private static AudioClip FindClip(SE_Shield shield)
    {
        return shield.m_breakEffects.m_effectPrefabs
            .Where(effect => effect.m_prefab != null)
            .SelectMany(effect => effect.m_prefab.GetComponentsInChildren<ZSFX>(true))
            .SelectMany(sfx => sfx.m_audioClips)
            .FirstOrDefault(clip => clip != null);
    }

    private void OnGUI()
    {
        if (!ValheimBubblePlugin.TimerEnabled.Value || Hud.instance == null ||
            Hud.instance.m_userHidden || !Hud.instance.m_rootObject.activeInHierarchy) return;

        string text;
        Color color;
        if (_shield != null)
        {
            // Rounding up shows 0:01 for the last fraction of a second, and 75 seconds reads as
            // 1:15.
            int seconds = Mathf.CeilToInt(Mathf.Max(0f, _remaining));
            text = $"Bubble {seconds / 60}:{seconds % 60:00}";
            // Amber starts at the larger of 10 seconds and WarningSeconds, so with the default of
            // 5 the colour changes at 10.
            color = _remaining <= Mathf.Max(10f, ValheimBubblePlugin.WarningSeconds.Value)
                ? new Color(1f, 0.75f, 0.2f)
                : Color.white;
        }
        else if (Time.time < _flashUntil)
        {
            text = "Bubble down!";
            // PingPong over Time.time * 4 cycles every half second, and the scaling maps it to an
            // alpha between 0.3 and 1.
            color = new Color(1f, 0.25f, 0.25f, Mathf.PingPong(Time.time * 4f, 1f) * 0.7f + 0.3f);
        }
        else
        {
            return;
        }

        // GUI.skin can only be read inside OnGUI, which is why the style is created lazily here.
        // The font size is reapplied on every call so config edits show at once.
        _style ??= new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperRight, fontStyle = FontStyle.Bold };
        _style.fontSize = ValheimBubblePlugin.TimerFontSize.Value;

        Vector2 anchor = StatusBarAnchor();
        // The 300-pixel box ends at the anchor and the text is right-aligned, so the label's right
        // edge lines up with the row, shifted by OffsetX.
        var position = new Rect(anchor.x - 300f + ValheimBubblePlugin.TimerOffsetX.Value,
                                anchor.y + ValheimBubblePlugin.TimerOffsetY.Value,
                                300f, _style.fontSize * 2f);

        // A black copy drawn 2 pixels down and right acts as a drop shadow, and its alpha follows
        // the text so it fades with the flash.
        GUI.color = new Color(0f, 0f, 0f, color.a * 0.8f);
        GUI.Label(new Rect(position.x + 2f, position.y + 2f, position.width, position.height), text, _style);
        GUI.color = color;
        GUI.Label(position, text, _style);
        GUI.color = Color.white;
    }

    /// <summary>Right edge of the status-effect row, in GUI (top-left origin) coordinates.</summary>
    private static Vector2 StatusBarAnchor()
    {
        RectTransform root = Hud.instance.m_statusEffectListRoot;
        if (root == null) return new Vector2(Screen.width - 20f, 20f);

        Canvas canvas = root.GetComponentInParent<Canvas>();
        bool overlay = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay;
        // An overlay canvas needs a null camera for this conversion. Screen y grows upward while
        // GUI y grows downward, so y is flipped: 1000 on a 1080-pixel screen becomes 80.
        Vector2 screen = RectTransformUtility.WorldToScreenPoint(overlay ? null : canvas.worldCamera, root.position);
        return new Vector2(screen.x, Screen.height - screen.y);
    }
}
