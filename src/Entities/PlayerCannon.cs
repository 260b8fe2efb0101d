/*
 * Cannon that captures a touching player, holds them hidden at its mouth and fires them along its
 * angle. The type decides how it aims and when it fires: Blue fires by itself almost at once, Red
 * spins at a fixed rate, Purple and Checkpoint turn with horizontal input, and Green and TimeWarp
 * slide along a move vector and may swing in quarter turns, all firing on jump. OnPlayer starts
 * Launch, which starts Move, Turn and, for TimeWarp, TimeWarp; they share inCannon, angle and the
 * movement fields, while cooldown blocks re-entry. TimeWarp slows the game through imported
 * variant setters and shows a tagged foreground backdrop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;

namespace Celeste.Mod.dravevik.Entities
{
    [CustomEntity("dravevik/PlayerCannon")]
    [Tracked]
    public class PlayerCannon : Entity
    {
        enum CannonType
        {
            Blue,
            Green,
            Red,
            Purple,
            Checkpoint,
            TimeWarp
        }
        private float cooldown;
        private Sprite sprite;
        /// <summary>
        /// 1 while sliding out along move, -1 while returning, 0 at rest; Launch checks it to avoid
        /// starting a second Move.
        /// </summary>
        private int moveState = 0;
        private bool inCannon;
        /// <summary>
        /// Fraction of move covered, from 0 to 1.
        /// </summary>
        private float movePos = 0f;
        /// <summary>
        /// Radians; 0 fires straight up and positive values turn toward the right.
        /// </summary>
        private float angle;
        private int strength;
        private CannonType cannonType;
        private float rotationSpeed;
        private Vector2 move;
        private bool alwaysMove;
        private float moveTime;
        public bool clockwise;
        public int turns;
        /// <summary>
        /// Counts quarter turns in ping-pong mode: it runs up to turns while clockwise and back
        /// down to 0 otherwise.
        /// </summary>
        private int currentTurn = 0;
        /// <summary>
        /// True while a Turn coroutine runs, so only one runs at a time.
        /// </summary>
        private bool turning;
        public float timeWarpSec;

        public PlayerCannon(EntityData data, Vector2 offset)
        : base(data.Position + offset)
        {
            Collider = new Circle(11, 0, 0);

            Add(new PlayerCollider(OnPlayer));

            Depth = -8500;

            angle = Calc.ToRad(data.Float("angle"));
            strength = data.Int("strength");
            rotationSpeed = data.Float("rotationSpeed");
            cannonType = data.Enum<CannonType>("type");


            // Only these two types read the movement settings; for the rest clockwise stays false
            // and turns stays 0.
            if (cannonType == CannonType.Green || cannonType == CannonType.TimeWarp)
            {
                move = new Vector2(data.Float("moveX"), data.Float("moveY"));
                alwaysMove = data.Bool("alwaysMove");
                moveTime = data.Float("moveTime", 0);
                clockwise = data.Bool("startClockwise");
                turns = data.Int("turns");
                // With alwaysMove, the cannon slides from construction onward, not just while
                // occupied.
                if(alwaysMove)
                {
                    Add(new Coroutine(Move()));
                }
                if (cannonType == CannonType.TimeWarp)
                    timeWarpSec = data.Float("timeWarpSec");
            }

            Add(sprite = GFX.SpriteBank.Create("PlayerCannon" + cannonType));

            sprite.Rotation = angle;

            // Starting counter-clockwise means the first sweep counts down from turns to 0.
            if (!clockwise)
                currentTurn = turns;
        }

        private void OnPlayer(Player player)
        {
            if (cooldown <= 0)
            {
                if (cannonType == CannonType.TimeWarp)
                    Audio.Play("event:/lannemex/TimeCannonCharge");
                player.StateMachine.State = Player.StNormal;
                inCannon = true;
                // Set to 0.2 on entry, and held at 0.15 by the Launch loops of the cannons that fire
                // on jump; Update counts it down, and re-entry is allowed once it reaches 0 or below.
                cooldown = 0.2f;
                player.Visible = false;
                sprite.Play("full");
                Add(new Coroutine(Launch(player)));
            }
        }

        private IEnumerator Launch(Player player)
        {
            // Blue holds the player only until Update brings cooldown from 0.2 below 0.15, about
            // 0.05 s, then fires with no input.
            if (cannonType == CannonType.Blue)
            {
                while (cooldown >= 0.15f)
                {
                    player.Speed = Vector2.Zero;
                    player.Position = Position + new Vector2(0, 6);
                    yield return null;
                }
            }
            else if (cannonType == CannonType.Green || cannonType == CannonType.TimeWarp)
            {
                // Starts a slide only if none is running; Move keeps repeating while inCannon is
                // true.
                if (!alwaysMove && moveState == 0)
                {
                    Add(new Coroutine(Move()));
                }

                if (turns != 0 && !turning)
                {
                    Add(new Coroutine(Turn()));
                }

                while (!Input.Jump.Pressed)
                {
                    cooldown = 0.15f;
                    player.Speed = Vector2.Zero;
                    player.Position = Position + new Vector2(0, 6);
                    yield return null;
                }
                if(cannonType == CannonType.TimeWarp)
                {
                    Audio.Play("event:/lannemex/TimeCannonLaunch");
                    Add(new Coroutine(TimeWarp(player)));
                }
            }
            else if (cannonType == CannonType.Red)
            {
                while (!Input.Jump.Pressed)
                {
                    cooldown = 0.15f;
                    player.Speed = Vector2.Zero;
                    player.Position = Position + new Vector2(0, 6);
                    // Red spins at rotationSpeed radians per second regardless of input.
                    angle += Engine.DeltaTime * rotationSpeed;
                    sprite.Rotation = angle;
                    yield return null;
                }
            }
            else
            {
                // Purple and Checkpoint turn only while horizontal input is held, in its
                // direction.
                while (!Input.Jump.Pressed)
                {
                    cooldown = 0.15f;
                    player.Speed = Vector2.Zero;
                    player.Position = Position + new Vector2(0, 6);
                    angle += Engine.DeltaTime * Input.MoveX * rotationSpeed;
                    sprite.Rotation = angle;
                    yield return null;
                }
            }
            player.UseRefill(false);
            inCannon = false;
            if (cannonType != CannonType.TimeWarp)
                Audio.Play("event:/lannemex/Cannon");
            player.Visible = true;
            sprite.Play("shoot");
            // Unit vector of angle times strength: angle π/2 with strength 300 gives Speed (300,
            // 0).
            player.Speed = new Vector2((float)Math.Sin(angle), -(float)Math.Cos(angle)) * strength;
            if(cannonType == CannonType.Red || cannonType == CannonType.Purple)
            {
                // Snaps to the nearest quarter turn after firing: 1.0 rad is 0.64 quarters, which
                // rounds to 1, so the cannon settles at π/2.
                angle = (float)(Math.Round(angle / (Math.PI / 2)) * (Math.PI / 2));
                sprite.Rotation = angle;
            }
            yield break;
        }

        private IEnumerator Move()
        {
            Vector2 start = Position;
            // Each pass slides out and back once; inCannon is checked only between passes, so a
            // slide always finishes back at start.
            while (inCannon || alwaysMove)
            {
                moveState = 1;
                movePos = 0;
                while (moveState != 0)
                {
                    // moveTime is a rate: each leg takes 1 / moveTime seconds, so moveTime 2 gives
                    // half a second out and half a second back.
                    movePos += Engine.DeltaTime * moveState * moveTime;
                    if (movePos >= 1f)
                    {
                        moveState = -1;
                        movePos = 1;
                    }
                    Position = start + move * movePos;
                    // Reaching 0 on the way back ends the pass and puts the cannon exactly at
                    // start.
                    if (movePos <= 0)
                    {
                        moveState = 0;
                        Position = start;
                    }
                    yield return null;
                }
            }
            yield break;
        }

        private IEnumerator Turn()
        {
            turning = true;
            // Checked only after a full quarter turn and its 0.5 s pause, so a turn in progress
            // completes even after the player leaves.
            while (inCannon)
            {
                if (clockwise)
                {
                    currentTurn++;
                    float targetAngle = angle + ((float)Math.PI / 2);
                    // The exact float comparison ends the loop because overshoot is clamped onto
                    // targetAngle below.
                    while (angle != targetAngle)
                    {
                        angle += Engine.DeltaTime * rotationSpeed;
                        if (angle >= targetAngle)
                        {
                            angle = targetAngle;
                            // Reverses after reaching turns: with turns 2 the count goes 0, 1, 2,
                            // back to 1, 0, then forward again. With turns 4 or more it never
                            // reverses.
                            if (currentTurn >= turns && turns < 4)
                            {
                                clockwise = false;
                            }
                        }

                        sprite.Rotation = angle;
                        yield return null;
                    }
                }
                else
                {
                    currentTurn--;
                    float targetAngle = angle - ((float)Math.PI / 2);
                    while (angle != targetAngle)
                    {
                        angle -= Engine.DeltaTime * rotationSpeed;
                        if (angle <= targetAngle)
                        {
                            angle = targetAngle;
                            if (currentTurn <= 0 && turns < 4)
                            {
                                clockwise = true;
                            }
                        }

                        sprite.Rotation = angle;
                        yield return null;
                    }
                }
                // In a Monocle coroutine, yielding a float waits that many seconds.
                yield return 0.5f;
            }
            turning = false;
            yield break;
        }

        private IEnumerator TimeWarp(Player player)
        {
            // Sets three Extended Variant Mode variants for the warp; the end of this method sets
            // the same three back to 1.
            ExtendedVariantImports.TriggerFloatVariant("SpeedX", 5f, true);
            ExtendedVariantImports.TriggerFloatVariant("AirFriction", 5f, true);
            ExtendedVariantImports.TriggerFloatVariant("GameSpeed", .2f, true);

            // Uses the first foreground backdrop when none is tagged "lannemexTimeWarp"; a room
            // with no foreground backdrop has no overlay to show.
            Backdrop bd = (Scene as Level).Foreground.Backdrops.FirstOrDefault();
            foreach (Backdrop tbd in (Scene as Level).Foreground.Backdrops)
            {
                if (tbd.Tags.Contains("lannemexTimeWarp"))
                {
                    bd = tbd;
                    break;
                }
            }

            // Runs for timeWarpSec / 5 seconds of DeltaTime, so 5t sweeps 0 to timeWarpSec.
            for (float t = 0; t < this.timeWarpSec / 5f; t += Engine.DeltaTime)
            {
                // Alpha stays 0.5 until 5t passes timeWarpSec - 3, when the Sign term becomes 1
                // and alpha pulses between 0.5 and 1 with sin². With timeWarpSec 10, pulsing
                // starts at t 1.4 of 2.
                if (bd != null)
                    bd.Color = new Color(1, 1, 1, (float)(.5 + ((Math.Sign(5 * t - this.timeWarpSec + 3) / 2f + 0.5f) * (Math.Pow(Math.Sin(Math.PI * (5 * t - this.timeWarpSec)), 2) / 2))));
                if(!player.Dead)
                    if ((player.CollideCheck<BounceDecal>() || player.CollideCheck<PlayerCannon>() || player.CollideCheck<EndRing>()) && t > 0.1)
                        t += 999;
                yield return null;
            }
            Audio.Play("event:/lannemex/TimeCannonEnd");
            ExtendedVariantImports.TriggerFloatVariant("SpeedX", 1f, false);
            ExtendedVariantImports.TriggerFloatVariant("AirFriction", 1f, false);
            ExtendedVariantImports.TriggerFloatVariant("GameSpeed", 1f, false);

            // Fades the overlay from 0.5 to 0 over half a second.
            for (float t = 0.5f; t >= 0; t -= Engine.DeltaTime)
            {
                if (bd != null)
                    bd.Color = new Color(1, 1, 1, t);
                yield return null;
            }

            if (bd != null)
                bd.Color = new Color(1, 1, 1, 0);

            yield break;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            // Picks the overlay the same way TimeWarp does, so both act on the same backdrop.
            Backdrop bd = (Scene as Level).Foreground.Backdrops.FirstOrDefault();
            foreach (Backdrop tbd in (Scene as Level).Foreground.Backdrops)
            {
                if (tbd.Tags.Contains("lannemexTimeWarp"))
                {
                    bd = tbd;
                    break;
                }
            }
            // Hides the time-warp overlay whenever a cannon enters the scene; a room with no
            // foreground backdrop has none to hide.
            if (bd != null)
                bd.Color = new Color(1, 1, 1, 0);
        }

        public override void Update()
        {
            base.Update();
            if (cooldown > 0)
                cooldown -= Engine.DeltaTime;
        }
    }
    }
