/*
 * Checks the four launchers: Balloon, BounceDecal, FireworkBox and MorphBox. Each test adds
 * entities with their map values as key=value text, puts the player at a point with a speed, and
 * runs frames of one sixtieth of a second. It then asserts the player's speed and dashes, the
 * flags, how often a sound played, and the entity's animation or position. Frame counts decide
 * each case, so a change in an entity's timing shows up here first.
 */
using Celeste.Mod.dravevik;
using Microsoft.Xna.Framework;

public class BoxTests : HostTest
{
    [Fact]
    public void BalloonLaunchesFromAboveThenSnapsBackToItsSpawn()
    {
        var balloon = Add("dravevik/Balloon", 100, 100, "strength=300 knockback=0.1");
        Place(100, 60, 50, 200);
        Run(5);
        AssertSpeed(60, -300);
        Assert.Equal(1, Player.Dashes);
        Assert.Equal(1, Played("event:/lannemex/Balloon"));
        Assert.NotEqual(new Vector2(100, 100), balloon.Position);
        // 130 more frames, about 2.2 s, bring the balloon back exactly to its spawn, undoing its
        // knockback drift.
        Run(130);
        Assert.Equal(new Vector2(100, 100), balloon.Position);
    }

    [Fact]
    public void BalloonTouchedFromTheSideWobblesWithoutLaunchOnceEvery02Seconds()
    {
        var balloon = Add("dravevik/Balloon", 200, 100, "strength=300 knockback=0.1 pink=true");
        Place(195, 92);
        // 30 frames are half a second. At one touch sound per 0.2 s it plays at 0, 0.2 and 0.4 s,
        // hence 3 plays.
        Run(30);
        Assert.Equal(Vector2.Zero, Player.Speed);
        Assert.Equal(0, Player.Dashes);
        Assert.Equal(3, Played("event:/lannemex/PinkBalloon"));
        Assert.NotEqual(new Vector2(200, 100), balloon.Position);
    }

    [Fact]
    public void BounceDecalLaunchesAwayFromItsCentreAndPlaysHitThenIdle()
    {
        var decal = Add("dravevik/BounceDecal", 300, 100, Decal + " flag=bounced knockback=1 knockbackSpeed=2.5");
        // The player starts below the decal's centre and rises into it, so "away from the centre"
        // means down, at the strength of 250.
        Place(300, 118, 0, -120);
        Run(2);
        AssertSpeed(0, 250);
        Assert.True(Level.Session.GetFlag("bounced"));
        Assert.Equal(1, Played("event:/lannemex/Bounce"));
        Assert.Equal("hit", Animation(decal));
        // hit runs at frameDelay 0.1, and 20 frames later it has gone back to idle, while the
        // knockback has moved the decal.
        Run(20);
        Assert.NotEqual(new Vector2(300, 100), decal.Position);
        Assert.Equal("idle", Animation(decal));
    }

    [Fact]
    public void BounceDecalTogglesItsFlagOnEachTouchAndWithDestroyWorksOnce()
    {
        var decal = Add("dravevik/BounceDecal", 300, 100, Decal + " flag=a");
        var once = Add("dravevik/BounceDecal", 500, 100, Decal + " flag=b destroy=true");
        // A weak bounce out of a big hitbox takes several frames: still one touch.
        Add("dravevik/BounceDecal", 700, 100, Decal.Replace("250 sizeX=16 sizeY=16", "60 sizeX=16 sizeY=64") + " flag=c");
        // In the first pass each touch sets its decal's flag, and in the second it clears it.
        // Decal b, with destroy, keeps its flag and no longer bounces in the second pass, so the
        // speed stays at the -120 it was placed with.
        foreach (bool expected in new[] { true, false })
        {
            Place(700, 140, 0, -120);
            Run(4);
            Assert.Equal(expected, Level.Session.GetFlag("c"));
            Run(30);
            Place(300, 118, 0, -120);
            Run(2);
            Assert.Equal(expected, Level.Session.GetFlag("a"));
            Place(500, 118, 0, -120);
            Run(2);
            Assert.True(Level.Session.GetFlag("b"));
            Assert.Equal(expected ? 250 : -120, Player.Speed.Y);
            Run(30);
        }
        Assert.Equal("idle", Animation(decal));
        Assert.Equal("hit", Animation(once));
    }

