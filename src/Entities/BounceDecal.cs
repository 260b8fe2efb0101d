/*
 * Decal that knocks the player straight away from its hitbox center, toggles a session flag, plays
 * a sound and can wobble or break. The hitbox is axis-aligned and unaffected by the angle, which
 * turns only the sprite. OnPlayer acts once per touch, and Update ends the touch when the player
 * no longer overlaps. With destroy set, the first touch disables it for good.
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
    [CustomEntity("dravevik/BounceDecal")]
    [Tracked]
    public class BounceDecal : Entity
    {
        private Sprite sprite;
        private int strength;
        private string sound;

        private Vector2 colOffset;
        private Vector2 size;
        private Vector2 center;
        private bool destroy;

        private int knockback;
        private float knockbackSpeed;

        private string flag;

        private float angle;

        private bool destroyed;
        // True while the player overlaps the hitbox, so one touch counts once however many frames
        // it lasts.
        private bool touching;

        public BounceDecal(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            sprite = new Sprite(GFX.Game, "decals/");
            // Rotation center as fractions of the sprite size, used as its Justify.
            sprite.Justify = new Vector2(data.Float("rotationCenterX"), data.Float("rotationCenterY"));

            colOffset = new Vector2(data.Float("offsetX"), data.Float("offsetY"));
            size = new Vector2(data.Float("sizeX"), data.Float("sizeY"));
            Collider = new Hitbox(size.X, size.Y, colOffset.X, colOffset.Y);

            angle = Calc.ToRad(data.Float("angle"));
            Add(new PlayerCollider(OnPlayer));
            destroy = data.Bool("destroy");

            strength = data.Int("strength");
            knockback = data.Int("knockback");
            knockbackSpeed = data.Float("knockbackSpeed");
            sound = data.Attr("sound");

            flag = data.Attr("flag");

            sprite.AddLoop("idle", data.Attr("idleSprite"), data.Float("frameDelay"));
            // Without destroy, the hit animation returns to idle; with it there is no follow-up,
            // so the sprite stays on its last hit frame.
            if (destroy)
            {
                sprite.Add("hit", data.Attr("hitSprite"), data.Float("frameDelay"));
            }
            else
            {
                sprite.Add("hit", data.Attr("hitSprite"), data.Float("frameDelay"), "idle");
            }
            Add(sprite);
            sprite.Rotation = angle;
            sprite.Play("idle");
        }

        private void OnPlayer(Player player)
        {
            if(!destroyed && !touching)
            {
                // Each touch flips the flag, so an even number of touches leaves it as it was.
                SceneAs<Level>().Session.SetFlag(flag, !SceneAs<Level>().Session.GetFlag(flag));

                player.StateMachine.State = Player.StNormal;
                sprite.PlayRoutine("hit");
                // Unit vector from the hitbox center to the player's center, times strength: a
                // player 8 px right of center with strength 200 gets Speed (200, 0).
                player.Speed = ((player.Center - (Position + size / 2 + colOffset)) / Vector2.Distance(player.Center, (Position + size / 2 + colOffset))) * strength;
                Audio.Play(sound);
                if(knockback != 0)
                    Add(new Coroutine(Knockback(Position + size / 2 + colOffset - player.Center)));
                if (destroy)
                    destroyed = true;
            }
            touching = true;
        }

        public override void Update()
        {
            base.Update();
            if (touching && !CollideCheck<Player>())
                touching = false;
        }

        private IEnumerator Knockback(Vector2 awayFromPlayer)
        {
            Vector2 offset = new Vector2();
            // knockbackSpeed sets how fast t covers 0 to 5, so the wobble lasts 5 / knockbackSpeed
            // seconds; its size is knockback times the player-to-center distance, fading linearly
            // to zero.
            for (float t = 0; t < 5f; t += Engine.DeltaTime * knockbackSpeed)
            {
                Position += this.knockback * Math.Max(-t / 5f + 1, 0) * new Vector2(
                    (float)Math.Sin(t) * awayFromPlayer.X,
                    (float)Math.Sin(t) * awayFromPlayer.Y) - offset;
                offset = this.knockback * Math.Max(-t / 5f + 1, 0) * new Vector2(
                    (float)Math.Sin(t) * awayFromPlayer.X,
                    (float)Math.Sin(t) * awayFromPlayer.Y);
                yield return null;
            }
            yield break;
        }
    }
}
