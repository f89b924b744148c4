/*
 * Runs the pause overlay for a QuickEditor by sending Update, HandleInput and Draw to one of four
 * menu containers, chosen by the flags m_bFailed, m_bChooseFile and m_bControlsOpen. Menu actions
 * only set or clear these flags and rebuild the sub-menus, so the next frame picks up the change.
 * Saving goes Save, then NewLevel, which opens the system keyboard, then SelectedFileName, which
 * checks the name and either saves and unpauses or raises the failure menu. The controls menu
 * edits SaveManager settings, pushes them to the editor camera, and writes them out when it
 * closes.
 */
using System;
using Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Renderer;
using Microsoft.Xna.Framework.GamerServices;

namespace Screens
{
    /// <summary>
    /// Overlay for the paused editor; at most one sub-menu shows at a time, in the priority
    /// controls, save failure, file choice, then the main menu.
    /// </summary>
    public class PauseMenu
    {
        /// <summary>
        /// m_saveMenu and m_controlsMenu are built anew by Save and OpenControls, so they stay null
        /// until their menus are first opened.
        /// </summary>
        MenuContainer m_menu, m_saveMenu, m_failMenu;
        MenuContainer m_controlsMenu;
        QuickEditor m_editor;
        SpriteInstance m_bg;
        /// <summary>
        /// Each of these three flags selects a sub-menu; when none is set, the main menu m_menu is
        /// active.
        /// </summary>
        bool m_bControlsOpen;
        SpriteInstance m_controls;
        bool m_bChooseFile;
        bool m_bFailed;
        bool m_bStayOpen;
        bool m_bFreeze;


        /// <summary>
        /// isEndMenu selects the end menu; otherwise the normal pause menu is built.
        /// </summary>
        public PauseMenu(QuickEditor editor, bool isEndMenu)
        {
            m_bFreeze = false;
            // The end menu omits Unpause and Controls and ignores the close buttons so it cannot
            // be dismissed.
            m_bStayOpen = isEndMenu;
            m_bFailed = false;
            m_bControlsOpen = false;
            // The level builder gets its own controls image, narrowed to 85% width and placed
            // slightly higher.
            if (editor.IsLevelBuilder)
            {
                m_controls = TextureContainer.GetSprite("images/controlsEdit");
                m_controls.WidthScale *= .85f;
                m_controls.Position = new Vector2(0f, 100f);
            }
            else
            {
                m_controls = TextureContainer.GetSprite("images/controls");
                m_controls.Position = new Vector2(0f, 110f);
            }
            m_controls.FlatColor = true;
            m_bg = TextureContainer.GetSprite("images/menuBg", new Vector2(0f, -130f), 10f);
            m_bg.FlatColor = true;
            // The 400 by 200 base size fits the shortest item list; it is enlarged below only for
            // the longest layout.
            m_bg.SurfaceScale = new Vector2(400f, 200f);
            m_menu = new MenuContainer();
            m_editor = editor;
            if (!isEndMenu)
            {
                m_menu.AddItem(new BasicTextMenuItem("Unpause", new MenuAction(this.m_editor.Unpause)));
            }
            // Purchase is added in both menus.
            m_menu.AddPurchase("Purchase");
            if (!isEndMenu)
            {
                m_menu.AddItem(new BasicTextMenuItem("Controls", new MenuAction(this.OpenControls)));
                if (editor.IsLevelBuilder)
                {
                    m_menu.AddItem(new BasicTextMenuItem("Save Level", new MenuAction(this.Save)));
                }

                // Share is offered only when the game reports that messaging a friend is possible.
                if (m_editor.Game.CanSendMessageToFriend())
                {
                    m_menu.AddItem(new BasicTextMenuItem("Share with Friends", new MenuAction(this.Share)));

                }

                // With both Save Level and Share present the menu is taller, so the background
                // grows and shifts down by half the growth.
                if (editor.IsLevelBuilder && m_editor.Game.CanSendMessageToFriend())
                {
                    m_bg.SurfaceScale += new Vector2(0f, 50f);
                    m_bg.Position += new Vector2(0f, 25f);
                }

            }

            // Exit is always the last item in both menus.
            m_menu.AddItem(new BasicTextMenuItem("Exit to Main Menu", new MenuAction(this.m_editor.Exit)));
            this.m_bChooseFile = false;

            // The failure menu has a single item; choosing it clears m_bFailed. The flag for the
            // file list is still set, so the file list shows again.
            m_failMenu = new MenuContainer();
            m_failMenu.AddItem(new BasicTextMenuItem("Failed to Save", new MenuAction(this.FailBack)));
        }
        public void Share()
        {
            // The check runs again when the item is chosen, so nothing is sent if messaging has
            // since become unavailable.
            if (m_editor.Game.CanSendMessageToFriend())
            {
                m_editor.Game.SendMessageToFriend("Come play Fortress Wars on XBox Live Indie Games! Block warfare has begun!", false);
            }
        }

