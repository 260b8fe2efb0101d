/*
 * Box that launches the player on touch and refills the dash, then waits cooldown seconds before
 * playing its reappear animation. A touch counts only when timer has reached cooldown and the
 * sprite is on its idle animation.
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
    [CustomEntity("dravevik/FireworkBox")]
    public class FireworkBox : Entity {
        private Sprite sprite;
        private int strength;
        private float cooldown;
        private float timer;

        public FireworkBox(EntityData data, Vector2 offset)
        : base(data.Position + offset) {
            Collider = new Circle(11, 0, 2);

            Add(new PlayerCollider(OnPlayer));

            strength = data.Int("strength");
            cooldown = data.Float("cooldown");

            Add(sprite = GFX.SpriteBank.Create("FireworkBox"));
            // Starts above cooldown so the first touch is accepted.
            timer = cooldown + 1;
        }

        private void OnPlayer(Player player) {
            if (timer >= cooldown && sprite.CurrentAnimationID == "idle") {
                Audio.Play("event:/lannemex/FireworkBox");
                player.StateMachine.State = Player.StNormal;
                player.UseRefill(false);
                // Feet above the entity position and centers within 5 px horizontally give a
                // straight-up launch at 1.2 × strength; otherwise the player is pushed radially
                // out from the box's center at strength.
                if (player.Position.Y < Position.Y && Math.Abs(player.Center.X - Center.X) < 5)
                {
                    player.Speed = new Vector2(0, strength * -1.2f);
                }
                else
                {
                    player.Speed = strength * (player.Center - Center) / Vector2.Distance(player.Center, Center);
                }
                sprite.Play("explode");
                Add(new Coroutine(Cooldown()));
            }
        }

        private IEnumerator Cooldown() {
            timer = 0;
            while (timer < cooldown) {
                timer += Engine.DeltaTime;
                yield return null;
            }
            sprite.Play("reappear");
            yield break;
        }
    }
    }
