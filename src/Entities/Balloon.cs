/*
 * Balloon entity that launches a player who touches it from above, plays a sound and wobbles away
 * from every touch. OnPlayer gates on the shared cooldown field, which a single Cooldown coroutine
 * counts back up to 2 seconds before snapping the balloon to its spawn point. Each touch also
 * starts its own Knockback coroutine, and overlapping wobbles add together. Render draws an
 * optional tether from the spawn point to the current position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;

namespace Celeste.Mod.dravevik.Entities
    {
    [CustomEntity("dravevik/Balloon")]
    public class Balloon : Entity {
        private int strength;
        /// <summary>
        /// Starts at 2, which both allows the first touch and lets it start the Cooldown coroutine;
        /// after a touch it counts up from 0 again.
        /// </summary>
        private float cooldown = 2.0f;
        private float knockback;
        private Vector2 spawnPos;
        private bool drawTether;
        private bool pink;

        public Balloon(EntityData data, Vector2 offset)
        : base(data.Position + offset) {
            // Radius-14 circle centered 21 pixels above the entity position; OnPlayer's Knockback
            // direction uses the same 21-pixel shift.
            Collider = new Circle(14, 0, -21);

            Add(new PlayerCollider(OnPlayer));
            strength = data.Int("strength");
            knockback = data.Float("knockback");
            drawTether = data.Bool("drawTether");
            pink = data.Bool("pink");
            if(pink)
            {
                Add(GFX.SpriteBank.Create("PinkBalloon"));
            }
            else
            {
                Add(GFX.SpriteBank.Create("Balloon"));
            }

            spawnPos = Position;
        }

        private void OnPlayer(Player player) {
            // A new touch is accepted 0.2 s after the last one, even while the Cooldown coroutine
            // is still running.
            if (cooldown > 0.2f) {
                // Player.Position is at the feet, so this bounces only when the feet are less than
                // 6 pixels below the circle's center (21 - 15). The sound and wobble still happen
                // on a touch from any side.
                if(player.Position.Y < Position.Y - 15)
                {
                    player.StateMachine.State = Player.StNormal;
                    player.Speed.Y = -strength;
                    player.Speed.X *= 1.2f;
                    player.UseRefill(false);
                }


                if (pink)
                {
                    Audio.Play("event:/lannemex/PinkBalloon");
                }
                else
                {
                    Audio.Play("event:/lannemex/Balloon");
                }
                Add(new Coroutine(Knockback(Position - new Vector2(0f, 21f) - player.Center)));
                // Only one Cooldown coroutine runs: a touch during the count resets it to 0 and
                // the running coroutine keeps counting from there.
                if (cooldown >= 2) {
                    Add(new Coroutine(Cooldown()));
                }
                cooldown = 0;
            }
        }

        private IEnumerator Knockback(Vector2 awayFromPlayer, Vector2 offset = default) {
            for (float t = 0; t < 5f; t += Engine.DeltaTime * 2.5f) {
                // Removes the previous frame's offset and adds the new one, so the wobble
                // never drifts away from where it began.
                Position += this.knockback * Math.Max(-t / 5f + 1,0) * new Vector2(
                    (float)Math.Sin(t) * awayFromPlayer.X,
                    (float)Math.Sin(t) * awayFromPlayer.Y) - offset;
                offset = this.knockback * Math.Max(-t / 5f + 1, 0) * new Vector2(
                    (float)Math.Sin(t) * awayFromPlayer.X,
                    (float)Math.Sin(t) * awayFromPlayer.Y);
                yield return null;
            }
            yield break;
        }

        public override void Render()
        {
            if(drawTether)
            {
                Draw.Line(spawnPos - new Vector2(0f, 4f), Position - new Vector2(0f, 4f), Color.Black);
            }
            base.Render();
        }

        private IEnumerator Cooldown() {
            while(cooldown < 2.0f) {
                cooldown += Engine.DeltaTime;
                yield return null;
            }
            Position = spawnPos;
            yield break;
        }
    }
    }
