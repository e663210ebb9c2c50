/*
 * Exercises the plug-in's low Eitr and fading food warnings against the test engine. Each test
 * sets up the player's foods, staff or maximum Eitr, advances frames through the base class, then
 * checks the HUD messages and the clips played with their volumes. The last test checks the length
 * and loudness of a generated chime.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValheimBubble.Tests;

public class WarningTests : World
{
    private Player.Food Eat(string name, float health, float stamina)
    {
        // Burns 600 s; from 70 s left it fades under 50% within 12 s.
        var food = new Player.Food
        {
            m_item = new ItemDrop.ItemData
            {
                m_shared = { m_name = name, m_food = health, m_foodStamina = stamina, m_foodBurnTime = 600f }
            },
            m_time = 70f
        };
        Player.m_foods.Add(food);
        return food;
    }

    /// <summary>Maximum Eitr from above the two 60 Eitr casts to below them.</summary>
    private void EitrFalls()
    {
        Player.m_maxEitr = 130f;
        // One frame at 130 lets the plug-in see Eitr above the casts before the drop.
        Engine.Frame();
        Player.m_maxEitr = 110f;
        Frames(1f);
    }

    [Fact]
    public void LowEitrWarnsOnceWhenMaximumEitrCanNoLongerHoldTheCasts()
    {
        ValheimBubblePlugin.LowEitrVolume.Value = 0.6f;
        Staff(1, 100f);
        EitrFalls();
        Frames(1f);

        Assert.Equal(new[] { "Low Eitr - eat!" }, Player.m_messages);
        (AudioClip clip, float volume) = Assert.Single(Played);
        Assert.Equal(("ValheimBubbleLowEitr", 0.6f), (clip.name, volume));
    }

    [Fact]
    public void FoodWarnsOnceWhenItFadesUnderWarnAtPercent()
    {
        ValheimBubblePlugin.FoodVolume.Value = 0.7f;
        Eat("Cooked meat", 30f, 0f);
        Frames(12f);

        Assert.Equal(new[] { "Low Health - eat!\nCooked meat is wearing off" }, Player.m_messages);
        (AudioClip clip, float volume) = Assert.Single(Played);
        Assert.Equal(("ValheimBubbleFood", 0.7f), (clip.name, volume));
    }

    [Fact]
    public void LowEitrRearmsOnlyAfterClimbingBackAndNotWhenOffOrWithoutAStaff()
    {
        // No staff is in the inventory yet, so the fall must stay silent.
        EitrFalls();
        Assert.Empty(Player.m_messages);

        Staff(1, 100f);
        ValheimBubblePlugin.LowEitrEnabled.Value = false;
        EitrFalls();
        Assert.Empty(Player.m_messages);

        ValheimBubblePlugin.LowEitrEnabled.Value = true;
        // Re-enabling while Eitr is already low does not warn; a warning needs a climb back first.
        Frames(1f);
        Assert.Empty(Player.m_messages);

        // Each call climbs to 130 before falling, which rearms the warning, so two falls give two
        // messages.
        EitrFalls();
        EitrFalls();
        Assert.Equal(2, Player.m_messages.Count);
    }

    [Fact]
    public void FoodSaysWhatFadesRearmsWhenEatenAgainAndSkipsFoodsWithNeither()
    {
        Player.Food meat = Eat("Cooked meat", 30f, 10f);
        Eat("Honey", 0f, 35f);
        // Mead restores neither health nor stamina, so it produces no message.
        Eat("Mead", 0f, 0f);
        Frames(12f);
        Assert.Equal(new[] { "Low Health & Stamina - eat!\nCooked meat is wearing off", "Low Stamina - eat!\nHoney is wearing off" },
            Player.m_messages);

        // A full timer counts as eaten again and rearms the meat warning, so dropping to 59 s
        // warns a third time.
        meat.m_time = 600f;
        Engine.Frame();
        meat.m_time = 59f;
        Engine.Frame();
        Assert.Equal(3, Player.m_messages.Count);
    }

    [Fact]
    public void ChimeHoldsTwoTonesOf035SecondsAt44100Hz()
    {
        AudioClip clip = Chime.Build("Chime", 523f, 784f);
        var data = new float[clip.samples];
        clip.GetData(data, 0);

        Assert.Equal(44100, clip.frequency);
        // 0.35 s at 44100 Hz is 15435 samples for each tone.
        Assert.Equal(2 * 15435, clip.samples);
        // Both halves peaking above 0.3 shows each tone is audible.
        Assert.True(data.Take(15435).Max() > 0.3f && data.Skip(15435).Max() > 0.3f);
    }
}
