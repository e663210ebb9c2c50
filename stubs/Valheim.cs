// Stand-in for Valheim, the game (assembly_valheim.dll), which cannot be had here: the player, the items,
// the HUD and the input flags that the mod uses, in the global namespace like the game's own types. The host
// sets the public fields (the keys pressed, the items carried, the foods eaten, the menus open).
using System.Collections.Generic;
using UnityEngine;

public class Humanoid : MonoBehaviour
{
    protected ItemDrop.ItemData m_rightItem;
    protected ItemDrop.ItemData m_leftItem;
    protected ItemDrop.ItemData m_hiddenRightItem;
    protected ItemDrop.ItemData m_hiddenLeftItem;
    protected Inventory m_inventory = new Inventory();

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public ItemDrop.ItemData GetRightItem()
    {
        return m_rightItem;
    }

    public ItemDrop.ItemData GetLeftItem()
    {
        return m_leftItem;
    }

    /// <summary>A shield to the left hand, a two-handed weapon to the right with the left emptied, anything else to the right.</summary>
    public void EquipItem(ItemDrop.ItemData item)
    {
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
        {
            m_leftItem = item;
        }
        else
        {
            m_rightItem = item;
            if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon)
                m_leftItem = null;
        }

        // Taking an item in hand brings the hands out of hiding.
        m_hiddenRightItem = null;
        m_hiddenLeftItem = null;
    }

    public void UnequipItem(ItemDrop.ItemData item)
    {
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
    }

    /// <summary>
    /// Both flags are ignored and both hands are always hidden. In Valheim, onlyRightHand leaves
    /// the left item in hand.
    /// </summary>
    public void HideHandItems(bool onlyRightHand, bool animation)
    {
        m_hiddenRightItem = m_rightItem;
        m_hiddenLeftItem = m_leftItem;
        m_rightItem = null;
        m_leftItem = null;
    }
}

public class Player : Humanoid
{
    /// <summary>
    /// A fixed second per attack. In Valheim an attack lasts as long as its animation.
    /// </summary>
    private const float AttackSeconds = 1f;

    public static Player m_localPlayer;

    public float m_eitr;
    public float m_maxEitr;
    public bool m_inDodge;
    public bool m_inMinorAction;
    public bool m_attached;
    public bool m_swimming;
    public bool m_onGround = true;
    public bool m_dead;
    public bool m_inCutscene;
    public bool m_teleporting;
    public readonly List<Food> m_foods = new List<Food>();

    /// <summary>The messages shown to the player, in order: stand-in only.</summary>
    public readonly List<string> m_messages = new List<string>();

    private readonly SEMan m_seman = new SEMan();
    private ItemDrop.ItemData m_attackItem;
    private float m_attackEnd;

    public class Food
    {
        public ItemDrop.ItemData m_item;
        public float m_time;
    }

    /// <summary>Attacks with the item in the right hand for a short while, spending its Eitr.</summary>
    public bool StartAttack(Humanoid target, bool secondaryAttack)
    {
        if (m_rightItem == null) return false;

        m_attackItem = m_rightItem;
        m_attackEnd = Time.time + AttackSeconds;
        m_eitr = Mathf.Max(0f, m_eitr - m_attackItem.m_shared.m_attack.GetAttackEitr(this, m_attackItem));
        return true;
    }

    public bool InAttack()
    {
        return m_attackItem != null;
    }

    public bool InDodge()
    {
        return m_inDodge;
    }

    public bool InMinorAction()
    {
        return m_inMinorAction;
    }

    public bool IsAttached()
    {
        return m_attached;
    }

    public bool IsSwimming()
    {
        return m_swimming;
    }

    public bool IsOnGround()
    {
        return m_onGround;
    }

    public bool IsDead()
    {
        return m_dead;
    }

    public bool InCutscene()
    {
        return m_inCutscene;
    }

    public bool IsTeleporting()
    {
        return m_teleporting;
    }

    public float GetEitr()
    {
        return m_eitr;
    }

    public float GetMaxEitr()
    {
        return m_maxEitr;
    }

    public bool HaveEitr(float amount)
    {
        return m_eitr >= amount;
    }

    public void Message(MessageHud.MessageType type, string msg)
    {
        m_messages.Add(msg);
        System.Console.WriteLine($"[Message] {msg}");
    }