    /// <summary>
    /// The toggle test's Replace looks for the exact text "250 sizeX=16 sizeY=16", so that part
    /// must keep its order.
    /// </summary>
    const string Decal = "strength=250 sizeX=16 sizeY=16 offsetX=-8 offsetY=-8 sound=event:/lannemex/Bounce frameDelay=0.1 "
        + "idleSprite=lannemex/bounce/idle hitSprite=lannemex/bounce/hit";

    [Fact]
    public void FireworkBoxLaunchesUpThenFiresAgainOnlyAfterReappearing()
    {
        var box = Add("dravevik/FireworkBox", 400, 100, "strength=200 cooldown=0.5");
        Place(400, 88, 0, 60);
        Run(5);
        AssertSpeed(0, -240);
        Assert.Equal(1, Player.Dashes);
        Assert.Equal("explode", Animation(box));
        // The player rises into the box while it is still exploding, so it does not fire and the
        // speed stays at the -100 given.
        Place(410, 124, 0, -100);
        Run(10);
        AssertSpeed(0, -100);
        // After 5+10+35 frames, about 0.83 s, the box is reappearing, and 20 frames later it is
        // idle. The next launch points down at 200 because the player is below it.
        Run(35);
        Assert.Equal("reappear", Animation(box));
        Run(20);
        Assert.Equal("idle", Animation(box));
        Place(410, 124, 0, -100);
        Run(2);
        Assert.Equal(200, Player.Speed.Length(), 3);
        Assert.True(Player.Speed.Y > 0);
        Assert.Equal(2, Played("event:/lannemex/FireworkBox"));
    }

    [Fact]
    public void FireworkBoxWithNoCooldownFiresAgainOnceBackToIdle()
    {
        var box = Add("dravevik/FireworkBox", 400, 100, "strength=200");
        Place(400, 88, 0, 60);
        Run(5);
        // Without a cooldown, the box is already reappearing after the 5 frames of the launch.
        Assert.Equal("reappear", Animation(box));
        Run(20);
        Assert.Equal("idle", Animation(box));
        Place(400, 88, 0, 60);
        Run(5);
        Assert.Equal(2, Played("event:/lannemex/FireworkBox"));
    }

    [Fact]
    public void MorphBoxLaunchesAtStrengthsABCThenAAgain()
    {
        var box = Add("dravevik/MorphBox", 500, 100, "strengthA=100 strengthB=200 strengthC=300 soundA=a soundB=b soundC=c");
        // Each touch moves the box to its next phase, cycling A, B, C and back to A. 70 frames let
        // each launch finish before the next placement, so sound a plays twice and c once.
        foreach (var (strength, phase) in new[] { (100, "A"), (200, "B"), (300, "C"), (100, "A") })
        {
            Place(501, 127, 0, -60);
            Run(70);
            Assert.Equal(strength, Player.Speed.Length(), 3);
            Assert.Equal(1, Player.Dashes);
            Assert.Equal("morph" + phase, Animation(box));
        }
        Assert.Equal(2, Played("a"));
        Assert.Equal(1, Played("c"));
        // A weak launch from deep inside takes several frames to leave the box: still one touch.
        var weak = Add("dravevik/MorphBox", 700, 100, "strengthA=30 strengthB=200 strengthC=300 soundA=d soundB=e soundC=f");
        Place(701, 112, 0, -60);
        Run(70);
        Assert.Equal(30, Player.Speed.Length(), 3);
        Assert.Equal("morphA", Animation(weak));
    }
}
