/*
 * Represents one player, local or remote, as a level object driven by queues of commands, and
 * converts those commands to and from network packets. SetLocalCommands collects local input and
 * state into an outgoing list. WriteData encodes that list and ClearLocalCommands empties it.
 * Packets from a peer are decoded by ReadData into an incoming list, which ProcessCommands applies
 * and then clears. Some actions, such as a hit, a grabbed block or a suicide, are pushed into both
 * lists, so they take effect here and are also sent. Update moves the player and handles death and
 * respawn timing, while Draw poses and renders the avatar and the gun.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MapTools;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CustomAvatarAnimation;
using Renderer;
using Renderer3D;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Primitives3D;
using Microsoft.Xna.Framework.Audio;

namespace Screens
{
    public class NetworkablePlayer : LevelObject
    {
        /// <summary>
        /// Horizontal distance, in world units, that UpdateChangedPos counts on the ground between
        /// two footstep sounds.
        /// </summary>
        private const float WALK_DIST_CLICK = 2.5f;
        /// <summary>
        /// Index of the avatar bone that the remote player's gun is attached to; ModifyAvatarPose
        /// also resets this bone to identity.
        /// </summary>
        private const int GUN_BONE = 36;
        //Per Presentation:
        private short m_kills;
        /// <summary>
        /// Deaths of this player. Only the local player raises it; other machines receive the value
        /// through SCORE commands.
        /// </summary>
        private short m_deaths;
        //Helper data:
        private Vector2 m_leftThumb;
        /// <summary>
        /// Stick vectors. For the local player they are set by SetLeftStick and SetRightStick; for
        /// a remote player they come from MOVE_INPUT and LOOK_INPUT commands. The left stick drives
        /// movement in Update, and the right stick turns only remote players.
        /// </summary>
        private Vector2 m_rightThumb;
        private CubePrimitive m_playerRep;
        private QuickEditor m_Screen;
        private AnimatedAvatarHandler m_avatar;
        private List<Matrix> poseList = new List<Matrix>();
        /// <summary>
        /// Incoming queue, filled by ReadData and AddCommand and emptied by ProcessCommands after
        /// it applies every entry.
        /// </summary>
        private List<NetworkableCommands> m_commands;
        /// <summary>
        /// Outgoing queue, encoded by WriteData and emptied only by ClearLocalCommands; anything
        /// not cleared is encoded again by the next WriteData.
        /// </summary>
        private List<NetworkableCommands> m_localCommands;
        private Color m_color;
        private bool m_bIsLocal;
        public Vector3 LookDir;
        /// <summary>
        /// Rotation built from m_yaw and m_pitch with no roll; its forward and right vectors steer
        /// movement and the shot particles.
        /// </summary>
        private Matrix m_orientation;
        private float m_yaw;
        private float m_pitch;
        /// <summary>
        /// Calls of SetLocalCommands left before the next full-state send. Starting at 1 makes the
        /// first call send location, orientation, velocity and score; after that it sends them once
        /// every ten calls.
        /// </summary>
        private int m_iWaitDelay;
        public byte ID;
        private int m_gunModelID;
        /// <summary>
        /// Fixed yaw, pitch and roll in radians that turn the remote player's gun relative to
        /// GUN_BONE; in the IDLE animation a little more is subtracted from each.
        /// </summary>
        private float gunYaw = MathHelper.Pi / 2 + .2f;
        private float gunPitch = .1f;
        private float gunRoll = MathHelper.Pi / 2 - .1f;
        /// <summary>
        /// Phase of the first-person gun bob, advanced in Draw while the local player moves.
        /// </summary>
        private float m_fAnimTimer;
        /// <summary>
        /// Milliseconds left in the death state. A positive value makes Dead true, and when it
        /// reaches zero Update respawns the player.
        /// </summary>
        private int m_iDeathTimer;
        /// <summary>
        /// Milliseconds during which CanDamage returns false; set to 3000 on each death. It also
        /// blocks the fall-off-map suicide in Update.
        /// </summary>
        private int m_iNoKillTimer;
        private int m_iShootEffectTimer;
        private ConePrimitive m_shootCone;

        //Sound variables:
        private float m_fWalkTimer;
        /// <summary>
        /// Five footstep sounds; one is picked at random for each step and each jump.
        /// </summary>
        private List<SoundEffect> m_walk;
        private SoundEffect m_fallSound;
        private SoundEffect m_shoot;

        /// <summary>
        /// Block counts per block type, indexed by the block type byte; the constructor creates 64
        /// entries, all zero.
        /// </summary>
        private List<int> m_blocksAvail;

        public string PlayerName;
        /// <summary>
        /// Full-screen flat sprite drawn for the local player; its alpha fades in while dead and
        /// out after respawn.
        /// </summary>
        private Renderer.SpriteInstance m_blackBack;
        private int m_iWalkIndex;

        /// <summary>
        /// Builds one player. isLocal marks the player controlled on this machine, and networkID is
        /// matched against gamer Ids to choose a remote player's avatar. For a remote player with
        /// preLoad set, a default avatar is loaded now, and FinishLoadInit has to be called later
        /// to load the gamer's own avatar.
        /// </summary>
        public NetworkablePlayer(QuickEditor screen, bool isLocal, byte networkID, string name, bool preLoad)
            : base(0.9f, 1.8f, 0.9f, true, true, (int)OBJECT_GROUPS.PLAYER)
        {
            // Scaled to 2000 by 2000 so it covers the view and drawn as a flat colour; Draw
            // controls its alpha.
            m_blackBack = TextureContainer.GetSprite("images/whitesquare", new Vector2(), 10000);
            m_blackBack.FlatColor = true;
            m_blackBack.SurfaceScale = new Vector2(2000, 2000);
            m_blackBack.Color = Color.White;
            PlayerName = name;
            {
                m_blocksAvail = new List<int>();
                for (int i = 0; i < 64; i++)
                {
                    m_blocksAvail.Add(0);
                }
            }
            m_fWalkTimer = 0;
            m_iShootEffectTimer = 0;
            m_kills = 0;
            m_deaths = 0;
            m_iDeathTimer = 0;
            m_fAnimTimer = 0;
            ID = networkID;
            m_orientation = Matrix.Identity;
            m_commands = new List<NetworkableCommands>();
            m_localCommands = new List<NetworkableCommands>();
            m_leftThumb = new Vector2();
            m_rightThumb = new Vector2();
            m_iNoKillTimer = 0;
            m_bIsLocal = isLocal;
            m_Screen = screen;
            m_playerRep = new CubePrimitive(SceneRenderer.GetGraphicsDevice(), 63);
            m_shootCone = new ConePrimitive(SceneRenderer.GetGraphicsDevice());
            m_color = new Color(1, 1, 1);
            m_avatar = new AnimatedAvatarHandler();
            m_avatar.LoadContent(m_Screen.Game.Content);
            // The local player, or any player when no network session exists, gets the default
            // avatar. A remote player's avatar comes from the gamer whose Id equals networkID; if
            // no gamer matches, no avatar is loaded here.
            if (isLocal || !Networking.NetworkHandler.IsNetworked)
            {
                m_avatar.LoadAvatar();
            }
            else
            {
                foreach (NetworkGamer gamer in Networking.NetworkHandler.AllGamers)
                {
                    if (gamer.Id == networkID)
                    {
                        if (preLoad)
                        {
                            m_avatar.LoadAvatar();
                        }
                        else
                        {
                            m_avatar.LoadAvatar(gamer);
                        }
                    }
                }
            }
            // Set to one so the very first SetLocalCommands call already sends full state.
            m_iWaitDelay = 1;
            m_gunModelID = CharacterModelsContainer.GetModelIndex("images/machinegun");

            //SOUND EFFECTS:
            m_shoot = SoundManager.GetSoundEffect("sounds/fire");
            m_walk = new List<SoundEffect>();
            for (int a = 1; a <= 5; a++)
            {
                m_walk.Add(SoundManager.GetSoundEffect("sounds/Footstep_Concrete_0" + a));
            }
            m_fallSound = SoundManager.GetSoundEffect("sounds/fall");
        }

        /// <summary>
        /// Loads the avatar of the gamer whose Id equals ID, replacing the default avatar the
        /// constructor loaded when preLoad was set. If no gamer matches, nothing changes.
        /// </summary>
        public void FinishLoadInit()
        {
            foreach (NetworkGamer gamer in Networking.NetworkHandler.AllGamers)
            {
                if (gamer.Id == ID)
                {
                    m_avatar.LoadAvatar(gamer);
                }
            }
        }

        /// <summary>
        /// The setter is public because Damage raises the kill count on the shooter's object.
        /// </summary>
        public short Kills
        {
            get
            {
                return m_kills;
            }
            set
            {
                m_kills = value;
            }
        }

        /// <summary>
        /// Applies every queued incoming command in list order, then empties the queue. GRAB_BLOCK
        /// removes the block on every machine, while DESTROY_BLOCK and PLACE_BLOCK act only on the
        /// host. Later commands of a kind overwrite earlier ones; with two LOCATION entries in the
        /// queue, the second position wins.
        /// </summary>
        public void ProcessCommands(TimeTracker gameTime)
        {
            for (int i = 0; i < m_commands.Count; i++)
            {
                switch (m_commands[i].commandType)
                {

                    case COMMAND_TYPES.GRAB_BLOCK:
                        {
                            m_Screen.RemoveBlockIndex(m_commands[i].s);
                        }
                        break;
                    case COMMAND_TYPES.DESTROY_BLOCK:
                        {
                            if (m_Screen.IsHost)
                            {
                                // A fresh random short in 0..0x7FFF is passed here, not the s
                                // field of the command; WriteCommand does not send s for this kind
                                // either.
                                m_Screen.ClearBlock(
                                    m_commands[i].xPos,
                                    m_commands[i].yPos,
                                    m_commands[i].zPos,
                                    (short)RandomGen.GetRandInt(0, 0x7FFF));
                            }
                        }
                        break;
                    case COMMAND_TYPES.PLACE_BLOCK:
                        {
                            if (m_Screen.IsHost)
                            {
                                blockdata dat = new blockdata();
                                // Only the block type travels with PLACE_BLOCK; the other
                                // blockdata fields keep their defaults.
                                dat.type = m_commands[i].b;
                                m_Screen.AddBlock(
                                    m_commands[i].xPos,
                                    m_commands[i].yPos,
                                    m_commands[i].zPos,
                                    dat);
                            }
                        }
                        break;
                    case COMMAND_TYPES.MOVE_INPUT:
                        {
                            m_leftThumb = m_commands[i].v2;
                        }
                        break;
                    case COMMAND_TYPES.LOOK_INPUT:
                        {
                            m_rightThumb = m_commands[i].v2;
                        }
                        break;
                    case COMMAND_TYPES.EFFECT:
                        {
                            // On a remote player AddEffect only plays the effect, so a received
                            // EFFECT is not queued to be sent again.
                            AddEffect(m_commands[i].b);
                        }
                        break;
                    case COMMAND_TYPES.DAMAGE_OTHER:
                        {
                            // The amount comes from the f field. That is the real amount for
                            // commands queued on this machine, but 1 for commands decoded by
                            // ReadData, because the amount is not written to the packet.
                            m_Screen.DamagePlayer(m_commands[i].f, m_commands[i].b, this);
                        }
                        break;
                    case COMMAND_TYPES.ORIENTATION:
                        {
                            m_yaw = m_commands[i].v2.X;
                            m_pitch = m_commands[i].v2.Y;
                            // Rebuilds the orientation from the received yaw and pitch. Update
                            // then keeps turning a remote player from its look stick until the
                            // next ORIENTATION arrives.
                            m_orientation = Matrix.CreateFromYawPitchRoll(
                                m_commands[i].v2.X,
                                m_commands[i].v2.Y,
                                0);
                        }
                        break;
                    case COMMAND_TYPES.SCORE:
                        {
                            m_kills = m_commands[i].s;
                            m_deaths = m_commands[i].s2;
                        }
                        break;
                    case COMMAND_TYPES.LOCATION:
                        {
                            Position = m_commands[i].v3;
                        }
                        break;
                    case COMMAND_TYPES.VELOCITY:
                        {
                            Velocity = m_commands[i].v3;
                        }
                        break;
                    case COMMAND_TYPES.IS_DEAD:
                        {
                            // The sender queues IS_DEAD on every frame while its own timer runs,
                            // so each arrival restarts this copy's 3000 ms timer. The copy
                            // therefore stays dead until 3 seconds after the last arrival.
                            m_iDeathTimer = 3000;
                            // The type check stops every repeated IS_DEAD from restarting the
                            // death animation from its first frame.
                            if (m_avatar.AnimType != AnimationType.DEATH)
                            {
                                m_avatar.PlayAnimation(AnimationType.DEATH);
                            }
                        }
                        break;
                    case COMMAND_TYPES.SHOW_FINAL:
                        {
                            m_Screen.ShowFinalScores = true;
                        }
                        break;
                }
            }
            m_commands.Clear();
        }

        /// <summary>
        /// Shows one shot as 30 particles and a shot sound at this player. A local player also
        /// queues an EFFECT command carrying the byte, so peers show the same shot on their copy;
        /// the byte is only forwarded here.
        /// </summary>
        public void AddEffect(byte b)
        {
            if (m_bIsLocal)
            {
                NetworkableCommands command = new NetworkableCommands();
                command.b = b;
                command.commandType = COMMAND_TYPES.EFFECT;
                AddLocalCommand(command);
            }
            m_iShootEffectTimer = 50;
            // Each particle starts one unit ahead of the player and moves at speed 15. Its
            // direction is turned by a random yaw of up to 0.3 radians and a random rotation of up
            // to 0.3 radians about the camera's right axis.
            for (int i = 0; i < 30; i++)
            {
                Matrix randYaw = Matrix.CreateFromYawPitchRoll(RandomGen.GetRand(-.3f, .3f), 0, 0);
                randYaw *= Matrix.CreateFromAxisAngle(m_Screen.Camera.Right, RandomGen.GetRand(-.3f, .3f));
                Vector3 forward = m_orientation.Forward;
                // A remote player's forward is flattened onto the ground plane, so its shots fly
                // level whatever its pitch; its muzzle offset is also halved to 0.2.
                if (!m_bIsLocal)
                {
                    forward.Y = 0;
                    forward.Normalize();
                }
                Vector3 offset = new Vector3(0, .4f, 0);
                if (!m_bIsLocal)
                {
                    offset /= 2;
                }
                ParticlePool.AddParticle(Position + offset + forward, Vector3.Transform(forward, randYaw) * 15, m_Screen.Camera.ViewMatrix, m_bIsLocal);
            }
            // Volume falls with the square of the distance from the camera and reaches silence at
            // 100 units. At 0 units it is 0.5; at 50 units it is 0.5 * 0.5 * 0.5 = 0.125.
            float d = (Position - m_Screen.Camera.Position).Length();
            if (d < 100)
            {
                SoundManager.AddSoundToPlay(m_shoot, .5f * ((1 - d / 100) * (1 - d / 100)), RandomGen.GetRand(-.3f, .3f));
            }
        }

        /// <summary>
        /// Requests removal of the block at x, y, z. On the host the command goes into the incoming
        /// queue and the next ProcessCommands applies it. On a client it goes only into the
        /// outgoing queue for the host, so nothing changes locally here.
        /// </summary>
        public void ClearBlock(int x, int y, int z)
        {
            NetworkableCommands command = new NetworkableCommands();
            command.xPos = x;
            command.yPos = y;
            command.zPos = z;
            command.s = (short)RandomGen.GetRandInt(0, 0x7FFF);
            command.commandType = COMMAND_TYPES.DESTROY_BLOCK;
            if (m_Screen.IsHost)
            {
                AddCommand(command);
            }
            else
            {
                AddLocalCommand(command);
            }
        }

        /// <summary>
        /// Queues a hit on hitPlayer, by ID, into both queues. The incoming copy applies the full
        /// dmg here through the screen, while peers receive an amount of 1. Nothing happens in
        /// level builder mode.
        /// </summary>
        public void DamageEnemy(float dmg, NetworkablePlayer hitPlayer)
        {
            if (!m_Screen.IsLevelBuilder)
            {
                NetworkableCommands command = new NetworkableCommands();
                command.b = hitPlayer.ID;
                command.f = dmg;
                command.commandType = COMMAND_TYPES.DAMAGE_OTHER;
                AddLocalCommand(command);
                AddCommand(command);
            }
        }

        /// <summary>
        /// Decodes one packet from this player's peer into the incoming queue. Two mask bytes come
        /// first, and both zero means the rest is level data for the screen. Otherwise bit k of the
        /// first byte marks command kind k and bit k of the second marks kind k+8. A count follows
        /// for each marked kind, and then the payloads, both in rising kind order. Kinds with no
        /// payload, such as IS_DEAD and SHOW_FINAL, only add entries.
        /// </summary>
        public void ReadData(PacketReader reader)
        {
            byte c1 = reader.ReadByte();
            byte c2 = reader.ReadByte();
            if (c1 == 0 && c2 == 0)
            {
                m_Screen.LoadLevelPacket(reader);
                return;
            }
            // Commands already in the queue are kept; only entries added from this index on get
            // payloads read below.
            int startCommand = m_commands.Count;
            for (int i = 0; i < (int)(COMMAND_TYPES.MAX_COMMAND); i++)
            {
                int idx = i % 8;
                // Bit for this kind within its byte; for example, kind 10 is tested in the second
                // byte with idx 2, which gives mask 4.
                byte compare = (byte)Math.Pow(2, idx);
                if (i < 8)
                {
                    if ((c1 & compare) == compare)
                    {
                        // After the two bytes, each kind set in them has a count of how many of
                        // it follow.
                        byte count = reader.ReadByte();
                        for (int n = 0; n < count; n++)
                        {
                            NetworkableCommands command = new NetworkableCommands();
                            command.commandType = (COMMAND_TYPES)i;
                            m_commands.Add(command);
                        }
                    }
                }
                else
                {
                    if ((c2 & compare) == compare)
                    {
                        byte count = reader.ReadByte();
                        for (int n = 0; n < count; n++)
                        {
                            NetworkableCommands command = new NetworkableCommands();
                            command.commandType = (COMMAND_TYPES)i;
                            m_commands.Add(command);
                        }
                    }
                }
            }
            // Entries were added grouped by kind in rising order, the same order WriteData uses
            // for payloads, so reading them in list order lines up with the stream.
            for (int i = startCommand; i < m_commands.Count; i++)
            {
                NetworkableCommands command = m_commands[i];
                switch (command.commandType)
                {

                    case COMMAND_TYPES.GRAB_BLOCK:
                        {
                            command.s = reader.ReadInt16();
                        }
                        break;
                    case COMMAND_TYPES.DESTROY_BLOCK:
                        {
                            command.xPos = reader.ReadInt32();
                            command.yPos = reader.ReadInt32();
                            command.zPos = reader.ReadInt32();
                        }
                        break;
                    case COMMAND_TYPES.PLACE_BLOCK:
                        {
                            command.b = reader.ReadByte();
                            command.xPos = reader.ReadInt32();
                            command.yPos = reader.ReadInt32();
                            command.zPos = reader.ReadInt32();
                        }
                        break;
                    case COMMAND_TYPES.MOVE_INPUT:
                        {
                            command.v2 = reader.ReadVector2();
                        }
                        break;
                    case COMMAND_TYPES.LOOK_INPUT:
                        {
                            command.v2 = reader.ReadVector2();
                        }
                        break;
                    case COMMAND_TYPES.EFFECT:
                        {
                            command.b = reader.ReadByte();
                        }
                        break;
                    case COMMAND_TYPES.DAMAGE_OTHER:
                        {
                            command.b = reader.ReadByte();
                            // The amount is not in the packet, so every received hit counts as 1.
                            command.f = 1;
                        }
                        break;
                    case COMMAND_TYPES.ORIENTATION:
                        {
                            command.v2 = reader.ReadVector2();
                        }
                        break;
                    case COMMAND_TYPES.SCORE:
                        {
                            command.s = reader.ReadInt16();
                            command.s2 = reader.ReadInt16();
                        }
                        break;
                    case COMMAND_TYPES.LOCATION:
                        {
                            command.v3 = reader.ReadVector3();
                        }
                        break;
                    case COMMAND_TYPES.VELOCITY:
                        {
                            command.v3 = reader.ReadVector3();
                        }
                        break;
                }
                //Copy back
                m_commands[i] = command;
            }
        }

        /// <summary>
        /// Encodes the outgoing queue in the layout ReadData expects and does not clear it. It
        /// returns true unless the queue holds at least one ORIENTATION, PLACE_BLOCK, DAMAGE_OTHER,
        /// GRAB_BLOCK, DESTROY_BLOCK or MOVE_INPUT command.
        /// </summary>
        public bool WriteData(PacketWriter writer)
        {
            bool isUnreliable = true;

            byte c1, c2;
            c1 = 0;
            c2 = 0;
            // Sets one bit per kind present. Kinds 0 to 7 go into c1, and kinds from 8 go into c2
            // shifted down by 8, so kind 9 sets value 2 in c2. An empty queue writes two zero
            // bytes, which ReadData reads as level data. SetLocalCommands adds at least two
            // commands on each call.
            for (int i = 0; i < m_localCommands.Count; i++)
            {
                if ((int)m_localCommands[i].commandType < 8)
                {
                    c1 |= (byte)Math.Pow(2, (int)m_localCommands[i].commandType);
                }
                else
                {
                    int j = (int)m_localCommands[i].commandType - 8;
                    c2 |= (byte)Math.Pow(2, j);
                }
            }
            writer.Write(c1);
            writer.Write(c2);
            // For each kind present, in kind order, how many of it follow, since a frame can
            // hold two of a kind, such as two blocks grabbed.
            for (int i = 0; i < (int)(COMMAND_TYPES.MAX_COMMAND); i++)
            {
                byte count = 0;
                for (int j = 0; j < m_localCommands.Count; j++)
                {
                    if ((int)m_localCommands[j].commandType == i)
                    {
                        count++;
                    }
                }
                if (count > 0)
                {
                    writer.Write(count);
                }
            }
            // Payloads are written grouped by kind in rising order, not in queue order, so the
            // reader can pair them with the entries it built from the counts.
            for (int i = 0; i < (int)(COMMAND_TYPES.MAX_COMMAND); i++)
            {
                for (int j = 0; j < m_localCommands.Count; j++)
                {
                    if ((int)m_localCommands[j].commandType == i)
                    {
                        if (i == (int)COMMAND_TYPES.ORIENTATION ||
                            i == (int)COMMAND_TYPES.PLACE_BLOCK ||
                            i == (int)COMMAND_TYPES.DAMAGE_OTHER ||
                            i == (int)COMMAND_TYPES.GRAB_BLOCK ||
                            i == (int)COMMAND_TYPES.DESTROY_BLOCK ||
                            i == (int)COMMAND_TYPES.MOVE_INPUT)
                        {
                            isUnreliable = false;
                        }
                        WriteCommand(m_localCommands[j], writer);
                    }
                }
            }

            return isUnreliable;
        }

        /// <summary>
        /// Writes only the payload of one command, because the mask bytes carry its kind. The
        /// fields and their order for each kind have to match what ReadData reads. DAMAGE_OTHER
        /// writes only the target ID, and kinds without a case here write nothing.
        /// </summary>
        public void WriteCommand(NetworkableCommands command, PacketWriter writer)
        {
            switch (command.commandType)
            {

                case COMMAND_TYPES.GRAB_BLOCK:
                    {
                        writer.Write(command.s);
                    }
                    break;
                case COMMAND_TYPES.DESTROY_BLOCK:
                    {
                        writer.Write(command.xPos);
                        writer.Write(command.yPos);
                        writer.Write(command.zPos);
                    }
                    break;
                case COMMAND_TYPES.PLACE_BLOCK:
                    {
                        writer.Write(command.b);
                        writer.Write(command.xPos);
                        writer.Write(command.yPos);
                        writer.Write(command.zPos);
                    }
                    break;
                case COMMAND_TYPES.MOVE_INPUT:
                    {
                        writer.Write(command.v2);
                    }
                    break;
                case COMMAND_TYPES.LOOK_INPUT:
                    {
                        writer.Write(command.v2);
                    }
                    break;
                case COMMAND_TYPES.EFFECT:
                    {
                        writer.Write(command.b);
                    }
                    break;
                case COMMAND_TYPES.DAMAGE_OTHER:
                    {
                        writer.Write(command.b);
                    }
                    break;
                case COMMAND_TYPES.ORIENTATION:
                    {
                        writer.Write(command.v2);
                    }
                    break;
                case COMMAND_TYPES.SCORE:
                    {
                        writer.Write(command.s);
                        writer.Write(command.s2);
                    }
                    break;
                case COMMAND_TYPES.LOCATION:
                    {
                        writer.Write(command.v3);
                    }
                    break;
                case COMMAND_TYPES.VELOCITY:
                    {
                        writer.Write(command.v3);
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds one block of blockType to this player's stock. It also queues GRAB_BLOCK with the
        /// block index into both queues, so the block is removed here by ProcessCommands and is
        /// also sent. blockType must be below 64, the size of m_blocksAvail.
        /// </summary>
        public void AddBlockAmmo(byte blockType, short index)
        {
            m_blocksAvail[blockType] += 1;
            NetworkableCommands command = new NetworkableCommands();
            command.commandType = COMMAND_TYPES.GRAB_BLOCK;
            command.s = index;
            AddLocalCommand(command);
            AddCommand(command);
        }

        /// <summary>
        /// The count is not checked against zero here and can go negative.
        /// </summary>
        public void SubtractBlockAmmo(byte blockType)
        {
            m_blocksAvail[blockType] -= 1;
        }

        public int BlockAmmoAvail(byte blockType)
        {
            return m_blocksAvail[blockType];
        }

        /// <summary>
        /// Queues a command for the next ProcessCommands on this machine.
        /// </summary>
        public void AddCommand(NetworkableCommands c)
        {
            m_commands.Add(c);
        }

        /// <summary>
        /// Queues a command for the next WriteData.
        /// </summary>
        public void AddLocalCommand(NetworkableCommands c)
        {
            m_localCommands.Add(c);
        }

        /// <summary>
        /// Fills the outgoing queue for one frame of the local player. Both sticks go out on every
        /// call. SHOW_FINAL goes out while the screen shows final scores, and IS_DEAD goes out on
        /// every call while the death timer runs. Full state goes out when the countdown hits zero;
        /// for example, the first call sends it and resets the count to 10, so the next full state
        /// goes out on the eleventh call.
        /// </summary>
        public void SetLocalCommands()
        {
            NetworkableCommands command;
            command = new NetworkableCommands();
            command.commandType = COMMAND_TYPES.MOVE_INPUT;
            command.v2 = m_leftThumb;
            m_localCommands.Add(command);
            command = new NetworkableCommands();
            command.commandType = COMMAND_TYPES.LOOK_INPUT;
            command.v2 = m_rightThumb;
            m_localCommands.Add(command);
            if (m_Screen.ShowFinalScores)
            {
                command = new NetworkableCommands();
                command.commandType = COMMAND_TYPES.SHOW_FINAL;
                m_localCommands.Add(command);
            }
            m_iWaitDelay--;
            if (m_iWaitDelay == 0)
            {
                m_iWaitDelay = 10;

                command = new NetworkableCommands();
                command.commandType = COMMAND_TYPES.LOCATION;
                command.v3 = Position;
                m_localCommands.Add(command);
                command = new NetworkableCommands();
                command.commandType = COMMAND_TYPES.ORIENTATION;
                command.v2 = new Vector2(m_yaw, m_pitch);
                m_localCommands.Add(command);
                command = new NetworkableCommands();
                command.commandType = COMMAND_TYPES.VELOCITY;
                command.v3 = m_vVelocity;
                m_localCommands.Add(command);
                command = new NetworkableCommands();
                command.commandType = COMMAND_TYPES.SCORE;
                command.s = m_kills;
                command.s2 = m_deaths;
                m_localCommands.Add(command);
            }
            if (m_iDeathTimer > 0)
            {
                command = new NetworkableCommands();
                command.commandType = COMMAND_TYPES.IS_DEAD;
                m_localCommands.Add(command);
            }
        }

        public void ClearLocalCommands()
        {
            m_localCommands.Clear();
        }

        /// <summary>
        /// Applies a hit from shooter. Any positive damage sets m_color to red. If the player is
        /// not already dead, the shooter gets a kill and this player is protected for 3000 ms. Only
        /// the local player counts its own death and starts the death timer and animation; remote
        /// copies learn these from IS_DEAD and SCORE commands.
        /// </summary>
        public void Damage(float damage, NetworkablePlayer shooter)
        {
            if (damage > 0)
            {
                m_color = Color.Red;
                if (m_iDeathTimer <= 0)
                {
                    shooter.Kills += 1;
                    m_iNoKillTimer = 3000;
                    if (m_bIsLocal)
                    {
                        m_deaths += 1;
                        m_iDeathTimer = 3000;
                        m_avatar.PlayAnimation(AnimationType.DEATH);
                    }
                }
            }
        }

        public bool Dead
        {
            get
            {
                return m_iDeathTimer > 0;
            }
        }

        public bool CanDamage()
        {
            return m_iNoKillTimer <= 0;
        }

        /// <summary>
        /// The same death handling as a lethal hit on the local player, with no shooter credited;
        /// remote copies ignore it.
        /// </summary>
        public void SuicideInternal()
        {
            if (m_bIsLocal)
            {
                m_iNoKillTimer = 3000;
                m_deaths += 1;
                m_iDeathTimer = 3000;
                m_avatar.PlayAnimation(AnimationType.DEATH);
            }
        }

        /// <summary>
        /// Kills this player through the normal damage path. A DAMAGE_OTHER command aimed at its
        /// own ID with 100 damage goes into both queues, so the screen applies it here and peers
        /// receive it with an amount of 1. It also plays the fall sound at volume 0.4.
        /// </summary>
        public void Suicide()
        {
            NetworkableCommands c = new NetworkableCommands();
            c.b = ID;
            c.f = 100;
            c.commandType = COMMAND_TYPES.DAMAGE_OTHER;
            AddLocalCommand(c);
            AddCommand(c);
            SoundManager.AddSoundToPlay(m_fallSound, .4f);
        }

        public int Deaths
        {
            get
            {
                return m_deaths;
            }
        }

        public bool DrawSelf { get; set; }

        /// <summary>
        /// Sets the upward speed to 7, keeps the horizontal speed and plays a random footstep.
        /// Update subtracts 10 from the vertical speed per second.
        /// </summary>
        public void Jump()
        {
            Velocity = new Vector3(Velocity.X, 7, Velocity.Z);
            SoundManager.AddSoundToPlay(m_walk[RandomGen.GetRandInt(0,m_walk.Count)]);
        }

        public void SetLeftStick(Vector2 v)
        {
            m_leftThumb = v;
        }

        public void SetRightStick(Vector2 v)
        {
            m_rightThumb = v;
        }

        /// <summary>
        /// Advances the player by one frame, counting timers down in milliseconds. When the death
        /// timer runs out, the player respawns at the screen's respawn point; remote players
        /// respawn 200 units higher. Horizontal velocity is rebuilt from the left stick on every
        /// frame, so movement stops when the stick is released. Vertical velocity carries over and
        /// loses 10 per second. base.Update runs last, after the velocity is set.
        /// </summary>
        public override void Update(TimeTracker gameTime)
        {
            if (m_iNoKillTimer > 0)
            {
                m_iNoKillTimer -= gameTime.ElapsedMilli;
            }
            if (m_iDeathTimer > 0)
            {
                m_iDeathTimer -= gameTime.ElapsedMilli;
                if (m_iDeathTimer <= 0)
                {
                    Position = m_Screen.GetRespawnPoint();
                    if (!m_bIsLocal)
                    {
                        Position += new Vector3(0, 200, 0);
                    }
                    m_avatar.PlayAnimation(AnimationType.WALK);
                }
            }
            m_iShootEffectTimer -= gameTime.ElapsedMilli;
            Vector3 zeroX = Velocity;
            zeroX.X = 0;
            zeroX.Z = 0;
            Velocity = zeroX;
            // Dead players keep their last orientation. The local player copies the camera, while
            // a remote player is turned by its look stick; for example, a stick X of 0.5 held for
            // 2 seconds adds 1 radian of yaw.
            if (m_iDeathTimer <= 0)
            {
                if (m_bIsLocal)
                {
                    m_yaw = m_Screen.Camera.Yaw;
                    m_pitch = m_Screen.Camera.Pitch;
                    m_orientation = Matrix.CreateFromYawPitchRoll(
                        m_Screen.Camera.Yaw,
                        m_Screen.Camera.Pitch,
                        0);
                }
                else
                {
                    m_yaw += gameTime.FractionOfSecond * m_rightThumb.X;
                    m_pitch += gameTime.FractionOfSecond * m_rightThumb.Y;
                    m_orientation = Matrix.CreateFromYawPitchRoll(
                    m_yaw,
                    m_pitch,
                    0);
                }
            }
            // Forward is flattened and renormalized, so looking up or down does not slow walking;
            // the right vector is flattened but not renormalized. With the stick fully forward,
            // the horizontal speed is 10 units per second.
            Vector3 forward = m_orientation.Forward;
            forward.Y = 0;
            forward.Normalize();
            Vector3 toRight = m_orientation.Right;
            toRight.Y = 0;
            Velocity += m_leftThumb.Y * forward * 10;
            Velocity += m_leftThumb.X * toRight * 10;

            Velocity -= new Vector3(0, gameTime.FractionOfSecond * 10, 0); //10 m/s^2
            if (m_iDeathTimer > 0)
            {
                Velocity = new Vector3(0, Velocity.Y, 0); //no X or Z movement
            }
            // Falling below Y = -20 kills the local player. The no-kill and death timers keep it
            // from repeating while that death is in progress.
            if (Position.Y < -20 && m_iNoKillTimer <= 0 && m_iDeathTimer <= 0 && m_bIsLocal)
            {
                Suicide();
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Plays footsteps from the horizontal distance moved since oldPos. A move counts only if
        /// it is under 5 units, the player is on the ground and the speed is above 0.1; a larger
        /// move, or standing still, resets the counter. For example, at 0.2 units per call the
        /// counter passes 2.5 on the 13th call, which plays a step and keeps the remaining 0.1.
        /// </summary>
        public void UpdateChangedPos(Vector3 oldPos)
        {
            Vector3 vec = oldPos - Position; vec.Y = 0; float d = vec.Length();
            if (d < 5 && OnGround)
            {
                if (Velocity.Length() > .1f)
                {
                    m_fWalkTimer += d;
                    if (m_fWalkTimer > WALK_DIST_CLICK)
                    {
                        m_fWalkTimer -= WALK_DIST_CLICK;
                        float distToCamera = (Position - m_Screen.Camera.Position).Length();
                        if (distToCamera < 50)
                        {
                            // Volume falls linearly with camera distance, giving 0.6 at 20 units;
                            // no step plays from 50 units on.
                            SoundManager.AddSoundToPlay(m_walk[RandomGen.GetRandInt(0, m_walk.Count)], 1 - distToCamera / 50);
                            m_iWalkIndex += 1;
                            if (m_iWalkIndex >= m_walk.Count)
                            {
                                m_iWalkIndex = 0;
                            }
                        }
                    }
                }
                else
                {
                    m_fWalkTimer = 0;
                }
            }
            else
            {
                m_fWalkTimer = 0;
            }
        }

        /// <summary>
        /// Advances the avatar animation, then copies its pose. Bones 25, 20, 28, 22 and GUN_BONE
        /// are replaced with fixed matrices over whatever the animation set, and the pose is handed
        /// back. The result also sets the world transform and picks walk or idle.
        /// </summary>
        private void ModifyAvatarPose(TimeTracker gameTime)
        {
            m_avatar.Update(gameTime.GameTime.ElapsedGameTime);

            poseList.Clear();

            ReadOnlyCollection<Matrix> pose = m_avatar.Pose;

            for (int i = 0; i < pose.Count; i++)
            {
                poseList.Add(pose[i]);
            }

            // These indexes need a pose of at least 37 bones.
            poseList[25] = Matrix.Identity;
            poseList[20] = Matrix.CreateRotationZ(-(float)Math.PI / 2 - .2f) * Matrix.CreateRotationX(-(float)Math.PI / 2 + .6f);
            poseList[28] = Matrix.CreateRotationY((float)Math.PI / 2 + .5f);
            poseList[22] = Matrix.CreateRotationZ((float)Math.PI / 2 - .6f) * Matrix.CreateRotationX(.7f) * Matrix.CreateRotationY(-.4f);
            poseList[GUN_BONE] = Matrix.Identity;

            m_avatar.SetPose(poseList);

            // World transform: scale by 1/height to one unit (120 when there is no description),
            // turn by yaw, scale to Size.Y, move to Position, then lower by half of Size.Y from
            // the box centre.
            float exactHeight = 120.0f;
            if (m_avatar.Description != null)
            {
                exactHeight = m_avatar.Description.Height;
            } 
            if (m_avatar.Renderer != null)
            {
                m_avatar.World =
                    Matrix.CreateScale(1.0f / exactHeight) *
                    Matrix.CreateRotationY(m_yaw) *
                    Matrix.CreateScale(Size.Y) *
                    Matrix.CreateTranslation(Position) *
                    Matrix.CreateTranslation(new Vector3(0, -Size.Y/2, 0));

            }
            m_avatar.UpdateJointPositions();
            // While alive, the animation follows speed: above 1 the avatar walks, otherwise it
            // idles. The type check keeps the animation from restarting on every frame.
            if (m_iDeathTimer <= 0)
            {
                if (Velocity.Length() > 1)
                {
                    if (m_avatar.AnimType != AnimationType.WALK)
                    {
                        m_avatar.PlayAnimation(AnimationType.WALK);
                    }
                }
                else if(m_avatar.AnimType != AnimationType.IDLE)
                {
                    m_avatar.PlayAnimation(AnimationType.IDLE);
                }
            }
        }

        /// <summary>
        /// Draws the avatar when DrawSelf is set, then the gun. The local player gets a
        /// first-person gun fixed to the camera plus the fading full-screen sprite. A remote player
        /// gets a gun attached to GUN_BONE of its avatar.
        /// </summary>
        public void Draw(TimeTracker gameTime)
        {
            if (DrawSelf)
            {
                ModifyAvatarPose(gameTime);
                if (m_avatar.Renderer != null)
                {
                    m_avatar.View = m_Screen.Camera.ViewMatrix;
                    m_avatar.Projection = m_Screen.Camera.ProjectionMatrix;
                    m_avatar.Draw();
                }
            }
            if (m_bIsLocal)
            {
                // The bob phase advances 5 radians per second while speed squared exceeds 1; the
                // gun then rises and falls by 0.05 units with its sine.
                if (m_vVelocity.LengthSquared() > 1)
                {
                    m_fAnimTimer += gameTime.FractionOfSecond * 5;
                }
                // The gun is built in camera space: scaled, pushed 3 units ahead and placed down
                // and to the right, turned by pitch plus 0.1 and by yaw, then moved to the camera
                // position.
                Matrix gunWorld = Matrix.CreateScale(.07f, .07f, .09f) * Matrix.CreateTranslation(new Vector3(.5f, -.9f + .05f * (float)Math.Sin(m_fAnimTimer), -3)) * Matrix.CreateRotationX(m_pitch + .1f) * Matrix.CreateRotationY(m_yaw) * Matrix.CreateTranslation(m_Screen.Camera.Position);
                CharacterModelsContainer.GetAnimComponent(m_gunModelID).OptimizedFrames[0].Draw(gunWorld, m_Screen.Camera.ViewMatrix, m_Screen.Camera.ProjectionMatrix, Color.White, 62, m_Screen.Camera.Position, true);
                // Alpha changes by 4 per second, so a full fade takes a quarter of a second.
                if (m_iDeathTimer > 0 && m_blackBack.Alpha < 1)
                {
                    m_blackBack.Alpha += gameTime.FractionOfSecond * 4;
                }
                else if(m_iDeathTimer <= 0 && m_blackBack.Alpha > 0)
                {
                    m_blackBack.Alpha -= gameTime.FractionOfSecond * 4;
                }
                m_blackBack.Draw(gameTime);
            }
            else
            {
                if (m_avatar.Renderer != null)
                {
                    Matrix gunWorld;
                    // The idle pose uses angles 0.2, 0.2 and 0.3 radians smaller than the walking
                    // pose.
                    if (m_avatar.AnimType == AnimationType.IDLE)
                    {
                        gunWorld = Matrix.CreateTranslation(-1.5f, -2, -19) * Matrix.CreateFromYawPitchRoll(gunYaw - .2f, gunPitch - .2f, gunRoll - .3f) * Matrix.CreateScale(.04f, .04f, .04f) *
                            m_avatar.BonesWorldSpace((AvatarBone)GUN_BONE);
                    }
                    else
                    {
                        gunWorld = Matrix.CreateTranslation(-1.5f, -2, -19) * Matrix.CreateFromYawPitchRoll(gunYaw, gunPitch, gunRoll) * Matrix.CreateScale(.04f, .04f, .04f) *
                            m_avatar.BonesWorldSpace((AvatarBone)GUN_BONE);
                    }
                    CharacterModelsContainer.GetAnimComponent(m_gunModelID).OptimizedFrames[0].Draw(gunWorld, m_Screen.Camera.ViewMatrix, m_Screen.Camera.ProjectionMatrix, Color.White, 62, m_Screen.Camera.Position, false);
                }

            }
        }
    }
}