    public List<Food> GetFoods()
    {
        return m_foods;
    }

    public SEMan GetSEMan()
    {
        return m_seman;
    }

    /// <summary>Status effects count down and foods burn down, each dropping off when spent; a finished attack casts its status effect.</summary>
    private void Update()
    {
        List<StatusEffect> effects = m_seman.GetStatusEffects();
        foreach (StatusEffect effect in effects)
            effect.m_time += Time.deltaTime;
        effects.RemoveAll(effect => effect.GetRemaningTime() <= 0f);

        foreach (Food food in m_foods)
            food.m_time -= Time.deltaTime;
        m_foods.RemoveAll(food => food.m_time <= 0f);

        if (m_attackItem == null || Time.time < m_attackEnd) return;

        StatusEffect cast = m_attackItem.m_shared.m_attackStatusEffect;
        m_attackItem = null;
        if (cast == null) return;

        cast.m_time = 0f;
        if (!effects.Contains(cast)) effects.Add(cast);
    }
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public float m_durability;
        public int m_quality = 1;

        public enum ItemType
        {
            OneHandedWeapon,
            Shield,
            TwoHandedWeapon
        }

        public class SharedData
        {
            public string m_name;
            public ItemType m_itemType;
            public bool m_useDurability;
            public Attack m_attack = new Attack();
            public float m_food;
            public float m_foodStamina;
            public float m_foodBurnTime;
            public StatusEffect m_attackStatusEffect;
        }
    }
}

public class Attack
{
    public float m_attackEitr;

    public float GetAttackEitr(Humanoid character, ItemDrop.ItemData weapon)
    {
        return m_attackEitr;
    }
}

public class Inventory
{
    public readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    public bool ContainsItem(ItemDrop.ItemData item)
    {
        return m_inventory.Contains(item);
    }
}

public class StatusEffect
{
    public float m_ttl;
    public float m_time;

    public float GetRemaningTime()
    {
        return m_ttl - m_time;
    }
}

public class SE_Shield : StatusEffect
{
    public EffectList m_breakEffects = new EffectList();
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public class EffectData
    {
        public GameObject m_prefab;
    }
}

public class ZSFX : MonoBehaviour
{
    public AudioClip[] m_audioClips = new AudioClip[0];
}

public class SEMan
{
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public List<StatusEffect> GetStatusEffects()
    {
        return m_statusEffects;
    }
}

public static class ZInput
{
    /// <summary>The keys pressed this frame, and the keys held down.</summary>
    public static readonly HashSet<KeyCode> m_keysDown = new HashSet<KeyCode>();
    public static readonly HashSet<KeyCode> m_keysHeld = new HashSet<KeyCode>();

    public static bool GetKeyDown(KeyCode key, bool logWarning)
    {
        return m_keysDown.Contains(key);
    }

    public static bool GetKey(KeyCode key, bool logWarning)
    {
        return m_keysHeld.Contains(key);
    }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;

    public bool m_focused;

    public bool HasFocus()
    {
        return m_focused;
    }
}

public static class Console
{
    public static bool m_visible;

    public static bool IsVisible()
    {
        return m_visible;
    }
}

public static class TextInput
{
    public static bool m_visible;

    public static bool IsVisible()
    {
        return m_visible;
    }
}

public static class StoreGui
{
    public static bool m_visible;

    public static bool IsVisible()
    {
        return m_visible;
    }
}

public static class InventoryGui
{
    public static bool m_visible;

    public static bool IsVisible()
    {
        return m_visible;
    }
}

public static class Menu
{
    public static bool m_visible;

    public static bool IsVisible()
    {
        return m_visible;
    }
}

public static class Minimap
{
    public static bool m_open;

    public static bool IsOpen()
    {
        return m_open;
    }
}

public class MessageHud
{
    public enum MessageType
    {
        Center
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public bool m_userHidden;
    public GameObject m_rootObject;
    public RectTransform m_statusEffectListRoot;

    /// <summary>How often the Eitr bar flashed empty: stand-in only.</summary>
    public int m_eitrBarFlashes;

    public void EitrBarEmptyFlash()
    {
        m_eitrBarFlashes++;
        System.Console.WriteLine("[HUD] The Eitr bar flashes empty");
    }
}
