using System.Globalization;
using Celeste;
using Celeste.Mod;
using ExtendedVariants;
using Microsoft.Xna.Framework;
using Monocle;

// The host's state is static (the module, the imports, the time rate, input, GFX): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the host's part as the example does: the mod's graphics, the ExtendedVariantMode replacement,
/// then the mod loaded from its everest.yaml; each test gets its own Level with a Player.
/// </summary>
public abstract class HostTest
{
    protected readonly Level Level = new();
    protected readonly Player Player = new(Vector2.Zero);
    private readonly StringWriter output = new();

    protected HostTest()
    {
        string modDirectory = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(modDirectory, "everest.yaml")))
            modDirectory = Path.GetDirectoryName(modDirectory.TrimEnd('/'));
        Console.SetOut(output);
        Engine.TimeRate = 1;
        Input.Jump.Pressed = false;
        Input.MoveX = 0;
        GFX.Load(modDirectory);
        Everest.Register(new ExtendedVariantsModule());
        Everest.LoadMod(modDirectory);
        Level.Add(Player);
    }

    /// <summary>An entity of the map, with attributes written as in the level script: "key=value ...".</summary>
    protected Entity Add(string name, float x, float y, string values = "") => Level.Load(new EntityData
    {
        Name = name,
        ID = Level.Room.Count + 1,
        Position = new Vector2(x, y),
        Values = values.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => v.Split('=')).ToDictionary(kv => kv[0], kv => kv[1]),
    });

    protected Backdrop AddBackdrop(string tags)
    {
        var backdrop = new Backdrop { Tags = tags.Split(' ').ToHashSet() };
        Level.Foreground.Backdrops.Add(backdrop);
        return backdrop;
    }

    protected void Place(float x, float y, float speedX = 0, float speedY = 0)
    {
        Player.Position = new Vector2(x, y);
        Player.Speed = new Vector2(speedX, speedY);
        Player.Dashes = 0;
    }

    protected void Run(int frames)
    {
        for (; frames > 0; frames--)
            Level.Update();
    }

    protected void Jump()
    {
        Input.Jump.Pressed = true;
        Run(1);
    }

    protected void AssertSpeed(float x, float y)
    {
        Assert.Equal(x, Player.Speed.X, 2);
        Assert.Equal(y, Player.Speed.Y, 2);
    }

    protected int Played(string sound) => output.ToString().Split('\n').Count(line => line.Trim() == "sound " + sound);

    protected static string Animation(Entity entity) => entity.Components.OfType<Sprite>().Single().CurrentAnimationID;

    protected static float Rotation(Entity entity) => entity.Components.OfType<Sprite>().Single().Rotation;
}
