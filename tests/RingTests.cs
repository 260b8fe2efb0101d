/*
 * Checks the PuffleO rings and the EndRing: collecting, the session's list of collected ring ids,
 * the ring backdrops that show progress, and the end ring's hold.
 */
using Celeste.Mod.dravevik;
using Microsoft.Xna.Framework;

public class RingTests : HostTest
{
    [Fact]
    public void PuffleOIsCountedOnceAndComesBackAsAGhostAfterAReload()
    {
        var ring = Add("dravevik/PuffleO", 600, 100);
        Place(585, 104, 300, 0);
        Run(10);
        Assert.Equal(new[] { 1 }, dravevikModule.Session.collectedRings);
        Assert.Equal("collect", Animation(ring));
        // After the reload, the collected ring comes back as a ghost. Touching it plays no second
        // coin sound and adds nothing to the list.
        Level.Reload();
        Place(585, 104, 300, 0);
        Run(10);
        Assert.Equal("ghost", Animation(Level.Entities.Last()));
        Assert.Equal(new[] { 1 }, dravevikModule.Session.collectedRings);
        Assert.Equal(1, Played("event:/lannemex/Coin"));
    }

    [Fact]
    public void EndRingHoldsThePlayerThenSetsItsFlagsAndEmptiesTheRings()
    {
        var quarters = new[] { AddBackdrop("lannemexRing lannemexRing0 lannemexRing1 lannemexRing2 lannemexRing3"),
            AddBackdrop("lannemexRing lannemexRing4"), AddBackdrop("lannemexRing lannemexRing12") };
        foreach (int x in new[] { 600, 620, 640 })
            Add("dravevik/PuffleO", x, 100);
        var end = Add("dravevik/EndRing", 760, 100, "flag=done puffleOFlag=all roomPuffleOs=3 box=true");
        // One frame in, with none of the three rings collected, only the backdrop tagged
        // lannemexRing0 shows. Once all three are in, only the one tagged lannemexRing12 shows and
        // puffleOFlag is set.
        Run(1);
        Assert.Equal(new[] { 1f, 0f, 0f }, quarters.Select(b => b.FadeAlphaMultiplier));
        Place(585, 104, 300, 0);
        Run(15);
        Assert.True(Level.Session.GetFlag("all"));
        Assert.Equal(new[] { 0f, 0f, 1f }, quarters.Select(b => b.FadeAlphaMultiplier));

        Place(760, 80, 0, 100);
        // Dropped onto an end ring with box, the player is hidden and held at (760,118) while
        // collectBox plays, and done is not yet set.
        Run(12);
        Assert.False(Player.Visible);
        Assert.Equal(new Vector2(760, 118), Player.Position);
        Assert.Equal("collectBox", Animation(end));
        Assert.False(Level.Session.GetFlag("done"));
        int held = 0;
        // Counts frames until the player reappears: about 70, or 1.17 s, with a little slack. The
        // player then stands at (760,102), done is set and the collected list is emptied.
        for (; !Player.Visible; held++)
            Run(1);
        Assert.InRange(held, 68, 72);
        Assert.Equal(new Vector2(760, 102), Player.Position);
        Assert.True(Level.Session.GetFlag("done"));
        Assert.Empty(dravevikModule.Session.collectedRings);
    }

    [Fact]
    public void EndRingSetsItsRingFlagOnlyWhenEveryRingIsCollected()
    {
        var eighths = new[] { AddBackdrop("lannemexRing lannemexRing4 lannemexRing5 lannemexRing6 lannemexRing7"),
            AddBackdrop("lannemexRing lannemexRing8") };
        Add("dravevik/PuffleO", 600, 100);
        Add("dravevik/PuffleO", 620, 100);
        // Only two rings are added to a room said to have three. The flag stays unset and the
        // backdrop tagged lannemexRing8 is the one shown.
        Add("dravevik/EndRing", 760, 100, "puffleOFlag=all roomPuffleOs=3");
        Place(585, 104, 300, 0);
        Run(30);
        Assert.False(Level.Session.GetFlag("all"));
        Assert.Equal(new[] { 0f, 1f }, eighths.Select(b => b.FadeAlphaMultiplier));
    }
}