        public void FailBack()
        {
            this.m_bFailed = false;
        }

        /// <summary>
        /// The order is fixed: index 0 is Invert Y and index 1 is sensitivity. InvertY and
        /// HandleInput find the rows by these indexes.
        /// </summary>
        public void OpenControls()
        {
            this.m_bControlsOpen = true;
            this.m_controlsMenu = new MenuContainer();
            this.m_controlsMenu.AddItem(new BasicTextMenuItem("Invert Y: " + SaveManager.InvertYAxis, new MenuAction(this.InvertY)));
            // Truncates to two decimals, e.g. 1.237 shows as 1.23.
            this.m_controlsMenu.AddItem(new BasicTextMenuItem("Sensitivity: " + (int)(SaveManager.CamSensitivity * 100) / 100f, new MenuAction(this.NilAction)));
            this.m_controlsMenu.AddItem(new BasicTextMenuItem("Back", new MenuAction(this.GoBack)));
        }

        /// <summary>
        /// Applies the toggle to the live camera at once and relabels row 0. The setting is written
        /// to storage only when the controls menu closes.
        /// </summary>
        public void InvertY()
        {
            SaveManager.InvertYAxis = !SaveManager.InvertYAxis;
            this.m_editor.Camera.InvertPitch = SaveManager.InvertYAxis;
            (this.m_controlsMenu.GetItem(0) as BasicTextMenuItem).Text = "Invert Y: " + SaveManager.InvertYAxis;
            
        }

        /// <summary>
        /// Pressing A on the sensitivity row does nothing. The value is changed with the left stick
        /// in HandleInput.
        /// </summary>
        public void NilAction()
        {
            return;
        }

        /// <summary>
        /// Rebuilt on each open, so the list matches the saved levels at that moment: "New" at
        /// index 0, one item per level, then "Cancel".
        /// </summary>
        public void Save()
        {
            this.m_bChooseFile = true;
            this.m_saveMenu = new MenuContainer();
            this.m_saveMenu.AddItem(new BasicTextMenuItem("New", new MenuAction(this.NewLevel)));
            string[] levels = SaveManager.GetAvailableLevels();
            for (int i = 0; i < levels.Length; i++)
            {
                m_saveMenu.AddItem(new BasicTextMenuItem(levels[i], new MenuAction(this.SaveOverLevel)));
            }
            this.m_saveMenu.AddItem(new BasicTextMenuItem("Cancel", new MenuAction(this.GoBack)));
        }

        /// <summary>
        /// m_bFreeze blocks input while the system keyboard is open; the callback clears it.
        /// </summary>
        public void NewLevel()
        {
            this.m_bFreeze = true;
            // With TotalSceneIndexes at 4, the suggested name is "Level5".
            string text = "Level" + (SaveManager.TotalSceneIndexes+1);
            Guide.BeginShowKeyboardInput(ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex), "Name", "Enter the name you'd like to use", text, SelectedFileName , null);
        }

        /// <summary>
        /// Runs as the keyboard callback, not on the game loop. An invalid name raises the "Failed
        /// to Save" menu.
        /// </summary>
        public void SelectedFileName(IAsyncResult result)
        {
            // Only a completed result is read, and m_bFreeze is cleared only inside this branch.
            if (result.IsCompleted)
            {
                string text = Guide.EndShowKeyboardInput(result);

                // A null or cancelled entry fails validation here, so it shows "Failed to Save"
                // rather than saving.
                if (IsValidFileString(text))
                {
                    this.m_editor.SaveLevel("userlevels/" + text);
                    this.m_editor.Unpause();
                }
                else
                {
                    this.m_bFailed = true;
                }
                this.m_bFreeze = false;
            }
        }

        /// <summary>
        /// Overwrites without a name check. The name came from the existing level list, so it is
        /// known to exist.
        /// </summary>
        public void SaveOverLevel()
        {
            // Reads the selected entry's label as the file name, so labels must stay the exact
            // level names.
            string name = "userlevels/"  + (this.m_saveMenu.GetItem(this.m_saveMenu.ActiveIndex) as BasicTextMenuItem).Text;
            this.m_editor.SaveLevel(name);
            this.m_editor.Unpause();
        }

