/*
 * Builds the in-game controls for a player in the block editor/play screen, covering movement,
 * block placement, block-type selection, shooting and jumping. The main menu maps pad buttons to
 * private action methods. While the left shoulder is held, a second menu containing only that
 * button takes over, and Draw shows a radial picker that sets the selected block type. Update ages
 * the placement cooldown, keeps a block type with ammo selected, and recomputes the aimed
 * placement cell. CreateBlock and Draw both rely on that cell. Placement turns into a network
 * command that is queued through the player, by the host path or the local path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Menu;
using Menu.Tools;
using MapTools;
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MathTools;
using Primitives3D;
using PixelAnimator3d;

namespace Screens
{
    public class PlayerTools
    {
        /// <summary>
        /// Minimum milliseconds between placements while the create trigger is held in
        /// level-builder mode. It is also used as the level-builder gun's first constructor
        /// argument.
        /// </summary>
        private const int CREATE_TIME = 250;
        private Menu.MenuContainer m_menu;
        private Menu.MenuContainer m_changeBlockMenu;
        private QuickEditor m_screen;
        private NetworkablePlayer m_player;
        private Gun m_gun;
        private int m_iCreateTimer;
        private bool m_bChangeBlock;
        private List<SpriteInstance> m_blocks;
        private List<SpriteInstance> m_blocksUsed;
        /// <summary>
        /// Parallel to m_blocksUsed: the tile index (block type minus one) of each tile shown in
        /// the picker.
        /// </summary>
        private List<int> m_blockTypes;
        private SpriteInstance m_arrow;
        private float m_fLastAngle;
        private string m_label = "No Blocks Available";
       
        /// <summary>
        /// Block types are 1-based: type t is drawn with m_blocks[t - 1].
        /// </summary>
        private byte m_selectedBlockType = 1;
        /// <summary>
        /// (-1, -1, -1) means no valid placement cell. Callers only test X &gt;= 0.
        /// </summary>
        private Vector3 m_nearestPos = new Vector3(-1, -1, -1);
        private CubePrimitive m_selCube = new Primitives3D.CubePrimitive(SceneRenderer.GetGraphicsDevice(), (byte)COLOR_TYPES.CUSTOM);
        public PlayerTools(QuickEditor screen, NetworkablePlayer p)
        {
            m_bChangeBlock = false;
            m_iCreateTimer = 0;
            
            m_screen = screen;
            m_player = p;

            m_blockTypes = new List<int>();

            GunDefinition g;
            // The level-builder gun does zero bullet damage and uses CREATE_TIME as its first
            // parameter; the play gun uses 300 instead.
            if (m_screen.IsLevelBuilder)
            {
                BulletDefinition bd = new BulletDefinition((byte)PenetratorTypes.AreaTrailingShot);
                bd.BulletDamage = 0.0f;
                g = new GunDefinition(CREATE_TIME, false, null, false, 0.0f, -1, 0.0f, 1, 1f, false, new Vector3(), new Vector3(), -1, new Vector3(), 1f, bd, 100, 100, 100);
            }
            else
            {
                g = new GunDefinition(300, false, null, false, 0.0f, -1, 0.0f, 1, 1f, false, new Vector3(), new Vector3(), -1, new Vector3(), 1f, new BulletDefinition((byte)PenetratorTypes.AreaTrailingShot), 100, 100, 100);
            }
            g.BulletDefinition.BulletGraphicIndex = CharacterModelsContainer.GetModelIndex("Models/quickcube");
            g.BulletDefinition.ShotSize = 0.2f;
            m_gun = GunBulletPool.SpawnGun(g);
            m_menu = new Menu.MenuContainer(null);
            m_menu.AddItem(new CharacterMotionController(m_screen, m_player));
            // The level builder places blocks repeatedly while LT is held, throttled by
            // CreateBlockHold. Normal play places one block per press.
            if (m_screen.IsLevelBuilder)
                m_menu.AddItem(new GenericHeldAcivator(Buttons.LeftTrigger, CreateBlockHold, "Create", BUTTON_TYPES.LT));
            else
                m_menu.AddItem(new GenericAcivator(Buttons.LeftTrigger, CreateBlock, "Create", BUTTON_TYPES.LT));
            m_menu.AddItem(new GenericHeldAcivator(Buttons.LeftShoulder, ChangeBlock, "Change Block", BUTTON_TYPES.LB));
            m_menu.AddItem(new GenericHeldAcivator(Buttons.RightTrigger, Shoot, "Shoot", BUTTON_TYPES.RT));
            m_menu.AddItem(new GenericAcivator(Buttons.Y, NilAction, "Change Weapon", BUTTON_TYPES.Y));
            m_menu.AddItem(new GenericAcivator(Buttons.A, Jump, "Jump", BUTTON_TYPES.A));
            m_menu.AddItem(new GenericAcivator(Buttons.RightShoulder, Jump, "Jump", BUTTON_TYPES.RB));
         
            m_menu.SetRenderScale();

            // Contains only the LB item, so while the picker is open every other action is
            // unreachable, and holding LB keeps the picker open.
            m_changeBlockMenu = new Menu.MenuContainer(null);
            m_changeBlockMenu.AddItem(new GenericHeldAcivator(Buttons.LeftShoulder, ChangeBlock, "Change Block", BUTTON_TYPES.LB));
            m_changeBlockMenu.SetRenderScale();

            m_blocks = new List<SpriteInstance>();
            m_arrow = TextureContainer.GetSprite("images/arrow", Vector2.Zero, 200);
            m_arrow.FlatColor = true;
            // Cuts 18 tiles of 128x128 from a sheet 8 tiles wide. For example, x = 9 gives column
            // 1, row 1, which is the rectangle at (128, 128).
            for(int x = 0; x < 18; ++x)
            {
                m_blocks.Add(TextureContainer.GetSprite("images/tiles", new Rectangle((x % 8) * 128, (x / 8) * 128, 128, 128), Vector2.Zero, 100));
                m_blocks.Last().WidthScale = 100;
            }

            m_blocksUsed = new List<SpriteInstance>();
            // Starting angle for the picker arrow, used until the stick first leaves the dead
            // zone.
            m_fLastAngle = (float)Math.PI;
        }
        private void NilAction()
        {
            
        }
        /// <summary>
        /// Sets m_nearestPos to the empty cell next to the block the camera aims at, within a range
        /// of 30. The cell is left at -1 if it overlaps the player, if one of the two cells below
        /// it is a COLLIDABLE_BLACK block, or if a COLLIDABLE_BLACK block is selected and either of
        /// the two cells above is occupied.
        /// </summary>
        public void GetAimBlockPosition()
        { 
            m_nearestPos = new Vector3(-1, -1, -1);
            Vector3 pos = m_screen.Camera.Position;
            Vector3 lookDir = m_screen.Camera.Forward * 10;

            Vector3 blankCell;
            // A near-zero forward vector cannot be normalized, so the search is skipped.
            if (lookDir.LengthSquared() < .01f)
            {
                blankCell = new Vector3(-1, -1, -1);
            }
            else
            {
                blankCell = m_screen.Level.FindNearestBlankAdjacent(pos, Vector3.Normalize(lookDir), 30);
            }
            if (blankCell.X >= 0)
            {
                blankCell.X = (int)blankCell.X;
                blankCell.Y = (int)blankCell.Y;
                blankCell.Z = (int)blankCell.Z;

                // The cell is rejected only when it is close on all three axes. For example, with
                // the player at (5.3, 2, 5.1), the cell (5, 2, 6) is accepted because the Z gap of
                // 0.9 exceeds 0.8.
                if (Math.Abs(m_player.Position.X - blankCell.X) > .8f ||
                   Math.Abs(m_player.Position.Y - blankCell.Y) > 1f ||
                   Math.Abs(m_player.Position.Z - blankCell.Z) > .8f)
                {
                    int xFind = (int)blankCell.X;
                    int yFind = (int)blankCell.Y;
                    int zFind = (int)blankCell.Z;
                    if (!m_screen.Level.IsBlock(xFind, yFind - 1, zFind) || m_screen.Level.BlockType(xFind, yFind - 1, zFind) != (byte)COLOR_TYPES.COLLIDABLE_BLACK)
                    {
                        if (!m_screen.Level.IsBlock(xFind, yFind - 2, zFind) || m_screen.Level.BlockType(xFind, yFind - 2, zFind) != (byte)COLOR_TYPES.COLLIDABLE_BLACK)
                        {
                            if (m_selectedBlockType != (byte)COLOR_TYPES.COLLIDABLE_BLACK || (!m_screen.Level.IsBlock(xFind, yFind + 1, zFind) && !m_screen.Level.IsBlock(xFind, yFind + 2, zFind)))
                            {
                                m_nearestPos = new Vector3(xFind, yFind, zFind);
                            }
                        }
                    }
                }
            }
        }
        private void CreateBlock()
        {
            GetAimBlockPosition();

            // Recomputes the target first, so a press uses the current aim rather than the value
            // from the last Update.
            if (m_nearestPos.X >= 0)
            {
                NetworkableCommands com = new NetworkableCommands();
                com.xPos = (int)m_nearestPos.X;
                com.yPos = (int)m_nearestPos.Y;
                com.zPos = (int)m_nearestPos.Z;
                com.b = m_selectedBlockType;
                com.commandType = COMMAND_TYPES.PLACE_BLOCK;
                // Level-builder mode places blocks even without ammo, but SubtractBlockAmmo is
                // still called.
                if (m_player.BlockAmmoAvail(m_selectedBlockType) > 0 || m_screen.IsLevelBuilder)
                {
                    m_player.SubtractBlockAmmo(m_selectedBlockType);
                    // The host queues the command with AddCommand, while other peers use
                    // AddLocalCommand.
                    if (m_screen.IsHost)
                        m_player.AddCommand(com);
                    else
                        m_player.AddLocalCommand(com);
                }
            }
        }
        private void CreateBlockHold()
        {
            // The timer is counted down in Update, so a held trigger places at most one block per
            // CREATE_TIME milliseconds.
            if (m_iCreateTimer <= 0)
            {
                m_iCreateTimer = CREATE_TIME;
                CreateBlock();
            }
        }
        private void Shoot()
        {
            m_gun.Fire(m_screen.Camera.Position, Vector3.Normalize(m_screen.Camera.Forward), m_player, null);
        }
        private void Jump()
        {
            if (m_player.OnGround)
            {
                m_player.Jump();
            }
        }
        public void Update(TimeTracker gameTime)
        {
            if (m_iCreateTimer > 0)
            {
                m_iCreateTimer -= gameTime.ElapsedMilli;
            }
            m_player.LookDir = m_screen.Camera.Forward;
            m_gun.Update(gameTime, m_player.Position, m_player.LookDir, m_player, null);
            // When the selected type runs out, the first type from 0 to 63 with ammo is picked. If
            // none has ammo, the selection stays unchanged.
            if (m_player.BlockAmmoAvail(m_selectedBlockType) <= 0)
            {
                for (byte x = 0; x < 64; ++x)
                {
                    if (m_player.BlockAmmoAvail(x) > 0)
                    {
                        m_selectedBlockType = x;
                        break;
                    }
                }
            }
            GetAimBlockPosition();
        }
        public void HandleInput(TimeTracker gameTime)
        {
            // ChangeBlock sets this flag from the LB held callback, and it is cleared here on each
            // pass. Picker mode therefore lasts only while the change-block menu keeps reporting
            // LB held.
            if (m_bChangeBlock)
            {
                m_bChangeBlock = false;
                m_changeBlockMenu.HandleInput(gameTime);
                // Zeroes movement, because the left stick steers the picker arrow while selecting.
                m_player.SetLeftStick(new Vector2());
            }
            else
            {
                // A dead player gets no input from the main menu.
                if(!m_player.Dead)
                    m_menu.HandleInput(gameTime);
            }  
        }
        public void Draw(TimeTracker gameTime)
        {
            // Picker mode: the selection is chosen here in Draw, based on where the stick points.
            if (m_bChangeBlock)
            {
                m_blockTypes.Clear();
                m_blocksUsed.Clear();
                for (int x = 0; x < m_blocks.Count; ++x)
                {
                    // Tile x represents block type x + 1. The level builder lists every tile;
                    // otherwise only types with ammo are listed.
                    if (m_screen.IsLevelBuilder || m_player.BlockAmmoAvail((byte)(x + 1)) > 0)
                    {
                        m_blocksUsed.Add(m_blocks[x]);
                        m_blockTypes.Add(x);
                    }
                }

                for (int x = 0; x < m_blocksUsed.Count; ++x)
                {
                    // Spreads the tiles evenly on a circle of radius 270. With 4 tiles the angles
                    // are 0, π/2, π and 3π/2.
                    float angle = ((float)x / m_blocksUsed.Count) * 2 * (float)Math.PI;
                    m_blocksUsed[x].Position = VectorTools.Rotate(new Vector2(0, -270), angle);
                    m_blocksUsed[x].Draw(gameTime);
                    // The highlight is cleared after each draw. The tile chosen below is flagged
                    // for the next frame's draw.
                    m_blocksUsed[x].FlatColor = false;
                }

                if (m_blocksUsed.Count > 0)
                {
                    m_arrow.Position = new Vector2(0, 0);
                    Vector2 left = ControlManager.LeftStick(ControlManager.ActiveMenuIndex);
                    // Flips the stick's Y axis, then rotates the vector a quarter turn so that its
                    // angle matches the way VectorTools.Rotate positions the tiles.
                    left.Y = -left.Y;
                    float temp = left.X;
                    left.X = left.Y;
                    left.Y = -temp;

                    float angle = VectorTools.GetAngleFromVector(left);
                    // Inside the dead zone (squared length below 0.3), the arrow keeps its
                    // previous angle instead of jumping.
                    if (left.LengthSquared() < .3f) angle = m_fLastAngle;
                    m_arrow.Rotation = angle - (float)Math.PI;
                    m_arrow.Position = VectorTools.Rotate(new Vector2(0, 200), angle);
                    m_fLastAngle = angle;

                    // Picks the tile closest to the arrow tip at radius 200, which is the tile
                    // nearest the stick direction.
                    int minIndex = 0;
                    for (int x = 0; x < m_blocksUsed.Count; ++x)
                    {
                        if ((m_blocksUsed[minIndex].Position - m_arrow.Position).LengthSquared() > (m_blocksUsed[x].Position - m_arrow.Position).LengthSquared())
                        {
                            minIndex = x;
                        }
                    }

                    m_blocksUsed[minIndex].FlatColor = true;
                    // Converts the 0-based tile index back to a 1-based block type.
                    m_selectedBlockType = (byte)(m_blockTypes[minIndex] + 1);
                    m_arrow.Draw(gameTime);
                }
                else
                {
                    SceneRenderer.DrawStringCentered(fonts.Xirod45, m_label, new Vector2(0, 200), Color.White, 100);
                }
            }
            else
            {
                bool useBlock = m_screen.IsLevelBuilder;
                // Shows the selected tile in the HUD corner only while it has ammo. That also
                // enables the aim-cube preview in normal play.
                if (m_player.BlockAmmoAvail(m_selectedBlockType) > 0)
                {
                    useBlock = true;
                    m_blocks[m_selectedBlockType - 1].Position = new Vector2(-200, 200);
                    m_blocks[m_selectedBlockType - 1].FlatColor = true;
                    m_blocks[m_selectedBlockType - 1].Draw(gameTime);
                }

                if (useBlock)
                {
                    // The cube is drawn only when GetAimBlockPosition found a valid cell.
                    if (m_nearestPos.X >= 0)
                    {
                        m_selCube.Draw(Matrix.CreateTranslation(m_nearestPos),
                            m_screen.Camera.ViewMatrix, m_screen.Camera.ProjectionMatrix, 0, m_screen.Camera.Position, false);
                    }
                }
            }
        }


        public void ChangeBlock()
        {
            m_bChangeBlock = true;
        }
    }
}
