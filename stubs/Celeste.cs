// Stand-in for the host game: its level, session, backdrops, player, input, sounds, graphics and map
// data, only as far as src/ calls them and the example and the tests play the host's part. No
// rendering, no real physics (the player moves by its speed, with no gravity or solids), no map files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class Session
    {
        public readonly HashSet<string> Flags = new();

        public void SetFlag(string flag, bool setTo = true)
        {
            if (setTo)
                Flags.Add(flag);
            else
                Flags.Remove(flag);
        }

        public bool GetFlag(string flag) => Flags.Contains(flag);
    }

    public class Backdrop
    {
        public HashSet<string> Tags = new();
        public float FadeAlphaMultiplier = 1f;
        public Color Color = Color.White;
    }

    public class BackdropRenderer
    {
        public readonly List<Backdrop> Backdrops = new();
    }

    public class Level : Scene
    {
        public Session Session = new();
        public readonly BackdropRenderer Foreground = new();
        /// <summary>The room's entity data, in the order it was loaded.</summary>
        public readonly List<EntityData> Room = new();

        /// <summary>Builds the entity of the map data by its [CustomEntity] name and adds it.</summary>
        public Entity Load(EntityData data)
        {
            Entity entity = Everest.LoadEntity(data, Vector2.Zero);
            Room.Add(data);
            Add(entity);
            return entity;
        }

        /// <summary>Rebuilds the room's entities from their data, keeping the player and the session.</summary>
        public void Reload()
        {
            foreach (Entity entity in Entities.Where(e => e is not Player).ToList())
                Remove(entity);
            foreach (EntityData data in Room)
                Add(Everest.LoadEntity(data, Vector2.Zero));
        }

        public override void Update()
        {
            base.Update();
            Input.Jump.Pressed = false;
        }
    }

    /// <summary>One entity of the map: its name, id, position and attributes.</summary>
    public class EntityData
    {
        public string Name;
        public int ID;
        public string Level = "room";
        public Vector2 Position;
        public Dictionary<string, string> Values = new();

        public string Attr(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;
        public bool Bool(string key, bool defaultValue = false) => Values.TryGetValue(key, out string v) ? bool.Parse(v) : defaultValue;
        public int Int(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out string v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public float Float(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public T Enum<T>(string key, T defaultValue = default) where T : struct =>
            Values.TryGetValue(key, out string v) ? System.Enum.Parse<T>(v, true) : defaultValue;
    }

    public struct EntityID
    {
        public string Level;
        public int ID;

        public EntityID(string level, int id)
        {
            Level = level;
            ID = id;
        }
    }

    public class StateMachine
    {
        public int State;
    }

    public class Player : Entity
    {
        public const int StNormal = 0;
        public Vector2 Speed;
        public StateMachine StateMachine = new();
        public bool Dead;
        public int Dashes;
        public int MaxDashes = 1;

        /// <summary>Position is the player's feet; its 8x11 hitbox stands above them.</summary>
        public Player(Vector2 position) : base(position)
        {
            Collider = new Hitbox(8, 11, -4, -11);
        }

        public bool UseRefill(bool twoDashes)
        {
            int dashes = twoDashes ? 2 : MaxDashes;
            if (Dashes >= dashes)
                return false;
            Dashes = dashes;
            return true;
        }

        public override void Update()
        {
            base.Update();
            Position += Speed * Engine.DeltaTime;
        }
    }

    /// <summary>Calls its action on each frame that a player overlaps its entity.</summary>
    public class PlayerCollider : Component
    {
        public Action<Player> OnCollide;

        public PlayerCollider(Action<Player> onCollide)
        {
            OnCollide = onCollide;
        }

        public override void Update()
        {
            foreach (Player player in Scene.Entities.OfType<Player>().ToList())
                if (Entity?.Collider != null && Entity.Collider.Collide(player.Collider))
                    OnCollide(player);
        }
    }

    public class VirtualButton
    {
        /// <summary>True for the one frame that the host presses the button on.</summary>
        public bool Pressed;
    }

    public static class Input
    {
        public static readonly VirtualButton Jump = new();
        /// <summary>-1 left, 0, 1 right.</summary>
        public static int MoveX;
    }

    public static class Audio
    {
        public static void Play(string path) => Console.WriteLine($"sound {path}");
    }

    public static class GFX
    {
        public static Atlas Game;
        public static SpriteBank SpriteBank;

        /// <summary>Reads the mod's Graphics/Atlases/Gameplay textures and Graphics/Sprites.xml.</summary>
        public static void Load(string modDirectory)
        {
            Game = new Atlas(Path.Combine(modDirectory, "Graphics", "Atlases", "Gameplay"));
            SpriteBank = new SpriteBank(Game, Path.Combine(modDirectory, "Graphics", "Sprites.xml"));
        }
    }
}