        /// <summary>
        /// Accepts 1 to 18 ASCII letters, digits and spaces with at least one non-space, and only
        /// names that do not already exist.
        /// </summary>
        public bool IsValidFileString(string s)
        {
            // A 19-character name is rejected here before any character is checked.
            if (s == null || s.Length == 0 || s.Length > 18)
            {
                return false;
            }

            bool nonBlank = false;
            for (int i = 0; i < s.Length; i++)
            {
                // Only a-z, A-Z, 0-9 and space pass; for example "My_Level" stops at the
                // underscore.
                if ((s[i] < 'a' || s[i] > 'z') && (s[i] < 'A' || s[i] > 'Z') && (s[i] < '0' || s[i] > '9') && s[i] != ' ')
                {
                    return false;
                }
                if (s[i] != ' ')
                {
                    nonBlank = true;
                }
            }

            if (nonBlank)
            {
                // Existing names are refused, so "New" never overwrites a level. Overwriting is
                // done only through SaveOverLevel.
                return !SaveManager.DoesFileExist("userlevels/" + s);
            }

            // Reached only when every character is a space, so this returns false.
            return nonBlank;

        }

        /// <summary>
        /// Used by both "Cancel" in the file list and "Back" in the controls menu. Settings are
        /// saved only when leaving the controls menu.
        /// </summary>
        public void GoBack()
        {
            if (m_bControlsOpen)
            {
                SaveManager.SaveSetting();
            }
            this.m_bChooseFile = false;
            this.m_bControlsOpen = false;
            
        }

        /// <summary>
        /// Update checks the failure menu, then the file list, then the controls menu, which is a
        /// different order from HandleInput and Draw.
        /// </summary>
        public void Update(TimeTracker gameTime)
        {
            if (this.m_bFailed)
            {
                this.m_failMenu.Update(gameTime);
                return;
            }

            if (this.m_bChooseFile)
            {
                this.m_saveMenu.Update(gameTime);
                return;
            }

            if (m_bControlsOpen)
            {
                m_controlsMenu.Update(gameTime);
                return;
            }

            this.m_menu.Update(gameTime);
        }

        public void HandleInput(TimeTracker gameTime)
        {
            // While the system keyboard is open, no menu receives input.
            if (this.m_bFreeze)
            {
                return;
            }
            // Controls are checked before the other states, and any close button saves settings.
            if (m_bControlsOpen)
            {
                this.m_controlsMenu.HandleInput(gameTime);
                // Start, Back or B closes the controls menu and saves settings, the same as
                // choosing "Back".
                if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
                {
                    m_bControlsOpen = false;
                    SaveManager.SaveSetting();
                }

                // Item 1 is the sensitivity row; holding the left stick there changes it by up to
                // a third per second, clamped to 0..2.
                if (m_controlsMenu.ActiveIndex == 1)
                {
                    // Example: at 1.9 with the stick held fully right, the value keeps rising
                    // until the clamp below holds it at 2.
                    SaveManager.CamSensitivity += ControlManager.LeftStick(ControlManager.ActiveMenuIndex).X * gameTime.FractionOfSecond / 3f;
                    SaveManager.CamSensitivity = Math.Max(0f, Math.Min(SaveManager.CamSensitivity, 2f));
                    m_editor.Camera.Sensitivity = SaveManager.CamSensitivity;
                    (m_controlsMenu.GetItem(1) as BasicTextMenuItem).Text = "Sensitivity: " + (int)(SaveManager.CamSensitivity * 100) / 100f;
                }

                return;
            }

            // The close buttons clear the failure the same way the "Failed to Save" item does.
            if (this.m_bFailed)
            {
                this.m_failMenu.HandleInput(gameTime);
                if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
                {
                    this.m_bFailed = false;
                }
                return;
            }

            if (this.m_bChooseFile)
            {
                this.m_saveMenu.HandleInput(gameTime);
                // Backing out of the file list returns to the main menu.
                if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
                {
                    this.m_bChooseFile = false;
                }
                return;
            }

            this.m_menu.HandleInput(gameTime);
            // The end menu ignores the close buttons, so leaving it requires a menu item.
            if (!m_bStayOpen)
            {
                if (ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
                {
                    this.m_editor.Unpause();
                }
            }
        }

        public void Draw(TimeTracker gameTime)
        {
            // Only the controls view draws a second element, the controls image.
            if (m_bControlsOpen)
            {
                m_controlsMenu.Draw(gameTime);
                m_controls.Draw(gameTime);
            }else if (this.m_bFailed)
            {
                this.m_failMenu.Draw(gameTime);
            }
            else if (this.m_bChooseFile)
            {
                // Item 0 is "New"; the list is drawn in a window of five from index 1.
                this.m_saveMenu.ScrollStartIndex = 1;
                // At most five save entries are drawn at once.
                this.m_saveMenu.MaxDraw = 5;
                this.m_saveMenu.Draw(gameTime);
            }
            else
            {
                this.m_menu.Draw(gameTime);
            }
            // Drawn last in every state.
            this.m_bg.Draw(gameTime);
        }
    }
}
