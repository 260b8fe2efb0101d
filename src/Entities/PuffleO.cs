/*
 * Collectible whose room entity ID goes into the session's collectedRings list on first touch,
 * which EndRing counts. One already in the list is built as a ghost, showing the ghost animation
 * and unable to be collected again.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;

namespace Celeste.Mod.dravevik.Entities
{
    [CustomEntity("dravevik/PuffleO")]
    public class PuffleO : Entity
    {
        private Sprite sprite;
        private int id;
        public bool ghost;

        public PuffleO(EntityData data, Vector2 offset, EntityID eid)
        : base(data.Position + offset)
        {
            // The entity ID is the same each time the room loads, so it matches entries already in
            // the list.
            id = eid.ID;
            Collider = new Hitbox(11, 11, -5, -3);

            Add(new PlayerCollider(OnPlayer));

            Add(sprite = GFX.SpriteBank.Create("PuffleO"));
            if (dravevikModule.Session.collectedRings.Contains(id))
                ghost = true;
            if (!ghost)
                sprite.Play("idle");
            else
                sprite.Play("ghost");
        }

        private void OnPlayer(Player player)
        {
            if (!ghost)
            {
                ghost = true;
                dravevikModule.Session.collectedRings.Add(id);
                sprite.Play("collect");
                Audio.Play("event:/lannemex/Coin");
            }
        }
    }
    }
