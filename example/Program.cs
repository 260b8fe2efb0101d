// Example host: does the host's part on the stand-in from stubs/. It loads the mod's graphics, registers
// the ExtendedVariantMode replacement and then the mod from its everest.yaml, as the loader would,
// and runs a level script: backdrop, entity, player, frames, jump, movex, reload (see README.md).
using System.Collections;
using System.Globalization;
using Celeste;
using Celeste.Mod;
using ExtendedVariants;
using Microsoft.Xna.Framework;
using Monocle;

// Reads the level script named by the one argument and runs it line by line against a single Level
// holding one Player, which every command shares. Text after # is dropped and the rest is split on
// spaces, so extra spaces and blank or comment-only lines do no harm; the first word picks the
// command. A line that fails in any way is reported with its 1-based number and skipped, and the
// script goes on. Only frames advances time; after its updates, Print renders the room and lists
// the player, flags, the mod's session fields, the entities built from map data and the foreground
// backdrops. The culture is set to invariant first, so float.Parse and the printed numbers always
// use a dot.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
if (args.Length != 1)
{
    Console.WriteLine("usage: dotnet run --project example -- LEVEL_SCRIPT");
    return 2;
}
string modDirectory = AppContext.BaseDirectory;
// BaseDirectory ends with a separator, and GetDirectoryName of a path with a trailing slash only
// drops the slash; trimming it first makes each step go up one real folder.
while (!File.Exists(Path.Combine(modDirectory, "everest.yaml")))
    modDirectory = Path.GetDirectoryName(modDirectory.TrimEnd('/'));

GFX.Load(modDirectory);
Everest.Register(new ExtendedVariantsModule());
EverestModule mod = Everest.LoadMod(modDirectory);
var level = new Level();
var player = new Player(Vector2.Zero);
level.Add(player);

string[] lines = File.ReadAllLines(args[0]);
for (int n = 1; n <= lines.Length; n++)
{
    string[] words = lines[n - 1].Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    // A missing word (IndexOutOfRangeException), a bad number (FormatException) or a duplicate key
    // all land in the catch below.
    try
    {
        switch (words[0])
        {
            case "backdrop" when words.Length > 1:
                level.Foreground.Backdrops.Add(new Backdrop { Tags = words[1..].ToHashSet() });
                break;
            case "entity":
                // IDs count up from 1 with the room: the first entity loaded into an empty room
                // gets 1. Each word after the position is split at its first '=' only, so a value
                // may itself hold '='. A word with no '=' throws, and so does a key given twice.
                level.Load(new EntityData
                {
                    Name = words[1],
                    ID = level.Room.Count + 1,
                    Position = new Vector2(float.Parse(words[2]), float.Parse(words[3])),
                    Values = words[4..].Select(w => w.Split('=', 2)).ToDictionary(kv => kv[0], kv => kv[1]),
                });
                break;
            case "player":
                // Placed as if it had used its dash to get there.
                player.Position = new Vector2(float.Parse(words[1]), float.Parse(words[2]));
                // A fourth word without a fifth throws, so speed needs both of its parts.
                player.Speed = words.Length > 3 ? new Vector2(float.Parse(words[3]), float.Parse(words[4])) : Vector2.Zero;
                player.Dashes = 0;
                break;
            case "frames":
                // A count of 0 or less runs no update but still prints.
                for (int i = int.Parse(words[1]); i > 0; i--)
                    level.Update();
                Print();
                break;
            case "jump":
                Input.Jump.Pressed = true;
                break;
            // Any other value, or no value at all, makes the line fail.
            case "movex" when words[1] is "-1" or "0" or "1":
                Input.MoveX = int.Parse(words[1]);
                break;
            case "reload":
                level.Reload();
                Console.WriteLine("room reloaded");
                break;
            default:
                throw new FormatException("unknown or incomplete line");
        }
    }
    catch (Exception e)
    {
        Console.WriteLine($"line {n} skipped ({lines[n - 1].Trim()}): {e.Message}");
    }
}
return 0;

// Up to two decimals with trailing zeros dropped, for example (1.5, 2).
string V(Vector2 v) => $"({v.X:0.##}, {v.Y:0.##})";

// A string is also IEnumerable, of chars, so it is kept whole. A list such as {1, 2} prints as [1,
// 2].
string Show(object value) => value is IEnumerable list and not string
    ? "[" + string.Join(", ", list.Cast<object>()) + "]" : $"{value}";

void Print()
{
    // Render runs first, so whatever the entities print while rendering comes before the state
    // lines.
    level.Render();
    Console.WriteLine($"-- time {level.TimeActive:0.###} s");
    Console.WriteLine($"player {V(player.Position)} speed {V(player.Speed)} visible {player.Visible} dashes {player.Dashes} state {player.StateMachine.State}");
    Console.WriteLine($"flags {Show(level.Session.Flags)}");
    // Reflection lists every public field of the mod's session object, so new session fields show
    // up here without changes.
    foreach (var field in mod._Session.GetType().GetFields())
        Console.WriteLine($"session {field.Name} {Show(field.GetValue(mod._Session))}");
    foreach (Entity entity in level.Entities.Where(e => e.SourceData != null))
        Console.WriteLine($"  {entity.SourceData.Name} #{entity.SourceData.ID} at {V(entity.Position)}"
            + $" anim {entity.Components.OfType<Sprite>().FirstOrDefault()?.CurrentAnimationID}");
    foreach (Backdrop backdrop in level.Foreground.Backdrops)
        Console.WriteLine($"  backdrop {string.Join(" ", backdrop.Tags)} alpha {backdrop.Color.A / 255f:0.##} fade {backdrop.FadeAlphaMultiplier:0.##}");
}
