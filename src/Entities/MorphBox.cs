/*
 * Box that launches the player away from its center with a strength, sound and animation chosen by
 * a phase that cycles A, B, C and back to A on each touch. Each touch also starts a one-second
 * wobble, and a touch counts again only after the player stops overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;

namespace Celeste.Mod.dravevik.Entities
    {
    [CustomEntity("dravevik/MorphBox")]
    public class MorphBox : Entity {
        private Sprite sprite;
        private int[] strengths;
        private string[] sounds;
        private int phase = 0;
        private string[] anims = { "morphA", "morphB", "morphC" };
        // True while the player overlaps the box, so one touch fires once however many frames it
        // lasts.
        private bool touching;

        public MorphBox(EntityData data, Vector2 offset)
        : base(data.Position + offset) {
            Collider = new Circle(13, 1, 0);

            Add(new PlayerCollider(OnPlayer));

            // Indices 0, 1 and 2 match phase and the anims array.
            strengths = new int[3] { data.Int("strengthA"), data.Int("strengthB"), data.Int("strengthC") };
            sounds = new string[3] { data.Attr("soundA"), data.Attr("soundB"), data.Attr("soundC") };
            Add(sprite = GFX.SpriteBank.Create("MorphBox"));
            sprite.Play("idleA");
        }

        /// <summary>
        /// Fires once per touch and advances the phase.
        /// </summary>
        private void OnPlayer(Player player) {
            if (touching)
                return;
            touching = true;
            Add(new Coroutine(Knockback(Position + new Vector2(14,13) - player.Center)));
            player.StateMachine.State = Player.StNormal;
            player.UseRefill(false);
            // Uses the current phase before advancing it: the third touch uses strengthC, then
            // phase wraps to 0.
            player.Speed = ((player.Center - Center) / Vector2.Distance(player.Center, Center)) * strengths[phase];
            sprite.Play(anims[phase]);
            Audio.Play(sounds[phase]);
            phase++;
            if(phase > 2)
                phase = 0;
        }

        public override void Update() {
            base.Update();
            if (touching && !CollideCheck<Player>())
                touching = false;
        }

        private IEnumerator Knockback(Vector2 awayFromPlayer) {
            Vector2 offset = new Vector2();
            // t advances 5 per second, so the wobble lasts 1 s; the first swing goes along
            // awayFromPlayer, from the player toward a point 14 px right and 13 px down of the
            // position, with that distance as amplitude fading linearly.
            for(float t = 0; t < 5f; t += Engine.DeltaTime * 5) {
                Position += Math.Max(-t / 5f + 1, 0) * new Vector2(
                    (float)Math.Sin(t) * awayFromPlayer.X,
                    (float)Math.Sin(t) * awayFromPlayer.Y) - offset;
                offset = Math.Max(-t / 5f + 1, 0) * new Vector2(
                    (float)Math.Sin(t) * awayFromPlayer.X,
                    (float)Math.Sin(t) * awayFromPlayer.Y);
                yield return null;
            }
            yield break;
        }
    }
    }
