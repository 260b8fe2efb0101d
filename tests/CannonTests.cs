/*
 * Checks the PlayerCannon types Blue, Green, Red, Purple, Checkpoint and TimeWarp. For every test
 * the constructor adds a plain foreground backdrop and one tagged lannemexTimeWarp, whose alpha
 * shows the warp overlay. The player is driven into a cannon and frames run. The tests then read
 * whether the player is hidden while held, the launch speed, the cannon's animation, rotation or
 * position, and the three variants with Engine.TimeRate. As the asserted speeds show, angle 0
 * fires up and 90 fires right.
 */
using ExtendedVariants;
using Microsoft.Xna.Framework;
using Monocle;

public class CannonTests : HostTest
{
    private readonly Celeste.Backdrop first, warp;

    public CannonTests()
    {
        first = AddBackdrop("first");
        warp = AddBackdrop("lannemexTimeWarp");
    }

    [Fact]
    public void BlueCannonHoldsThePlayerThenFiresByItself()
    {
        var cannon = Add("dravevik/PlayerCannon", 900, 100, "type=Blue angle=90 strength=300");
        Place(880, 106, 120, 0);
        // After four frames the player is hidden inside. Four more, and the Blue cannon has fired
        // by itself at 90 degrees, to the right at 300.
        Run(4);
        Assert.False(Player.Visible);
        Assert.Equal("full", Animation(cannon));
        Run(4);
        Assert.True(Player.Visible);
        AssertSpeed(300, 0);
        Assert.Equal(1, Player.Dashes);
        Assert.Equal("shoot", Animation(cannon));
    }

    [Fact]
    public void GreenCannonMovesOutAndBackAndFiresOnlyOnJump()
    {
        var cannon = Add("dravevik/PlayerCannon", 1000, 100, "type=Green angle=0 strength=250 moveY=-20 moveTime=2");
        Place(980, 106, 120, 0);
        // 90 frames are 1.5 s of the 2 s moveTime. The cannon has moved up, and the player is held
        // 6 pixels below its position.
        Run(90);
        Assert.False(Player.Visible);
        Assert.True(cannon.Position.Y < 100);
        Assert.True(Vector2.Distance(cannon.Position + new Vector2(0, 6), Player.Position) < 1);
        Jump();
        AssertSpeed(0, -250);
        Run(60);
        Assert.Equal(new Vector2(1000, 100), cannon.Position);
    }

    [Theory]
    [InlineData(1, -250)]
    [InlineData(4, 250)]
    public void GreenCannonTurnsByQuarterTurnsAndReversesAfterItsTurns(int turns, float speedY)
    {
        Add("dravevik/PlayerCannon", 1000, 100, $"type=Green angle=0 strength=250 turns={turns} startClockwise=true rotationSpeed=3.14");
        Place(980, 106, 120, 0);
        Run(110);
        Jump();
        AssertSpeed(0, speedY);
    }

    [Theory]
    [InlineData("Red", -1, 1f, 1.5708f)]
    [InlineData("Purple", 1, 1f, 1.5708f)]
    [InlineData("Checkpoint", -1, -1f, -1f)]
    public void TurningCannonsAimWhileHeldAndRedAndPurpleSnapToARightAngle(string type, int moveX, float angle, float rotation)
    {
        var cannon = Add("dravevik/PlayerCannon", 1100, 100, $"type={type} angle=0 strength=250 rotationSpeed=2");
        Place(1080, 106, 120, 0);
        Celeste.Input.MoveX = moveX;
        Run(33);
        Jump();
        // Atan2(X, -Y) gives the launch angle in radians, clockwise from straight up, compared to
        // one decimal. Red turns clockwise on MoveX -1 and Purple on 1, and both read a rotation
        // of pi/2. Checkpoint turns the other way and keeps -1.
        Assert.Equal(angle, MathF.Atan2(Player.Speed.X, -Player.Speed.Y), 1);
        Assert.Equal(rotation, Rotation(cannon), 3);
    }

    [Fact]
    public void TimeWarpCannonSlowsTheGameUntilItsTimeRunsOutThenRestoresTheVariants()
    {
        Add("dravevik/PlayerCannon", 1400, 100, "type=TimeWarp angle=90 strength=200 timeWarpSec=10");
        Assert.Equal(0, warp.Color.A);
        Assert.Equal(255, first.Color.A);
        Place(1380, 106, 120, 0);
        Run(10);
        Jump();
        Run(30);
        // Mid-warp the overlay is at half of 255.
        Assert.InRange(warp.Color.A, 127, 128);
        // After 10+30+550 frames, about 9.8 s, the warp still holds; 30 frames later, about 10.3
        // s, it is over. So timeWarpSec counts in unscaled frames: at TimeRate 0.2 the scaled time
        // would still be far short of 10 s.
        Run(550);
        Assert.Equal(new[] { 5f, 5f, 0.2f }, Variants());
        Assert.Equal(0.2f, Engine.TimeRate);
        Run(30);
        Assert.Equal(new[] { 1f, 1f, 1f }, Variants());
        Assert.Equal(1f, Engine.TimeRate);
        // 40 frames are enough for the overlay to fade out fully.
        Run(40);
        Assert.Equal(0, warp.Color.A);
    }

    [Fact]
    public void TimeWarpEndsEarlyWhenThePlayerReachesAnotherCannon()
    {
        // In a room with no foreground backdrop, so no overlay to show or hide.
        Level.Foreground.Backdrops.Clear();
        Add("dravevik/PlayerCannon", 1400, 100, "type=TimeWarp angle=90 strength=200 timeWarpSec=10");
        Add("dravevik/PlayerCannon", 1480, 100, "type=Blue angle=0 strength=300");
        Place(1380, 106, 120, 0);
        Run(10);
        Jump();
        // 200 frames, about 3.3 s, are far short of the 10 s warp. Reaching the Blue cannon is
        // what restored the variants.
        Run(200);
        Assert.Equal(new[] { 1f, 1f, 1f }, Variants());
        Assert.Equal(1f, Engine.TimeRate);
    }

    private static float[] Variants() =>
        new[] { "SpeedX", "AirFriction", "GameSpeed" }.Select(v => ExtendedVariantInterop.Values[v]).ToArray();
}
