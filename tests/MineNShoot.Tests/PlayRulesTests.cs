using System;
using System.Collections.Generic;
using CustomAvatarAnimation;
using MapTools;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Screens;
using Xunit;

/// <summary>
/// The rules play rests on, checked in a level of the running game.
/// </summary>
public class PlayRulesTests
{
    GameDriver m_game = GameDriver.Shared;

    /// <summary>
    /// The castle, standing before its front wall at (54, 50) and facing it.
    /// </summary>
    QuickEditor Castle()
    {
        QuickEditor ed = Play.Enter(m_game, 0, 0);
        m_game.Do(() => { Play.Me(ed).Position = new Vector3(54, 21.4f, 50); ed.Camera.Yaw = 0; ed.Camera.Pitch = 0; });
        m_game.Frames(2);
        return ed;
    }

    [Fact]
    public void BulletHitsWhicheverOfPlayerAndBlockComesFirst()
    {
        QuickEditor ed = Castle();
        NetworkablePlayer me = Play.Me(ed);
        NetworkablePlayer other = m_game.Get(() => new NetworkablePlayer(ed, false, 5, "Other", false));
        m_game.Do(() => { other.Position = new Vector3(54, 21.4f, 47); other.DrawSelf = true; ed.Players.Add(other); });

        // The player stands between the shooter and the wall: the player is tagged, the wall stays.
        Play.Fire(m_game, ed, new Vector3(54, 21, 44));
        Assert.True(m_game.Get(() => ed.Level.IsBlock(54, 21, 44) && me.Kills == 1));
        Assert.Equal(Color.Red, Play.Get<Color>(other, "m_color"));

        // The other player's avatar stands idle, its feet at the bottom of its body.
        AnimatedAvatarHandler avatar = Play.Get<AnimatedAvatarHandler>(other, "m_avatar");
        Assert.Equal(AnimationType.IDLE, m_game.Get(() => avatar.AnimType));
        Assert.Equal(20.5f, m_game.Get(() => avatar.World.Translation.Y), 1);

        // Shots that end short of the player, or any shot in the level builder, tag no one.
        m_game.Do(() =>
        {
            GenericBullet bullet = new GenericBullet();
            bullet.Init(Play.Get<BulletDefinition>(Play.Get<object>(Play.Get<PlayerTools>(ed, "m_playerTools"), "m_gun"), "m_bulletDefinition"), Vector3.Zero, Vector3.Zero, me);
            List<NetworkableCommands> sent = Play.Get<List<NetworkableCommands>>(me, "m_commands");
            sent.Clear();
            bullet.ShootCheck(new Vector3(54, 22, 50), new Vector3(0, 0, -2), ed.Level, ed.Players);
            ed.IsLevelBuilder = true;
            bullet.ShootCheck(new Vector3(54, 22, 50), new Vector3(0, 0, -5), ed.Level, ed.Players);
            ed.IsLevelBuilder = false;
            Assert.Empty(sent);
        });

        // With the player out of the way the wall block is knocked out.
        m_game.Do(() => other.Position = new Vector3(58, 21.4f, 47));
        Play.Fire(m_game, ed, new Vector3(54, 21, 44));
        Assert.True(m_game.Get(() => !ed.Level.IsBlock(54, 21, 44) && me.Kills == 1));

        // A bullet that hits the wall in the frame its range runs out is destroyed once: its death
        // gun (which fires nothing) goes back to the pool once.
        m_game.Do(() =>
        {
            Type pool = Play.GameType("MapTools.GunBulletPool");
            BulletDefinition def = new BulletDefinition(0);
            def.BulletGraphicIndex = CharacterModelsContainer.GetModelIndex("Models/quickcube");
            def.BulletMaxDistance = 1;
            def.DeathGun = new GunDefinition(300, false, null, false, 0, -1, 0, 0, 1, false, Vector3.Zero, Vector3.Zero, -1, Vector3.Zero, 1, new BulletDefinition(0), 0, 0, 0);
            GenericBullet bullet = new GenericBullet();
            bullet.Init(def, new Vector3(54, 22, 45.2f), new Vector3(0, 0, -2), me);
            TimeTracker second = new TimeTracker();
            second.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1)));
            Assert.True(ed.Level.IsBlock(54, 22, 44));
            bullet.Update(second, ed.Level, new List<NetworkablePlayer>());
            object gun = pool.GetMethod("SpawnGun").Invoke(null, new object[] { def.DeathGun });
            Assert.NotSame(gun, pool.GetMethod("SpawnGun").Invoke(null, new object[] { def.DeathGun }));
        });
        m_game.Frames(1);
        Assert.False(m_game.Get(() => ed.Level.IsBlock(54, 22, 44)));
    }

    [Fact]
    public void PickupsAreTakenOnePerUpdateAndRecycledBelowTheWorld()
    {
        QuickEditor ed = Castle();
        NetworkablePlayer me = Play.Me(ed);
        List<ItemPickup> live = Play.Pickups();
        List<ItemPickup> free = Play.Get<List<ItemPickup>>(Play.GameType("MapTools.ItemPickupPool"), "m_pool");
        int freeBefore = free.Count;
        Func<int, int> ammo = type => m_game.Get(() => me.BlockAmmoAvail((byte)type));
        m_game.Do(() =>
        {
            Type pool = Play.GameType("MapTools.ItemPickupPool");
            pool.GetMethod("Spawn").Invoke(null, new object[] { me.Position, (byte)4, (short)1 });
            pool.GetMethod("Spawn").Invoke(null, new object[] { me.Position, (byte)6, (short)2 });
            pool.GetMethod("Spawn").Invoke(null, new object[] { new Vector3(20, -29, 20), (byte)7, (short)3 });
        });
        m_game.Frames(1);
        Assert.True(ammo(4) == 1 && ammo(6) == 0 && m_game.Get(() => live.Count) == 2);
        m_game.Frames(1);
        Assert.True(ammo(4) == 1 && ammo(6) == 1 && m_game.Get(() => live.Count) == 1);

        Assert.True(Play.Until(m_game, () => live.Count == 0, 300), "the dropped one is recycled");
        Assert.Equal(0, ammo(7));
        Assert.Equal(freeBefore, m_game.Get(() => free.Count));
    }

    [Fact]
    public void PickerSelectsByStickAndPlacingSpendsAmmo()
    {
        QuickEditor ed = Castle();
        NetworkablePlayer me = Play.Me(ed);
        PlayerTools tools = Play.Get<PlayerTools>(ed, "m_playerTools");
        Func<byte> selected = () => Play.Get<byte>(tools, "m_selectedBlockType");
        m_game.Do(() =>
        {
            foreach (byte type in new byte[] { 4, 5, 6, 7, 7 })
            {
                me.AddBlockAmmo(type, -1);
            }
        });
        m_game.Frames(1);
        Assert.Equal(4, selected());

        // The four types sit a quarter turn apart from the top, clockwise; the stick points.
        Vector2[] sticks = { new Vector2(1, 0), new Vector2(0, -1), new Vector2(-1, 0), new Vector2(0, 1) };
        byte[] types = { 5, 6, 7, 4 };
        for (int i = 0; i < sticks.Length; i++)
        {
            m_game.Hold(Play.Pad(sticks[i], Vector2.Zero, 0, 0, Buttons.LeftShoulder), 2);
            Assert.Equal(types[i], selected());
        }
        m_game.Hold(Play.Pad(new Vector2(-1, 0), Vector2.Zero, 0, 0, Buttons.LeftShoulder), 2);
        m_game.Hold(Play.Pad(new Vector2(0.4f, 0), Vector2.Zero, 0, 0, Buttons.LeftShoulder), 2);
        Assert.Equal(7, selected());

        // Each LT places one of the selected type; when it runs out the lowest type left is taken.
        m_game.Do(() => me.Position = new Vector3(54, 21.4f, 50));
        Play.Aim(m_game, ed, new Vector3(54, 20.5f, 47));
        m_game.Hold(Play.Pad(Vector2.Zero, Vector2.Zero, 1), 1);
        Play.Aim(m_game, ed, new Vector3(55, 20.5f, 47));
        m_game.Hold(Play.Pad(Vector2.Zero, Vector2.Zero, 1), 1);
        Assert.True(m_game.Get(() => ed.Level.BlockType(54, 21, 47) == 7 && ed.Level.BlockType(55, 21, 47) == 7 && me.BlockAmmoAvail(7) == 0));
        Assert.Equal(4, selected());

        // A cell the player stands in is no place for a block.
        m_game.Do(() => me.Position = new Vector3(54, 21.4f, 49.7f));
        Play.Aim(m_game, ed, new Vector3(54, 20.5f, 49));
        m_game.Hold(Play.Pad(Vector2.Zero, Vector2.Zero, 1), 1);
        Assert.True(m_game.Get(() => !ed.Level.IsBlock(54, 21, 49) && me.BlockAmmoAvail(4) == 1));
    }

    [Fact]
    public void FallingBelowTheWorldKillsOnceAndRespawnsAtASpawnTile()
    {
        QuickEditor ed = Castle();
        NetworkablePlayer me = Play.Me(ed);
        m_game.Do(() => me.Position = new Vector3(20, -21, 20));
        Assert.True(Play.Until(m_game, () => me.Dead, 10));
        Assert.Equal("sounds/fall", SoundManager.LastPlayed);

        // Dead, the pad does nothing and the fall counts once.
        object gun = Play.Get<object>(Play.Get<PlayerTools>(ed, "m_playerTools"), "m_gun");
        int timer = m_game.Get(() => Play.Get<int>(gun, "m_iFireTimer"));
        m_game.Hold(Play.Pad(Vector2.Zero, Vector2.Zero, 0, 1), 5);
        Assert.True(m_game.Get(() => Play.Get<int>(gun, "m_iFireTimer")) > timer, "no shot while dead");
        Assert.Equal(1, m_game.Get(() => me.Deaths));

        Assert.True(Play.Until(m_game, () => !me.Dead, 2000), "back after three seconds");
        m_game.Frames(1);
        Vector3 at = m_game.Get(() => me.Position);
        Assert.False(m_game.Get(() => me.Dead));
        Assert.Equal((byte)LevelEditor.IndexedBlocktype.Spawn, m_game.Get(() => ed.Level.BlockType((int)Math.Round(at.X), 20, (int)Math.Round(at.Z))));
    }
}
