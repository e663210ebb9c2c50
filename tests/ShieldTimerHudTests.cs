/*
 * Puts the bubble status effect straight into the player's list without casting a staff, runs
 * frames and reads the latest HUD label and the sounds played. Each test sets the bubble's length
 * and steps time to check the countdown, its colour, the warning chime and the flash after the
 * bubble ends.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValheimBubble.Tests;

public class ShieldTimerHudTests : World
{
    private void PutOnBubble(float seconds)
    {
        // Player.Update drops the effect once its elapsed time reaches this length.
        Bubble.m_ttl = seconds;
        Player.GetSEMan().GetStatusEffects().Add(Bubble);
    }

    [Fact]
    public void CountsDownChimesBeforeTheEndAndFlashesAfterIt()
    {
        ValheimBubblePlugin.CueVolume.Value = 0.8f;
        PutOnBubble(20f);
        Engine.Frame();
        Assert.Equal("Bubble 0:20", Label);
        Assert.Equal(Color.white, GUI.labels.Last().color);

        Frames(10.5f);
        Assert.Equal("Bubble 0:10", Label);
        Assert.NotEqual(Color.white, GUI.labels.Last().color);
        Assert.Empty(Played);

        // The five-second warning chime plays the break clip once, at the configured volume.
        Frames(5f);
        Assert.Equal("Bubble 0:05", Label);
        Assert.Equal((BreakClip, 0.8f), Assert.Single(Played));

        Frames(5f);
        Assert.Equal("Bubble down!", Label);
        Assert.Single(Played);

        // Three seconds after the end the flash has cleared.
        Frames(3f);
        Assert.Null(Label);
    }

    [Theory]
    [InlineData(ExpiryCue.None, false, false)]
    [InlineData(ExpiryCue.Flash, false, true)]
    [InlineData(ExpiryCue.Sound, true, false)]
    public void ExpiryCueDoesOnlyItsPart(ExpiryCue cue, bool sound, bool flash)
    {
        ValheimBubblePlugin.Cue.Value = cue;
        PutOnBubble(10f);
        Frames(10.5f);

        Assert.Equal(sound, Played.Any());
        Assert.Equal(flash, Label == "Bubble down!");
    }

    [Fact]
    public void ABubbleThatBreaksEarlyFlashes()
    {
        PutOnBubble(60f);
        Frames(1f);
        // Emptying the list ends the bubble early: it flashes, but no chime plays.
        Player.GetSEMan().GetStatusEffects().Clear();
        Engine.Frame();

        Assert.Equal("Bubble down!", Label);
        Assert.Empty(Played);
    }

    [Fact]
    public void NoLabelWhenTheTimerIsOffOrTheHudHidden()
    {
        PutOnBubble(60f);
        ValheimBubblePlugin.TimerEnabled.Value = false;
        Engine.Frame();
        Assert.Null(Label);

        ValheimBubblePlugin.TimerEnabled.Value = true;
        Hud.instance.m_userHidden = true;
        Engine.Frame();
        Assert.Null(Label);

        Hud.instance.m_userHidden = false;
        // An inactive HUD root hides the label as well.
        Hud.instance.m_rootObject.activeInHierarchy = false;
        Engine.Frame();
        Assert.Null(Label);

        Hud.instance.m_rootObject.activeInHierarchy = true;
        Engine.Frame();
        Assert.NotNull(Label);
    }
}
