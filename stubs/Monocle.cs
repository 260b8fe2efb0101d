// Stand-in for the Monocle engine that the host game runs on: only the members that src/ calls, plus
// what the example and the tests need to build a room and run its frames. It renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Celeste;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public static class Engine
    {
        /// <summary>
        /// Fixed at one sixtieth of a second here, so every frame lasts the same. Monocle's
        /// RawDeltaTime is read each frame from the game's elapsed time.
        /// </summary>
        public const float RawDeltaTime = 1 / 60f;
        /// <summary>Game speed; the GameSpeed variant sets it.</summary>
        public static float TimeRate = 1f;
        public static float DeltaTime => RawDeltaTime * TimeRate;
    }

    public static class Calc
    {
        public static float ToRad(float degrees) => degrees * MathF.PI / 180f;
    }

    public static class Draw
    {
        /// <summary>
        /// Prints the segment where Monocle's Draw.Line draws it, and ignores the colour.
        /// </summary>
        public static void Line(Vector2 from, Vector2 to, Color color) =>
            Console.WriteLine($"draw line ({from.X:0.##}, {from.Y:0.##}) -> ({to.X:0.##}, {to.Y:0.##})");
    }

    /// <summary>
    /// Has no effect in this stub, where CollideCheck scans every entity of the scene. Monocle's
    /// CollideCheck goes through the scene's tracker, which only knows types marked Tracked.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TrackedAttribute : Attribute { }

    public class Scene
    {
        public readonly List<Entity> Entities = new();
        public float TimeActive;

        /// <summary>
        /// Adds at once and calls Added straight away, and Remove also takes effect at once.
        /// Monocle's entity list holds both back until the lists update at the next frame.
        /// </summary>
        public void Add(Entity entity)
        {
            Entities.Add(entity);
            entity.Added(this);
        }

        public void Remove(Entity entity)
        {
            Entities.Remove(entity);
            entity.Scene = null;
        }

        /// <summary>Runs one frame: each entity in order.</summary>
        public virtual void Update()
        {
            // Entities update and render in the order they were added, and Depth is never used.
            // Monocle keeps its entity list sorted by Depth.
            foreach (Entity entity in Entities.ToList())
                if (entity.Scene == this)
                    entity.Update();
            TimeActive += Engine.DeltaTime;
        }

        /// <summary>Draws nothing itself: each visible entity's Render runs, for what it prints.</summary>
        public void Render()
        {
            foreach (Entity entity in Entities)
                if (entity.Visible)
                    entity.Render();
        }
    }

    public class Entity
    {
        public Vector2 Position;
        public bool Visible = true;
        public int Depth;
        public Scene Scene;
        /// <summary>The map data that the entity was built from, if any.</summary>
        public EntityData SourceData;
        public readonly List<Component> Components = new();
        private readonly List<Component> adding = new();
        private Collider collider;

        public Entity(Vector2 position)
        {
            Position = position;
        }

        public Collider Collider
        {
            get => collider;
            set
            {
                collider = value;
                if (value != null)
                    value.Entity = this;
            }
        }

        public Vector2 Center => Position + (Collider?.Center ?? Vector2.Zero);

        public T SceneAs<T>() where T : Scene => Scene as T;

        /// <summary>A component added during an update runs from the next frame.</summary>
        public void Add(Component component)
        {
            // Even outside an update, the component only joins at the entity's next Update.
            // Monocle adds it at once unless the component list is locked for an update.
            component.Entity = this;
            adding.Add(component);
        }

        public void Remove(Component component)
        {
            Components.Remove(component);
            adding.Remove(component);
            component.Entity = null;
        }

        public virtual void Added(Scene scene)
        {
            Scene = scene;
        }

        public virtual void Update()
        {
            Components.AddRange(adding);
            adding.Clear();
            foreach (Component component in Components.ToList())
                if (component.Entity == this)
                    component.Update();
        }

        public virtual void Render() { }

        public bool CollideCheck<T>() where T : Entity =>
            Collider != null && Scene.Entities.OfType<T>().Any(e => e != this && e.Collider != null && Collider.Collide(e.Collider));
    }

    public class Component
    {
        public Entity Entity;
        public Scene Scene => Entity?.Scene;

        public virtual void Update() { }

        public void RemoveSelf() => Entity?.Remove(this);
    }

    public abstract class Collider
    {
        public Entity Entity;
        /// <summary>Offset from the entity's position.</summary>
        public Vector2 Position;

        /// <summary>The centre, relative to the entity's position.</summary>
        public abstract Vector2 Center { get; }
        public Vector2 AbsolutePosition => Entity.Position + Position;

        /// <summary>
        /// Circle against circle throws here, while Monocle's colliders handle that pair.
        /// </summary>
        public bool Collide(Collider other) => (this, other) switch
        {
            (Hitbox a, Hitbox b) => a.Overlaps(b),
            (Circle c, Hitbox b) => c.Overlaps(b),
            (Hitbox b, Circle c) => c.Overlaps(b),
            _ => throw new NotSupportedException("circle against circle"),
        };
    }

    public class Hitbox : Collider
    {
        public float Width, Height;

        public Hitbox(float width, float height, float x = 0, float y = 0)
        {
            Width = width;
            Height = height;
            Position = new Vector2(x, y);
        }

        public override Vector2 Center => Position + new Vector2(Width / 2, Height / 2);
        public Vector2 Size => new(Width, Height);

        public bool Overlaps(Hitbox other)
        {
            Vector2 a = AbsolutePosition, b = other.AbsolutePosition;
            return a.X < b.X + other.Width && b.X < a.X + Width && a.Y < b.Y + other.Height && b.Y < a.Y + Height;
        }
    }

    public class Circle : Collider
    {
        public float Radius;

        public Circle(float radius, float x = 0, float y = 0)
        {
            Radius = radius;
            Position = new Vector2(x, y);
        }

        public override Vector2 Center => Position;

        public bool Overlaps(Hitbox box)
        {
            Vector2 centre = AbsolutePosition, corner = box.AbsolutePosition;
            Vector2 closest = Vector2.Clamp(centre, corner, corner + box.Size);
            return Vector2.DistanceSquared(centre, closest) < Radius * Radius;
        }
    }

    /// <summary>Runs an IEnumerator one step a frame: null waits a frame, a float that many seconds.</summary>
    public class Coroutine : Component
    {
        private readonly IEnumerator routine;
        private float wait;

        public Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        public override void Update()
        {
            if ((wait -= Engine.DeltaTime) > 0)
                return;
            // A yielded IEnumerator is treated here as a plain one-frame wait, while Monocle's
            // Coroutine runs it as a nested routine first.
            if (!routine.MoveNext())
                RemoveSelf();
            else if (routine.Current is float seconds)
                wait = seconds;
        }
    }

    /// <summary>The texture names found under an atlas folder, without their extension.</summary>
    public class Atlas
    {
        private readonly HashSet<string> textures;

        public Atlas(string directory)
        {
            textures = Directory.GetFiles(directory, "*.png", SearchOption.AllDirectories)
                .Select(f => Path.ChangeExtension(Path.GetRelativePath(directory, f), null).Replace('\\', '/'))
                .ToHashSet();
        }

        /// <summary>The textures named key plus a number, in the order of that number.</summary>
        public List<string> GetAtlasSubtextures(string key) => textures
            .Where(t => t.Length > key.Length && t.StartsWith(key) && t[key.Length..].All(char.IsDigit))
            .OrderBy(t => int.Parse(t[key.Length..]))
            .ToList();
    }

    public class Sprite : Component
    {
        private class Animation
        {
            public List<string> Frames;
            public float Delay;
            public string Goto;
            public bool Loop;
        }

        private readonly Atlas atlas;
        private readonly string path;
        private readonly Dictionary<string, Animation> animations = new();
        private Animation current;
        private float timer;
        public string CurrentAnimationID = "";
        private int frame;
        public bool Animating;
        public float Rotation;
        /// <summary>The pivot, as a fraction of the frame's size.</summary>
        public Vector2 Justify;

        public Sprite(Atlas atlas, string path)
        {
            this.atlas = atlas;
            this.path = path;
        }

        public void AddLoop(string id, string path, float delay) => Add(id, path, delay, null, true);

        /// <summary>A non-looping animation: at its end it goes to into, else holds its last frame.</summary>
        public void Add(string id, string path, float delay, string into = null) => Add(id, path, delay, into, false);

        private void Add(string id, string path, float delay, string into, bool loop)
        {
            List<string> frames = atlas.GetAtlasSubtextures(this.path + path);
            if (frames.Count == 0)
                throw new ArgumentException($"no textures named {this.path + path} for animation {id}");
            animations[id] = new Animation { Frames = frames, Delay = delay, Goto = into, Loop = loop };
        }

        /// <summary>Plays an animation from its first frame, unless it is playing already.</summary>
        public void Play(string id, bool restart = false)
        {
            if (!animations.TryGetValue(id, out Animation next))
                throw new ArgumentException($"no animation {id}");
            if (id == CurrentAnimationID && Animating && !restart)
                return;
            current = next;
            CurrentAnimationID = id;
            frame = 0;
            timer = 0;
            Animating = true;
        }

        /// <summary>Plays the animation at once; the routine returned waits until it is over.</summary>
        public IEnumerator PlayRoutine(string id)
        {
            Play(id);
            return WaitForEnd(id);
        }

        private IEnumerator WaitForEnd(string id)
        {
            while (Animating && CurrentAnimationID == id)
                yield return null;
        }

        public override void Update()
        {
            if (!Animating || current.Delay <= 0)
                return;
            timer += Engine.DeltaTime;
            while (Animating && timer >= current.Delay)
            {
                timer -= current.Delay;
                if (++frame < current.Frames.Count)
                    continue;
                if (current.Loop)
                    frame = 0;
                else if (current.Goto != null)
                    Play(current.Goto, true);
                else
                {
                    frame = current.Frames.Count - 1;
                    Animating = false;
                }
            }
        }
    }

    /// <summary>The sprites of a Sprites.xml: each element is a sprite id with Loop and Anim children.</summary>
    public class SpriteBank
    {
        private readonly Atlas atlas;
        private readonly Dictionary<string, XElement> sprites;

        public SpriteBank(Atlas atlas, string xmlPath)
        {
            this.atlas = atlas;
            sprites = XDocument.Load(xmlPath).Root.Elements().ToDictionary(e => e.Name.LocalName);
        }

        public Sprite Create(string id)
        {
            if (!sprites.TryGetValue(id, out XElement xml))
                throw new ArgumentException($"no sprite {id} in Sprites.xml");
            var sprite = new Sprite(atlas, (string)xml.Attribute("path") ?? "");
            foreach (XElement anim in xml.Elements())
            {
                string animId = (string)anim.Attribute("id"), path = (string)anim.Attribute("path") ?? "";
                float delay = (float?)anim.Attribute("delay") ?? 0f;
                if (anim.Name.LocalName == "Loop")
                    sprite.AddLoop(animId, path, delay);
                else
                    sprite.Add(animId, path, delay, (string)anim.Attribute("goto"));
            }
            if (xml.Attribute("start") is XAttribute start)
                sprite.Play(start.Value);
            return sprite;
        }
    }
}
