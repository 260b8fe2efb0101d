/*
 * Goal ring that, on first touch, swallows the player for 1.2 seconds, sets a session flag and
 * clears the session's collected-ring list. Every frame it also compares that list's count with
 * twelfths of roomPuffleOs, stepping through tagged foreground backdrops as progress grows and
 * setting a second flag at the twelfth step. nextFraction is the next step to reach and only moves
 * forward.
 */
using System;
using System.Linq;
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
    [CustomEntity("dravevik/EndRing")]
    [Tracked]
    public class EndRing : Entity {
        private Sprite sprite;
        private string flag;
        private string ringFlag;
        private int ringCount;
        private bool collected = false;
        private int nextFraction = 0;
        private bool box;

        public EndRing(EntityData data, Vector2 offset) : base(data.Position + offset) {
            // Radius-22 circle centered 18 pixels below the entity position; Center in End refers
            // to its middle.
            Collider = new Circle(22, 0, 18);

            Add(new PlayerCollider(OnPlayer));

            Add(sprite = GFX.SpriteBank.Create("EndRing"));

            flag = data.Attr("flag");
            ringFlag = data.Attr("puffleOFlag");
            ringCount = data.Int("roomPuffleOs");
            box = data.Bool("box");
        }

        private void OnPlayer(Player player) {
            if (!collected) {
                collected = true;
                if (box)
                {
                    sprite.Play("collectBox");
                }
                else
                {
                    sprite.Play("collect");
                }
                Audio.Play("event:/lannemex/End");
                player.Visible = false;
                Add(new Coroutine(End(player)));
            }
        }

        private IEnumerator End(Player player) {
            for (float t = 0; t < 1.2f; t += Engine.DeltaTime)
            {
                // Pins the hidden player each frame to the ring's collider center.
                player.Position = Center;
                yield return null;
            }

            SceneAs<Level>().Session.SetFlag(flag);
            player.Position = Center - new Vector2(0, 16);
            player.Visible = true;

            // Empties the list PuffleO records into; nextFraction is not reset.
            dravevikModule.Session.collectedRings = new List<int>();

            yield break;
        }

        public override void Update()
        {
            base.Update();
            // Step n is reached when at least roomPuffleOs × n / 12 rings are collected, at most
            // one step per frame: with 24 in the room, step 3 needs 6. Step 0 needs none, so it
            // runs on the first frame.
            if(dravevikModule.Session.collectedRings.Count >= ((ringCount / 12.0f) * nextFraction))
            {
                if (nextFraction == 12)
                {
                    SceneAs<Level>().Session.SetFlag(ringFlag);
                }
                else if(nextFraction == 0)
                {
                    // On step 0 all "lannemexRing" backdrops are hidden before "lannemexRing0" is
                    // shown.
                    foreach (Backdrop bd in (Scene as Level).Foreground.Backdrops)
                    {
                        if (bd.Tags.Contains("lannemexRing"))
                        {
                            bd.FadeAlphaMultiplier = 0f;
                        }
                    }
                }
                // Shows the backdrop tagged for this step and hides the one tagged for the step
                // before.
                foreach(Backdrop bd in (Scene as Level).Foreground.Backdrops)
                {
                    if (bd.Tags.Contains("lannemexRing" + nextFraction))
                    {
                        bd.FadeAlphaMultiplier = 1f;
                    }
                    else if (bd.Tags.Contains("lannemexRing" + (nextFraction - 1)))
                    {
                        bd.FadeAlphaMultiplier = 0f;
                    }
                }
                nextFraction++;
            }
        }
    }
    }
