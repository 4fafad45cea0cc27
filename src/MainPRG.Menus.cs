/*
 * Runs the menu side of the game loop and the setup that starts a level. Update routes each frame
 * either to the in-game phases, with pause and level-end handling, or, when no game runs, to the
 * update method for the current menu_phase. The menu updates share one pattern. UpdateMenuBlend
 * derives menu_blend from menu_phase_counter and menu_exit_counter, and input is read only at full
 * blend. An exit code starts a fade-out, and once the blend reaches zero the method fills
 * menu_item and menu_n_item for the next screen and switches phase. The graphics and controls
 * screens edit pending copies, the MenuGraphics_ fields and the temp control maps, which take
 * effect only through their apply or validate steps, while BeginGame builds entities from map
 * tiles before the level phases start and the drawing helpers render bordered text, the info bar
 * and the pause overlay.
 */
using System;
using System.Linq;

namespace AkaneTheKunoichi
{
    public partial class MainPRG : Microsoft.Xna.Framework.Game
    {
        #region Menu Code

        /// <summary>
        /// Rebuilds the selectable resolutions into the parallel
        /// MenuGraphics_ResAvailableWidth/Height arrays and picks the entry matching the current
        /// screen. In fullscreen each adapter mode with an aspect ratio of at most 16:9 is offered
        /// as is. In windowed mode each mode keeps its width with a 16:9 height, plus one extra
        /// 960x540 entry. MenuGraphics_isFullscreen must already hold the wanted mode, because both
        /// the array size and the filtering read it. With isFirstInit the target is always the
        /// viewport size; later calls in fullscreen target the adapter's current display mode
        /// instead.
        /// </summary>
        private void FillAvailableResolutions(bool isFirstInit)
        {
            int i, target_index, targetScreenWidth, targetScreenHeight;
            bool is_upscaled_already;
            Microsoft.Xna.Framework.Graphics.DisplayModeCollection dms = Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.SupportedDisplayModes;

            //in windowed mode, one more slot for the upscaled 960x540 resolution
            int numchoice = dms.Count() + (MenuGraphics_isFullscreen ? 0 : 1);
            // The arrays are replaced on every call, and MenuGraphics_ResSelected is reset to 0
            // further down before use; MenuGraphics_NumResAvailable, reset just below, is the
            // count that MenuGraphics_ProcessCommand wraps the selection on, not the array length.
            MenuGraphics_ResAvailableWidth  = new int[numchoice];
            MenuGraphics_ResAvailableHeight = new int[numchoice];
            // Every slot starts as 0 by 0, and slots left unfilled keep that value, for example
            // the extra windowed slot when no mode is wider than 960.
            for (i = 0; i < numchoice; i++)
            {
                MenuGraphics_ResAvailableWidth[i] = 0;
                MenuGraphics_ResAvailableHeight[i] = 0;
            }

            //first, we found the best as possible resolution available
            MenuGraphics_NumResAvailable = 0;

            // Starting this flag as true in fullscreen means the 960x540 entry is inserted only in
            // windowed mode, and at most once: just before the first enumerated mode wider than
            // 960.
            is_upscaled_already = MenuGraphics_isFullscreen;
            float value;
            foreach (Microsoft.Xna.Framework.Graphics.DisplayMode mode in dms)
            {
                value = mode.AspectRatio;

                //if windowed mode, then try to upscale to least resolution 
                if (!is_upscaled_already && mode.Width > 960)
                {
                    // The entry goes in ahead of the wide mode that triggered it, so its position
                    // in the list follows the adapter's enumeration order of modes.
                    FillAvailableResolutions_InsertResInArray(960, 540);
                    is_upscaled_already = true;
                }

                //in fullscreen mode, we want resolution with least 16:9, so we not crop the image
                if (MenuGraphics_isFullscreen)
                {                    
                    // Fullscreen keeps only modes whose aspect ratio is at most 16.0f/9.0f.
                    if (value <= (16.0f/9.0f))
                    {
                        // For example, 1280x1024 (ratio 1.25) is kept, while 2560x1080 (ratio
                        // about 2.37) is dropped because it is wider than 16:9.
                        FillAvailableResolutions_InsertResInArray(mode.Width, mode.Height);                        
                    }
                }
                else
                {
                    // Windowed entries keep the mode width and derive a 16:9 height: 1280 gives
                    // 1280 / 16 * 9 = 720, and 1366 gives 768.375, truncated to 768.
                    FillAvailableResolutions_InsertResInArray(mode.Width, (int)(mode.Width / 16.0f * 9.0f));
                }
            }

            //find current device resolution and sync it if found
            MenuGraphics_ResSelected = 0;
            {
                // On the first build the target is the viewport size of Cx.device, so the menu
                // opens on the resolution currently in use.
                if (isFirstInit)
                {
                    targetScreenWidth  = Cx.device.Viewport.Width;
                    targetScreenHeight = Cx.device.Viewport.Height;
                }
                else
                {
                    if (MenuGraphics_isFullscreen)
                    {
                        // After a fullscreen toggle the target is the adapter's current display
                        // mode; a toggle to windowed falls back to the viewport size below.
                        Microsoft.Xna.Framework.Graphics.DisplayMode new_mode = Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                        targetScreenWidth = new_mode.Width;
                        targetScreenHeight = new_mode.Height;
                    }
                    else
                    {
                        targetScreenWidth = Cx.device.Viewport.Width;
                        targetScreenHeight = Cx.device.Viewport.Height;
                    }
                }

                // Any negative result is treated as no match and leaves entry 0 selected.
                target_index = FillAvailableResolutions_FindIndexForRes(targetScreenWidth, targetScreenHeight);
                if (target_index >= 0)
                {
                    MenuGraphics_ResSelected = target_index;
                }
            }
        }

        /// <summary>
        /// Prepares the graphics screen. The pending fullscreen and filtering flags are copied from
        /// the live values, so edits stay local until row 3 applies them. The list is rebuilt with
        /// isFirstInit set, which re-syncs the selection to the viewport; this also runs when the
        /// confirm screen returns here after a revert.
        /// </summary>
        private void MenuGraphics_SetItem(long current_time)
        {
            int i;
            // Entry 30 + i labels setting i, so row 0 is resolution, 1 fullscreen, 2 filtering and
            // 3 apply, matching the rows MenuGraphics_ProcessCommand tests.
            for (i = 0; i < MAX_GRAPHICS_SETTINGS; i++)
            {
                menu_item[i] = language.Item(30 + i); 
            }

            menu_n_item = MAX_GRAPHICS_SETTINGS;

            MenuGraphics_isFullscreen = Cx.graphics.IsFullScreen;
            MenuGraphics_isFiltered = Cx.isUsingBilinearFiltering;
            FillAvailableResolutions(true);

        }

        /// <summary>
        /// Fills the options screen with four labels from language entries 90 to 93. Positions 0
        /// and 1 are toggled in place by MenuOptions_Update, while positions 2 and 3 leave the
        /// screen and are resolved again from their label text by MenuOptions_ProcessCommand.
        /// </summary>
        private void MenuOptions_SetItem(long current_time)
        {
            int i;
            for (i = 0; i < 4; i++)
            {
                menu_item[i] = language.Item(90 + i);
            }

            // The loop leaves i at 4, which becomes the item count.
            menu_n_item = i;

        }
        
        /// <summary>
        /// Trophy viewer: navigation moves menu_item_selected, which is copied into DrawTrophy_n
        /// each frame, and only the back action starts an exit. The exit is finished by any running
        /// exit counter once the fade reaches zero, without checking the exit code.
        /// </summary>
        private void MenuShowTrophies_Update(long current_time)
        {
            UpdateMenuBlend();

            if (menu_blend == MAX_MENU_BLEND)
            {
                MenuMain_ProcessInput();
                if (isActActivated(ACT_BACK, true))
                {
                    sound.PlaySoundFX(id_menu_BACK_sound);
                    SetMenuExitCode(MENU_EXIT_OK);
                }
            }

             DrawTrophy_n = menu_item_selected;
             // The start time is pushed back by the blend fraction times 3000. At full blend it is
             // current_time minus 3000, and at zero blend it equals current_time, so the value
             // follows the fade in both directions.
             DrawTrophy_start_time = current_time - (long)((menu_blend / MAX_MENU_BLEND) * 3000);

            if (menu_exit_counter > 0)
            {
            
                // DrawTrophy_n is cleared to -1 before switching, so the trophy index set above
                // does not carry into the main menu.
                if (menu_blend == 0)
                {
                    SetMenuPhase(MENU_MAIN);
                    DrawTrophy_n = -1;
                    MenuMain_SetItem();
                }
            }


         }

        /// <summary>
        /// Shared update for screens that only show content and wait for back, used here for the
        /// credits phase. The list still moves with MenuMain_ProcessInput, and when the fade-out
        /// completes the main menu is restored with rebuilt labels.
        /// </summary>
        private void MenuShowGeneric_Update(long current_time)
        {
            UpdateMenuBlend();

            if (menu_blend == MAX_MENU_BLEND)
            {
                MenuMain_ProcessInput();
                if (isActActivated(ACT_BACK, true))
                {
                    sound.PlaySoundFX(id_menu_BACK_sound);
                    SetMenuExitCode(MENU_EXIT_OK);
                }
            }


            if (menu_exit_counter > 0)
            {

                if (menu_blend == 0.0f)
                {
                    SetMenuPhase(MENU_MAIN);
                    MenuMain_SetItem();
                }
            }


        }

        /// <summary>
        /// Maps the chosen options label back to its language index with language.Index. Positions
        /// 0 and 1 are handled in place, so only the labels from entries 92 and 93 reach here: 92
        /// prepares and opens the graphics screen, 93 the controls screen. In both cases SetItem
        /// runs before SetMenuPhase.
        /// </summary>
        private void MenuOptions_ProcessCommand(long current_time)
        {
            int command_id;
            string text = menu_item[menu_item_selected];
            
            command_id = language.Index(text);
            switch (command_id)
            {
                case 92:
                    MenuGraphics_SetItem(current_time);
                    SetMenuPhase(MENU_GRAPHICS);
                    break;

                case 93:
                    MenuControls_SetItem();
                    SetMenuPhase(MENU_CONTROLS);
                    break;
            }

        }

        /// <summary>
        /// Options screen update. OK on positions 0 and 1 toggles music or sound effects without
        /// leaving, OK on any other position starts an OK exit, and back starts a back exit. When
        /// the fade-out ends, OK runs the chosen command and back returns to the main menu.
        /// </summary>
        private void MenuOptions_Update(long current_time)
        {
            UpdateMenuBlend();

            if (menu_blend == MAX_MENU_BLEND)
            {
                MenuMain_ProcessInput();
                if (isActActivated(ACT_OK, true))
                {

                    switch (menu_item_selected)
                    {
                        case 0:
                            // The branch reads sound.isPlayMusicAllowed after SetMusicStatus was
                            // given its negation, so the looping start track restarts when music
                            // is enabled and stops when it is disabled.
                            SetMusicStatus(!sound.isPlayMusicAllowed);
                            if (sound.isPlayMusicAllowed)
                            {
                                sound.PlayMusic(id_start_music, true);
                            }
                            else
                            {
                               sound.StopMusic();
                            }

                            break;

                        case 1:
                            SetSfxStatus(!sound.isPlaySoundFXAllowed);
                            break;

                        // Positions 2 and up confirm with a sound and start the OK exit; the
                        // command itself waits until the fade-out ends.
                        default:
                            sound.PlaySoundFX(id_menu_OK_sound);
                            SetMenuExitCode(MENU_EXIT_OK);
                            break;
                    }
                   
                }
  
                if (isActActivated(ACT_BACK, true))
                { 
                    sound.PlaySoundFX(id_menu_BACK_sound);                    
                    SetMenuExitCode(MENU_EXIT_BACK);
                    // RMS_UpdateSavedData runs at the moment back is pressed, after any toggles
                    // made on this screen; the OK path does not call it.
                    RMS_UpdateSavedData();
            }
            }


            // While no exit runs the counter is -1, so the zero blend at the start of a fade-in
            // cannot trigger this branch.
            if (menu_exit_counter > 0 && menu_blend == 0.0f)
            {
                if (menu_exit_code == MENU_EXIT_OK)
                {
                    MenuOptions_ProcessCommand(current_time);
                }
                else
                {
                    SetMenuPhase(MENU_MAIN);
                    MenuMain_SetItem();
                }
            }

        }

        /// <summary>
        /// Confirmation step after new screen settings were passed to Cx. OK stores the pending
        /// width, height, fullscreen and filtering values through SaveScreenSettings. Back, or
        /// letting menu_phase_counter pass 600, calls ApplyScreenSettingsFromSave instead. The
        /// counter rises once per menu Update, so the timeout is 601 frames, about 10 seconds at
        /// the 60 frames per second this code assumes in its millisecond conversions.
        /// </summary>
        private void MenuApplyConfirm_Update(long current_time)
        {
            UpdateMenuBlend();
            if (menu_blend == MAX_MENU_BLEND)
            {
                if (isActActivated(ACT_OK, true))
                {
                    // The pending values are indexed by MenuGraphics_ResSelected, the same entry
                    // that row 3 passed to Cx.SetScreenResolution.
                    SaveScreenSettings(
                        MenuGraphics_ResAvailableWidth[MenuGraphics_ResSelected],
                        MenuGraphics_ResAvailableHeight[MenuGraphics_ResSelected],
                        MenuGraphics_isFullscreen,
                        MenuGraphics_isFiltered
                    );
                    sound.PlaySoundFX(id_menu_OK_sound);
                    SetMenuExitCode(MENU_EXIT_OK);
                }
                if (isActActivated(ACT_BACK, true) || menu_phase_counter > 600)
                {
                    // This call comes before the fade-out, and MenuGraphics_SetItem later reseeds
                    // the pending flags from Cx, so the graphics screen reopens with whatever
                    // state this call leaves.
                    ApplyScreenSettingsFromSave();

                    sound.PlaySoundFX(id_menu_BACK_sound);
                    //back to menu
                    SetMenuExitCode(MENU_EXIT_BACK);
                }
            }


            if (menu_exit_counter > 0 && menu_blend == 0.0f)
            {
                // Back, or the timeout, reopens the graphics screen with freshly built labels and
                // list; OK continues to the options screen.
                if (menu_exit_code == MENU_EXIT_BACK)
                {
                    SetMenuPhase(MENU_GRAPHICS);
                    MenuGraphics_SetItem(current_time);
                }
                else
                {
                    SetMenuPhase(MENU_OPTIONS);
                    MenuOptions_SetItem(current_time);
                }
            }

        }

        /// <summary>
        /// Handles OK on the graphics screen for the selected row: 0 cycles the resolution, 1
        /// toggles fullscreen and rebuilds the list, 2 toggles filtering, 3 applies. A change on
        /// row 0 or 1 also resets filtering from the chosen width. Only row 3 returns true, which
        /// makes MenuGraphics_Update leave for the confirm screen; the other rows stay here.
        /// </summary>
        private bool MenuGraphics_ProcessCommand()
        {
            if (menu_item_selected == 0)
            {
                // Wraps to the first entry: with 5 entries, index 4 becomes (4 + 1) % 5 = 0.
                MenuGraphics_ResSelected = (MenuGraphics_ResSelected + 1) % MenuGraphics_NumResAvailable;
            }
            if (menu_item_selected == 1)
            {
                // The flag must flip before the rebuild, because FillAvailableResolutions sizes
                // and filters its list by the pending fullscreen value; the rebuild also resets
                // the selection to the entry matching the current mode, or 0.
                MenuGraphics_isFullscreen = !MenuGraphics_isFullscreen;
                //refilling resolution available
                FillAvailableResolutions(false);

            }
            if (menu_item_selected <= 1)
            {
                // Filtering is turned off only for widths that are whole multiples of 960: 960 and
                // 1920 give remainder 0 and leave it off, while 1280 leaves 320 and turns it on.
                MenuGraphics_isFiltered = !(MenuGraphics_ResAvailableWidth[MenuGraphics_ResSelected] % 960 == 0);
            }
            if (menu_item_selected == 2)
            {
                MenuGraphics_isFiltered = !MenuGraphics_isFiltered;

            }
            if (menu_item_selected == 3)
            {
                // The pending values go to Cx and Cx.isUsingBilinearFiltering before confirmation;
                // the confirm screen then either saves them through SaveScreenSettings or calls
                // ApplyScreenSettingsFromSave.
                Cx.SetScreenResolution(
                    MenuGraphics_ResAvailableWidth[MenuGraphics_ResSelected],
                    MenuGraphics_ResAvailableHeight[MenuGraphics_ResSelected],
                    MenuGraphics_isFullscreen);
                Cx.isUsingBilinearFiltering = MenuGraphics_isFiltered;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Graphics screen update: OK on rows 0 to 2 edits pending values in place, OK on row 3
        /// applies them and starts an OK exit, and back starts a back exit. After the fade-out, OK
        /// moves to the confirm screen without filling menu_item, since that screen reads only OK
        /// and back. Back returns to options with their labels rebuilt.
        /// </summary>
        private void MenuGraphics_Update(long current_time)
        {
            UpdateMenuBlend();

            if (menu_blend == MAX_MENU_BLEND)
            {
                MenuMain_ProcessInput();
                if (isActActivated(ACT_OK, true))
                {
                    if (MenuGraphics_ProcessCommand())
                    {
                        sound.PlaySoundFX(id_menu_OK_sound);
                        SetMenuExitCode(MENU_EXIT_OK);
                    }

                }

                if (isActActivated(ACT_BACK, true))
                {
                    sound.PlaySoundFX(id_menu_BACK_sound);

                    SetMenuExitCode(MENU_EXIT_BACK);

                }
            }


            if (menu_exit_counter > 0 && menu_blend == 0.0f)
            {
                if (menu_exit_code == MENU_EXIT_OK) //validate choice
                {
                    SetMenuPhase(MENU_APPLY_CONFIRM);                 
                }
                else //cancel
                {
                    //back to menu
                    SetMenuPhase(MENU_OPTIONS);
                    MenuOptions_SetItem(current_time);
                }
            }

        }

        /// <summary>
        /// Controls-screen navigation: up and down move through rows with wrap-around, and left or
        /// right switch between editing the keyboard and the joystick binding. Each branch returns,
        /// so at most one action is taken per frame, checked in the order down, up, then
        /// left/right.
        /// </summary>
        private void MenuControls_ProcessInput()
        {
            
            if (isActActivated(ACT_DOWN, true))
            {
                menu_item_selected = (menu_item_selected + 1) % menu_n_item;
                sound.PlaySoundFX(id_menu_move_sound);
                return;
            }
            
            if (isActActivated(ACT_UP, true))
            {
                // Moving up from row 0 wraps to the last row: with 6 rows, 0 becomes 6 - 1 = 5,
                // while 3 becomes 2.
                menu_item_selected = ((menu_item_selected > 0)? menu_item_selected : menu_n_item) - 1;
                sound.PlaySoundFX(id_menu_move_sound);
                return;
            }
            
            if (isActActivated(ACT_LEFT, true)
                || isActActivated(ACT_RIGHT, true))
            {
                MenuControls_Update_isSelectingKeyboard = !MenuControls_Update_isSelectingKeyboard;
                return;
            }
        }
        /// <summary>
        /// Returns the first entry of the array from GetPressedKeys, or Keys.None when nothing is
        /// pressed; with several keys held, the winner follows that array's order.
        /// </summary>
        private Microsoft.Xna.Framework.Input.Keys GetFirstInputFromKeyboard()
        {
            Microsoft.Xna.Framework.Input.Keys[] tab_keys;
            Microsoft.Xna.Framework.Input.KeyboardState keybState = Microsoft.Xna.Framework.Input.Keyboard.GetState();

            tab_keys = keybState.GetPressedKeys();

            if (tab_keys.Length > 0)
            {
                return tab_keys[0];
            }
            return Microsoft.Xna.Framework.Input.Keys.None;
        }

        /// <summary>
        /// Scans every value from JoystickButtons.DPadLeft to JoystickButtons.BigButton in
        /// increasing numeric order on the pad chosen by UpdateActs_main_pad. It returns the first
        /// value that Cx.isJoystickButtonPressed reports, so with several buttons held the lowest
        /// value wins. None means no value in the range was reported.
        /// </summary>
        private JoystickButtons GetFirstInputFromJoystick()
        {
            JoystickButtons i;
            var gpad = nuclex_input.GetGamePad(UpdateActs_main_pad);
            // The state is read once, so every button in the loop is tested against the same
            // snapshot.
            Microsoft.Xna.Framework.Input.GamePadState gstate = gpad.GetState();

            for (i = JoystickButtons.DPadLeft; i <= JoystickButtons.BigButton; i = i + 1)
            {
                if (Cx.isJoystickButtonPressed(i, ref gstate))
                {
                    return (i);
                }
            }

            return (JoystickButtons.None);
        }

        /// <summary>
        /// Binds key k to action slot idx while keeping each key on at most one action: any slot
        /// already holding k, idx included, is cleared to 0 first. For example, if the key sits on
        /// slot 3 and is assigned to slot 5, slot 3 becomes 0 and must be rebound before the map
        /// validates.
        /// </summary>
        private void MenuControls_Update_AssignKeyToTempControlMap(int idx, Microsoft.Xna.Framework.Input.Keys k)
        {
            int i;
            for (i = 0; i < MAX_ACT; i++)
            {
                if (temp_control_map_keyboard[i] == k)
                {
                    temp_control_map_keyboard[i] = 0;
                }
            }
            temp_control_map_keyboard[idx] = k;
        }

        /// <summary>
        /// Joystick counterpart of the keyboard assignment: any slot already holding jb is set to
        /// JoystickButtons.None before jb goes to slot idx, so a button never stays bound to two
        /// actions.
        /// </summary>
        private void MenuControls_Update_AssignJoystickButtonToTempControlMap(int idx, JoystickButtons jb)
        {
            int i;

            for (i = 0; i < MAX_ACT; i++)
            {
                if (temp_control_map_joystick[i] == jb)
                {
                    temp_control_map_joystick[i] = JoystickButtons.None;
                }
            }
            temp_control_map_joystick[idx] = jb;
        }
        /// <summary>
        /// A temporary map is valid only if every slot from 1 to MAX_ACT - 1 has both a key other
        /// than 0 and a button other than None, and the first gap returns false. Slot 0 is not
        /// checked, which matches the editor writing only to slot menu_item_selected + 1.
        /// </summary>
        private bool MenuControls_Update_AreControlsValid()
        {
            int i;
            for (i = 1; i < MAX_ACT; i++)
            {
                if (temp_control_map_joystick[i] == JoystickButtons.None || temp_control_map_keyboard[i] == 0)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Controls editor, a two-state machine driven by
        /// MenuControls_Update_isChangingBindingcounter. At 0 the screen browses rows; a non-zero
        /// value is a binding wait that counts down one per frame and ends at 0 or on a capture.
        /// MenuControls_Update_isChangingAllowed guards both states against the input that caused
        /// the switch. Entering a wait it stays false until all inputs are released, and after a
        /// capture it is still true, so browsing first waits for release. All edits go to the temp
        /// maps; only the validate row copies them to the live maps.
        /// </summary>
        private void MenuControls_Update(long current_time)
        {
            bool isKeyPressed;

            UpdateMenuBlend();
            if (menu_blend == MAX_MENU_BLEND)
            {
                if (MenuControls_Update_isChangingBindingcounter == 0)
                {

                    // This early return holds browsing until nothing is pressed, so the key or
                    // button just captured is not also read as navigation or OK.
                    if (MenuControls_Update_isChangingAllowed)
                    {
                        //wait no touch to enter in binding mode
                        isKeyPressed =
                            (GetFirstInputFromKeyboard() != Microsoft.Xna.Framework.Input.Keys.None)
                            || (GetFirstInputFromJoystick() != JoystickButtons.None);

                        if (!isKeyPressed)
                        {
                            MenuControls_Update_isChangingAllowed = false;
                        }
                        return;
                    }

                    MenuControls_ProcessInput();
                    if (isActActivated(ACT_OK, true))
                    {
                        // The last two rows are fixed commands: the second-to-last restores
                        // defaults and the last validates; every row above them edits the action
                        // in slot menu_item_selected + 1.
                        if (menu_item_selected == menu_n_item - 2) //restore default choice
                        {
                            // Defaults are copied only into the temporary maps; the live controls
                            // change only through the validate row.
                            CopyControlsFromTo(
                                ref default_control_map_joystick, ref default_control_map_keyboard, 
                                ref temp_control_map_joystick, ref temp_control_map_keyboard
                                );
                        }
                        else if (menu_item_selected == menu_n_item - 1) //validate choice
                        {
                            // On success the temp maps become the live maps, SaveControls(true)
                            // runs and entry 39 is shown for 2000 ms. Otherwise entry 56 is shown
                            // and the temporary maps stay as they are for further editing.
                            if (MenuControls_Update_AreControlsValid())
                            {
                                CopyControlsFromTo(
                                    ref temp_control_map_joystick, ref temp_control_map_keyboard,
                                    ref control_map_joystick, ref control_map_keyboard
                                    );
                                SaveControls(true);
                                //info message to say control valid
                                SetInfoText(language.Item(39), current_time, 2000, false);
                            }
                            else
                            {
                                //info message to say control incomplet...
                                SetInfoText(language.Item(56), current_time, 2000, false);
                            }
                        }
                        else
                        {
                            // Starts a binding wait of 60 * 4 = 240 frames, about four seconds at
                            // 60 frames per second. Clearing allowed keeps the OK input that
                            // opened the wait from being captured as the new binding.
                            MenuControls_Update_isChangingAllowed = false;
                            MenuControls_Update_isChangingBindingcounter = 60 * 4;
                        }

                    }

                    // Back leaves without copying the temporary maps into the live maps.
                    if (isActActivated(ACT_BACK, true))
                    {
                        sound.PlaySoundFX(id_menu_BACK_sound);

                        //back to menu
                        SetMenuExitCode(MENU_EXIT_BACK);

                    }
                }
                else
                {
                    // The counter drops before any capture check, so a wait that captures nothing
                    // ends when it hits 0 and leaves the binding unchanged.
                    MenuControls_Update_isChangingBindingcounter--;

                    if (MenuControls_Update_isSelectingKeyboard)
                    {
                        Microsoft.Xna.Framework.Input.Keys k = GetFirstInputFromKeyboard();

                        if (MenuControls_Update_isChangingAllowed)
                        {
                            //change the key
                            if (k != Microsoft.Xna.Framework.Input.Keys.None)
                            {
                                // Row r edits action slot r + 1. Setting the counter to 0 ends the
                                // wait at once, and allowed stays true so browsing waits for this
                                // key to be released.
                                MenuControls_Update_AssignKeyToTempControlMap(menu_item_selected + 1, k);
                                MenuControls_Update_isChangingBindingcounter = 0;
                            }
                        }
                        else
                        {

                            // Capture becomes possible only after every key is up, so the OK key
                            // used to open the wait is skipped.
                            if (k == Microsoft.Xna.Framework.Input.Keys.None)
                            {
                                MenuControls_Update_isChangingAllowed = true;
                            }
                        }
                    }
                    else
                    {
                        JoystickButtons jb = GetFirstInputFromJoystick();

                        if (MenuControls_Update_isChangingAllowed)
                        {
                            //change the key
                            if (jb != JoystickButtons.None)
                            {
                                // Same slot mapping as the keyboard path: row r binds the button
                                // to slot r + 1 and ends the wait.
                                MenuControls_Update_AssignJoystickButtonToTempControlMap(menu_item_selected + 1, jb);
                                MenuControls_Update_isChangingBindingcounter = 0;
                            }
                        }
                        else
                        {

                            if (jb == JoystickButtons.None)
                            {
                                MenuControls_Update_isChangingAllowed = true;
                            }
                        }

                    } //if (MenuControls_Update_isSelectingKeyboard)
                }


            }
            // Only back starts an exit on this screen, and any completed exit returns to options.
            if (menu_exit_counter > 0 && menu_blend == 0.0f)
            {
                //back to menu
                SetMenuPhase(MENU_OPTIONS);
                MenuOptions_SetItem(current_time);
            }
        }


        #endregion

        /// <summary>
        /// Per-frame entry point overriding XNA's Game.Update. steamwrapper.Update runs on every
        /// call, even while the window is inactive. An inactive window only gets a pause check when
        /// a game is running, then returns before the rest of the frame, base.Update included.
        /// Active frames clear isDemoMode and refresh inputs before either the in-game path or the
        /// menu path runs.
        /// </summary>
        protected override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            long current_time = Cx.CurrentTime();

            steamwrapper.Update();

            if (!this.IsActive)
            {
                if (game_phase > NO_GAME) CheckPause();
                return;
            }


            isDemoMode = false;
            UpdateActs();

            sound.UpdateVolumeMusic();

            if (game_phase > NO_GAME)
            {

                // During play CheckPause runs first. The phase logic runs only while Cx.Pause is
                // false; otherwise the pause menu update runs, and a false return from it means
                // quit to the menu.
                CheckPause();
                bool is_back_to_menu = false;
                if (!Cx.Pause)
                {
                    // A false return ends the level. A failed level saves, ignoring any exception
                    // so the restart still happens, then restarts through BeginGame with the same
                    // actual_stage; any other end goes back to the menu.
                    if (!UpdateGamePhases(current_time))
                    {
                        if (game_phase == GAME_LEVEL_FAILED)
                        {
                            try
                            {
                                RMS_UpdateSavedData();
                            }
                            catch (Exception)
                            {
                            }

                            BeginGame(current_time);
                        }
                        else
                        {
                            //trig the show win code... for now: show menu
                            is_back_to_menu = true;
                        }
                    }

                }
                else
                {
                    if (!MenuPause_Update(current_time))
                    {
                        is_back_to_menu = true;
                    }
                }

                if (is_back_to_menu)
                {
                    //for the trial
                    if (actual_stage < 1) actual_stage = 1;

                    // Returning to the menu: the stage has just been raised to at least 1, since
                    // stage 0 is what MenuSelectLevel_Update substitutes for world 1 stage 1. Then
                    // the game phase becomes NO_GAME, level select opens and LoadMapBackground is
                    // called. Saving ignores exceptions, after which audio resets to the looping
                    // start music at full volume and the curtain values are cleared.
                    SetGamePhase(NO_GAME, current_time);
                    SetMenuPhase(MENU_SELECT_LEVEL);
                    LoadMapBackground();
                    try
                    {
                        RMS_UpdateSavedData();
                    }
                    catch (Exception)
                    {
                    }
                    sound.StopMusic();
                    sound.StopSoundFX(id_shuriken_launch_sound);
                    sound.SetVolumeMusic(1.0f);
                    sound.PlayMusic(id_start_music, true);
                    DrawCurtain_value = 0;
                    DrawCurtain_target = 0;
                }

            }
            else
            {
                // Both counters run only in menus: menu_phase_counter counts frames in the current
                // phase and drives the fade-in, while menu_exit_counter is -1 when no exit runs,
                // as UpdateMenuBlend treats it, and otherwise counts fade-out frames.
                menu_phase_counter++;

                if (menu_exit_counter >= 0)
                {
                    menu_exit_counter++;
                }

                //updating item menu
                if (menu_phase == MENU_SHOW_LOGO)
                {
                    // The chain below calls exactly one update method for the current menu_phase;
                    // a phase without a matching branch gets no menu update this frame.
                    UpdateLogoIntro(current_time);
                }
                else
                    if (menu_phase == MENU_INTRO)
                    {
                        UpdateIntro(current_time);
                    }
                    else
                        if (menu_phase == MENU_MAIN)
                        {
                            MenuMain_Update(current_time);
                        }
                        else
                            if (menu_phase == MENU_SELECT_LEVEL)
                            {
                                MenuSelectLevel_Update(current_time);
                            }
                            else
                                if (menu_phase == MENU_TRIAL_PROMO)
                                {
                                    MenuTrialPromo_Update(current_time);
                                }
                                else
                                    if (menu_phase == MENU_SHOW_TROPHIES)
                                    {
                                        MenuShowTrophies_Update(current_time);
                                    }
                                    else
                                        if (menu_phase == MENU_GRAPHICS)
                                        {
                                            MenuGraphics_Update(current_time);
                                        }
                                        else
                                            if (menu_phase == MENU_APPLY_CONFIRM)
                                            {
                                                MenuApplyConfirm_Update(current_time);
                                            }
                                            else
                                                if (menu_phase == MENU_OPTIONS)
                                                {
                                                    MenuOptions_Update(current_time);
                                                }
                                                else
                                                    if (menu_phase == MENU_CONTROLS)
                                                    {
                                                        MenuControls_Update(current_time);
                                                    }
                                                    else
                                                        if (menu_phase == MENU_SHOW_CREDITS)
                                                        {
                                                            MenuShowGeneric_Update(current_time);
                                                        }
            
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Completion callback for the storage device selector: EndShowSelector finishes the
        /// request, then saved data is loaded, and any exception during loading drops the device to
        /// null. Screen settings are applied from the save either way, a null device shows info
        /// text from entry 13, and the menu starts at the logo phase.
        /// </summary>
        private void GetDeviceCallback(IAsyncResult result)
        {
            Cx.storage_device = Microsoft.Xna.Framework.Storage.StorageDevice.EndShowSelector(result);
            try
            {
                //try to load save game data
                RMS_LoadSavedData();
            }
            catch (Exception)
            {
                Cx.storage_device = null;
            }
            
            ApplyScreenSettingsFromSave();

            if (Cx.storage_device == null)
            {
                SetInfoText(language.Item(13), Cx.CurrentTime(), 2000, true);
            }

            SetMenuPhase(MENU_SHOW_LOGO);
        }

        /// <summary>
        /// Always returns true, so every check that calls it depends only on its other conditions.
        /// </summary>
        private bool isPlayerAllowedToPurchaseContent()
        {
            return true;
        }
        /// <summary>
        /// Builds the main menu from language entries 2, 8, 4, optionally 15, then 29 and 7, so
        /// menu_n_item is 5 or 6. The optional entry needs isDemoMode and a non-null
        /// player_gamertag. MenuMain_ProcessCommand identifies each choice by its label, not its
        /// position, so the optional row does not shift the commands.
        /// </summary>
        private void MenuMain_SetItem()
        {
            int j;

            j = 0;
            menu_item[j] = language.Item(2); j++;
            menu_item[j] = language.Item(8); j++;
            menu_item[j] = language.Item(4); j++;
            if (isDemoMode && player_gamertag != null && isPlayerAllowedToPurchaseContent())
            {
                menu_item[j] = language.Item(15); j++;
            }
            menu_item[j] = language.Item(29); j++;
            menu_item[j] = language.Item(7); j++;
            menu_n_item = j;
        }


        #region picture + sound menu

        /// <summary>
        /// Logo phase, timed by frames: menu_phase_counter is turned into milliseconds at 60 frames
        /// per second, so frame 96 is 1600 ms, after which PlayVoiceOverSecondHalf receives true.
        /// Past SHOW_LOGO_DELAY the looping start music begins and the intro phase starts with
        /// menu_blend already at maximum.
        /// </summary>
        private void UpdateLogoIntro(long current_time)
        {
    
            int current_time_msec = (int)(menu_phase_counter * 1000.0f / 60.0f);

            //first half is played at 0 sec... 
            PlayVoiceOverSecondHalf(id_mitavan_sound, current_time_msec > 1600);

            if (current_time_msec > SHOW_LOGO_DELAY)
            {
                sound.PlayMusic(id_start_music, true);
                SetMenuPhase(MENU_INTRO);
                menu_blend = MAX_MENU_BLEND; //don't blend for it
            }

            }

        

        #endregion

        /// <summary>
        /// Intro phase: t is the phase time in milliseconds at 60 frames per second, and music
        /// volume rises linearly to 1 over the first 2500 ms, so 1250 ms gives 0.5. Before
        /// INTRO_DELAY input is ignored unless isLevelUnlocked(1, 2) is true. After that, any input
        /// opens the main menu, runs SyncAchievementsWithSteam and builds the menu labels.
        /// </summary>
        private void UpdateIntro(long current_time)
        {
            int t = (int)(menu_phase_counter * 1000.0f / 60.0f);

            sound.SetVolumeMusic(Math.Min(1, t / 2500.0f));

            if (t < INTRO_DELAY && !isLevelUnlocked(1,2))
            {
                return;
            }

            if (
               UpdateActs_first_exec
                && t > INTRO_DELAY)
            {
                t = INTRO_DELAY;
            }

            if (isAnyInputEntered())
            {
                SetMenuPhase(MENU_MAIN);
                SyncAchievementsWithSteam();
                MenuMain_SetItem();
            }
        }

        /// <summary>
        /// Derives menu_blend from the frame counters. With no exit running (menu_exit_counter at
        /// -1) it climbs 150 per phase frame up to MAX_MENU_BLEND; during an exit it falls 200 per
        /// exit frame down to 0. The clamps make it land exactly on the maximum and exactly on 0,
        /// the values the update methods compare against to accept input and to finish a
        /// transition.
        /// </summary>
        private void UpdateMenuBlend()
        {
            if (menu_exit_counter == -1)
            {
                menu_blend = Math.Min(MAX_MENU_BLEND, menu_phase_counter * 150);
            }
            else
            {
                menu_blend = Math.Max(0, MAX_MENU_BLEND - menu_exit_counter * 200);
            }
        }
        /// <summary>
        /// Moves the selection with wrap-around: down or right goes to the next item, up or left to
        /// the previous one, so with 5 items 4 goes to 0 and 0 goes to 4. Only one move is made per
        /// call, and the return value tells whether a move happened.
        /// </summary>
        private bool MenuMain_ProcessInput()
        {
            if (isActActivated(ACT_DOWN, true)
                || (isActActivated(ACT_RIGHT, true))
                )
            {
                menu_item_selected = (menu_item_selected + 1) % menu_n_item;
                sound.PlaySoundFX(id_menu_move_sound);
                return true;
            }
            if (isActActivated(ACT_UP, true)
                || (isActActivated(ACT_LEFT, true))
                )
            {
                menu_item_selected = ((menu_item_selected > 0) ? menu_item_selected : menu_n_item) - 1;
                sound.PlaySoundFX(id_menu_move_sound);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds a moving platform's end marker, tile + 1 in the entities layer, searching outward
        /// from (start_x, start_y) one distance step per recursive call. At each distance it tests
        /// left, right, up, down in that order, so the nearest marker wins and ties go to the
        /// earlier direction. A direction drops out off the map or at another tile equal to tile.
        /// The result packs y high and x low: a marker at (8, 3) gives (3 &lt;&lt; 16) | 8 =
        /// 196616, and uint.MaxValue means every direction dropped out.
        /// </summary>
        private uint InitEntities_FindMovingPlatformEndTile
            (int tile, int start_x, int start_y, bool search_left, bool search_right, bool search_up, bool search_down, int dist)
        {
            int sx, sy, tgttile;
            int mapw = map.Width();
            int maph = map.Height();

            //left
            sy = start_y;
            if (search_left)
            {
                sx = start_x - dist;
                if (sx < 0) { search_left = false; }
                else
                {
                    tgttile = map.GetTileAtPosition(sx, sy, MAP_LAYER_ENTITIES);
                    // Meeting another platform tile of the same type ends this direction, so the
                    // search cannot pass it to reach a marker beyond.
                    if (tgttile == tile) //found same type, stop search
                    {
                        search_left = false;
                    }
                    if (tgttile == tile + 1)
                    {
                        return (uint)((sy << 16) | (sx));
                    }
                }
            }

            //right
            if (search_right)
            {
                sx = start_x + dist;
                if (sx >= mapw) { search_right = false; }
                else
                {
                    tgttile = map.GetTileAtPosition(sx, sy, MAP_LAYER_ENTITIES);
                    if (tgttile == tile) //found same type, stop search
                    {
                        search_right = false;
                    }
                    if (tgttile == tile + 1)
                    {
                        return (uint)((sy << 16) | (sx));
                    }
                }
            }

            //up
            sx = start_x;
            if (search_up)
            {
                sy = start_y - dist;
                if (sy < 0) { search_up = false; }
                else
                {
                    tgttile = map.GetTileAtPosition(sx, sy, MAP_LAYER_ENTITIES);
                    if (tgttile == tile) //found same type, stop search
                    {
                        search_up = false;
                    }
                    if (tgttile == tile + 1)
                    {
                        return (uint)((sy << 16) | (sx));
                    }
                }
            }

            //down
            if (search_down)
            {
                sy = start_y + dist;
                if (sy >= maph) { search_down = false; }
                else
                {
                    tgttile = map.GetTileAtPosition(sx, sy, MAP_LAYER_ENTITIES);
                    if (tgttile == tile) //found same type, stop search
                    {
                        search_down = false;
                    }
                    if (tgttile == tile + 1)
                    {
                        return (uint)((sy << 16) | (sx));
                    }
                }
            }

            // Recursion stops only when all four directions are off; unrequested directions start
            // off, so a horizontal platform recurses until both left and right are done.
            if (!search_left && !search_right && !search_up && !search_down)
            {
                return uint.MaxValue;
            }

            return (InitEntities_FindMovingPlatformEndTile(tile, start_x, start_y, search_left, search_right, search_up, search_down, dist + 1));
        }
        /// <summary>
        /// Builds all entities for the loaded map. Every slot is reset to ENTITY_TYPE_NULL, then
        /// slot 0 becomes Akane and slots 1 to 16 her mantle chain, each passing i - 1 as its last
        /// init argument so slot k follows slot k - 1. Then every cell of the entities layer is
        /// read column by column, and each recognised tile value spawns its entity at the cell's
        /// pixel position using map.tile_size.
        /// </summary>
        private void InitEntities(long current_time)
        {
            int i, j, tile, ti, tj;
            int mapw = map.Width();
            int maph = map.Height();

            for (i = 0; i < MAX_ENTITIES; i++)
            {
                entity[i].type = ENTITY_TYPE_NULL;
            }

            //ninja building
            i = 0;
            entity[i].init(ENTITY_TYPE_AKANE, 0, 0, 0, 0, id_akane, 4, 0, -1);
            entity[i].set_cbox(-14, -60, 14, 0);
            entity[i].set_status(ENTITY_STATUS_STANDING, current_time);
            i++;

            //ninja tail building
            for (; i < 17; i++)
            {
                entity[i].init(ENTITY_TYPE_AKANE_MANTLE, 0, 0, 0, 0, id_mantle, 0, 0, i - 1);
                entity[i].set_cbox(-NINJA_TAIL_WIDTH, -16, NINJA_TAIL_WIDTH, 0);
            }

            //init all other entities based on map tile
            for (i = 0; i < mapw; i++)
            {
                for (j = 0; j < maph; j++)
                {
                    tile = map.GetTileAtPosition(i, j, MAP_LAYER_ENTITIES);

                    //moving platform: 100 102 104 
                    if (tile >= 100 && tile < 110 && (tile % 2 == 0))
                    {
                        // Tiles 100 and 102 start moving platforms, 100 searching left and right
                        // and 102 up and down. If no marker is found, endpos stays uint.MaxValue
                        // and both decoded coordinates become 65535.
                        uint endpos = uint.MaxValue;

                        if (tile == 100 || tile == 102)
                        {
                            endpos = InitEntities_FindMovingPlatformEndTile(tile, i, j, (tile == 100), (tile == 100), (tile == 102), (tile == 102), 1);

                            // The end tile is decoded from the packed value: x from the low 16
                            // bits, y from the high 16 bits.
                            GenerateMovingPlatformXY(i, j, (float)(endpos & 0xFFFF), (float)((endpos >> 16) & 0xFFFF), current_time);
                        }

                    }

                    // Tile 110 and tile 104 both call GenerateMovingPlatformFallingOrTriggered,
                    // passing true for 110 and false for 104.
                    if (tile == 110)
                    {
                        GenerateMovingPlatformFallingOrTriggered(true, i, j, current_time);
                    }

                    if (tile == 104)
                    {
                        GenerateMovingPlatformFallingOrTriggered(false, i, j, current_time);
                    }

                    // The start tile sets all 17 player slots to the cell's horizontal centre and
                    // to y = j * tile_size; slot 0 is then moved one tile further, to (j + 1) *
                    // tile_size.
                    if (tile == id_map_sp_start)
                    {
                        for (ti = 0; ti < 17; ti++)
                        {
                            entity[ti].x = i * map.tile_size + map.tile_size / 2;
                            entity[ti].y = j * map.tile_size;
                        }
                        entity[0].y += map.tile_size;

                    }

                    if (tile == id_map_sp_end)
                    {
                        GenerateEntityGeneric(ENTITY_TYPE_LEVEL_END, 0, i * map.tile_size, j * map.tile_size, 0, 0, -1, map.tile_size * 4, 0, current_time);
                    }

                    //specials tile shuriken
                    if (tile >= 70 && tile < 80)
                    {
                        // Tiles 70 to 79 become triggers with subtypes 1 to 10 (tile - 69).
                        GenerateEntityGeneric(ENTITY_TYPE_TRIGGER, tile - 69, i * map.tile_size, j * map.tile_size, 0, 0, -1, 2 * map.tile_size, 0, current_time);
                    }

                    if (tile >= 97 && tile < 100)
                    {
                        // Tiles 97 to 99 become objects with subtypes 0 to 2, and the sprite id is
                        // offset from id_object_background by the same amount.
                        GenerateEntityGeneric(ENTITY_TYPE_OBJECT, tile - 97, i * map.tile_size, j * map.tile_size, 0, 0, id_object_background + tile - 97, 4 * map.tile_size, 0, current_time);
                    }

                    if (tile >= 106 && tile < 108)
                    {
                        // Tiles 106 and 107 become lava with subtypes 1 and 2, centred in the cell
                        // by the + 0.5 offsets.
                        ti = tile - 105;
                        GenerateEntityGeneric(ENTITY_TYPE_LAVA, ti, (i + 0.5f) * map.tile_size, (j + 0.5f) * map.tile_size, 0, 0, id_lava, map.tile_size / 2, 1, current_time);
                    }

                    if (tile >= 112 && tile < 120)
                    {
                        // Tiles 112 to 119 become water with subtypes 0 to 7, where subtypes 0 to
                        // 3 use sprite id_water + 1 and 4 to 7 use id_water. The returned index is
                        // kept so its max_hp can be changed below.
                        ti = tile - 112;
                        tj = GenerateEntityGeneric(ENTITY_TYPE_WATER, ti, (i + 0.5f) * map.tile_size, (j + 0.5f) * map.tile_size, 0, 0, id_water + (ti < 4 ? 1 : 0), map.tile_size / 2, 0, current_time);
                        //tiles under has valid water properties. If tile under is not also water tile, then we can generate splash below water
                        if (map.GetTileAtPosition(i, j + 1, MAP_LAYER_ENTITIES) - 112 >= 4)
                        {
                            entity[tj].max_hp = 1;
                        }
                    }

                    if (tile >= 84 && tile <= 86)
                    {
                        // Tiles 84 to 86 become spikes of type 1 to 3, placed 16 units into the
                        // cell horizontally and at (j + 1) * tile_size vertically.
                        GenerateSpikes(i * map.tile_size + 16, (j + 1) * map.tile_size, current_time, tile - 83);
                    }
                }
            }

        }


        /// <summary>
        /// Starts the level at actual_world and actual_stage: loads its data, builds entities, sets
        /// level parameters and switches music, with intro music for stage 0 and in-game music
        /// otherwise. It is also the restart path after a failed level.
        /// </summary>
        private void BeginGame(long current_time)
        {
            LoadGameData();
            InitEntities(current_time);
            SetLevelParameters(current_time);

            sound.StopMusic();
            sound.PlayMusic(actual_stage == 0 ? id_intro_music : id_ingame_music, true);
            sound.SetVolumeMusicTarget(ingame_music_volume_max);

            //init time reference for game session
            current_time = Cx.CurrentTime();
            SetGamePhase(GAME_LEVEL_INTRO, current_time);
            level_start_time = current_time;

            // Stage 0 moves straight from the intro phase to the cutscene phase and runs one
            // UpdateGamePhases, with flash_request set to 1 both before and after that call.
            if (actual_stage == 0)
            {
                SetGamePhase(GAME_CUTSCENE, current_time);
                flash_request = 1.0f;
                UpdateGamePhases(current_time);
                flash_request = 1.0f;
            }

            // flawless_stage and kunai_less_stage start true for every stage except 0, where they
            // start false.
            flawless_stage = actual_stage != 0;
            kunai_less_stage = actual_stage != 0;
        }

        #region In game code

        /// <summary>
        /// Runs the main menu choice after the fade-out by mapping the selected label back to its
        /// language index, so the row position does not matter. 2 or 22 open level select at world
        /// 1 stage 1 and call LoadMapBackground. 4 shows credits; 5 controls, 8 trophies and 29
        /// options each prepare their labels before the switch. 7 opens the trial promotion in demo
        /// mode and otherwise calls Exit, which ends the game loop.
        /// </summary>
        private void MenuMain_ProcessCommand()
        {
            int command_id;
            string text = menu_item[menu_item_selected];
            long current_time = Cx.CurrentTime();

            command_id = language.Index(text);

            if (command_id == 2 || command_id == 22)
            {


                actual_world = 1;
                actual_stage = 1;
                LoadMapBackground();
                SetMenuPhase(MENU_SELECT_LEVEL);
                return;
            }

            //credits
            if (command_id == 4)
            {
                SetMenuPhase(MENU_SHOW_CREDITS);
                return;
            }
            //controls
            if (command_id == 5)
            {
                MenuControls_SetItem();
                SetMenuPhase(MENU_CONTROLS);
                return;
            }

            //trophies
            if (command_id == 8)
            {
                MenuShowTrophies_SetItem(current_time);
                SetMenuPhase(MENU_SHOW_TROPHIES);
                return;
            }

            if (command_id == 29)
            {
                MenuOptions_SetItem(current_time);
                SetMenuPhase(MENU_OPTIONS);
                return;
            }

            if (command_id == 7)
            {
                if (isDemoMode && isPlayerAllowedToPurchaseContent())
                {
                        SetMenuPhase(MENU_TRIAL_PROMO);
                        
                    return;
                }

                this.Exit();

            }
        }
        /// <summary>
        /// Main menu update. The labels are rebuilt every frame, before blending and input, so the
        /// list follows the current isDemoMode and player_gamertag. Only OK starts an exit here,
        /// and its command runs once the fade-out reaches zero.
        /// </summary>
        private void MenuMain_Update(long current_time)
        {
            MenuMain_SetItem();
            UpdateMenuBlend();

            if (menu_blend == MAX_MENU_BLEND)
            {
                MenuMain_ProcessInput();

                if (isActActivated(ACT_OK, true))
                {
                    sound.PlaySoundFX(id_menu_OK_sound);
                    SetMenuExitCode(MENU_EXIT_OK);
                }
            }


            if (menu_exit_counter > 0)
            {

                if (menu_blend == 0.0f)
                {
                    MenuMain_ProcessCommand();
                }
            }


        }
        /// <summary>
        /// Level select input. Left and right step the stage with wrap-around. Up and down step the
        /// world, store current_time in DrawMenuSelectLevel_world_start_time and reload the
        /// background. Unlike the list menus, every pressed action is handled in the same frame. OK
        /// on a locked level plays the locked sound and counts as a level change, so the trial info
        /// text is refreshed, and any change plays the move sound.
        /// </summary>
        private void MenuSelectLevel_ProcessInput(long current_time)
        {
            bool is_level_changed = false;
            bool is_world_changed = false;
                 
            if (isActActivated(ACT_LEFT, true))
            {
                // Stages wrap between LEVEL_1 and MAX_STAGES, and worlds between WORLD_1 and MAX_WORLDS.
                actual_stage
                   = actual_stage == LEVEL_1
                   ? MAX_STAGES
                   : actual_stage - 1;
                is_level_changed = true;
            }

            if (isActActivated(ACT_RIGHT, true))
            {
                actual_stage
                   = actual_stage == MAX_STAGES
                   ? LEVEL_1
                   : actual_stage + 1;
                is_level_changed = true;
            }

            if (isActActivated(ACT_UP, true))
            {
                actual_world = actual_world == WORLD_1 
                    ? MAX_WORLDS 
                    : actual_world - 1;
                DrawMenuSelectLevel_world_start_time = current_time;
                is_world_changed = true;
            }

            if (isActActivated(ACT_DOWN, true))
            {
                actual_world = actual_world == MAX_WORLDS
                    ? WORLD_1
                    : actual_world + 1;
                DrawMenuSelectLevel_world_start_time = current_time;
                is_world_changed = true;
            }

            if (is_world_changed)
            {
                LoadMapBackground();
            }

            if (isActActivated(ACT_OK, true))
            {
                if (isLevelUnlocked(actual_world, actual_stage))
                {
                    sound.PlaySoundFX(id_menu_OK_sound);
                    SetMenuExitCode(MENU_EXIT_OK);
                }
                else
                {
                    sound.PlaySoundFX(id_menu_LOCKED_sound);
                    is_level_changed = true;
                }
            }
            if (isActActivated(ACT_BACK, true))
            {
                sound.PlaySoundFX(id_menu_BACK_sound);
                SetMenuExitCode(MENU_EXIT_BACK);

            }

            if ((is_world_changed || is_level_changed))
            {
                // SetNotAvailableInTrialInfoText is told whether the selected world is beyond 1.
                SetNotAvailableInTrialInfoText(actual_world > 1, current_time);
                sound.PlaySoundFX(id_menu_move_sound);
            }
        }

        /// <summary>
        /// After the fade-out, OK turns world 1 stage 1 into stage 0 and starts the game, so
        /// BeginGame takes its stage 0 path: intro music, the cutscene phase and both stage flags
        /// false. Back rebuilds the main menu labels and returns there.
        /// </summary>
        private void MenuSelectLevel_Update(long current_time)
        {
            UpdateMenuBlend();

            if (menu_blend == MAX_MENU_BLEND)
            {
                MenuSelectLevel_ProcessInput(current_time);
            }

            if (menu_exit_counter > 0 && menu_blend == 0.0f)
            {
                if (menu_exit_code == MENU_EXIT_OK) //validate choice
                {
                    if (actual_world == 1 && actual_stage == 1) actual_stage = 0;
                    BeginGame(current_time);
                }

                if (menu_exit_code == MENU_EXIT_BACK) //cancel
                {
                    //back to menu
                    MenuMain_SetItem();
                    SetMenuPhase(MENU_MAIN);
                }
            }

        }
        #endregion





        #region drawing



        /// <summary>
        /// Draws bordered text: four copies at diagonal offsets of d (2 for fonts above 2, else 1)
        /// in the colour built from color_rgba with factors 0, 0, 0, 1. The text itself then goes
        /// at x, y with factors 1, 1, 1, 1. The colour lives in the shared field
        /// DrawTextWithBlackBorder_color and is rebuilt on each call.
        /// </summary>
        private void DrawTextWithBlackBorder(int nfont, string text, float x, float y, uint color_rgba, int angle)
        {
            float d = (nfont > 2) ? 2 : 1;
            Cx.ColorInit(ref DrawTextWithBlackBorder_color, color_rgba,  0, 0, 0, 1);//back

            Cx.Text(nfont, text, x + d, y - d, 0, DrawTextWithBlackBorder_color, angle);
            Cx.Text(nfont, text, x + d, y + d, 0, DrawTextWithBlackBorder_color, angle);
            Cx.Text(nfont, text, x - d, y - d, 0, DrawTextWithBlackBorder_color, angle);
            Cx.Text(nfont, text, x - d, y + d, 0, DrawTextWithBlackBorder_color, angle);

            Cx.ColorInit(ref DrawTextWithBlackBorder_color, color_rgba, 1, 1, 1, 1);//front
            Cx.Text(nfont, text, x, y, 0, DrawTextWithBlackBorder_color, angle);

        }
        /// <summary>
        /// Draws a menu label at the fixed x of 96, upper-cased, through DrawTextWithBlackBorder.
        /// </summary>
        private void DrawMenuItem(int nfont, string text, float y, int k, int flag, int angle = 0)
        {
            const float x = 96.0f;

            text = text.ToUpper();

            // ITEM_EVIDENCED in flag picks the highlight colour.
            DrawTextWithBlackBorder(nfont, text, x, y, (flag & ITEM_EVIDENCED) != 0 ? 0xffe400ff : 0xa0a0a0ff, angle);
        }


        /// <summary>
        /// Draws a sliding info bar with text, where k is the elapsed share of the display time in
        /// thousandths. The bar value c stays 200 until k passes 800, then equals 1000 - k,
        /// reaching 0 at 1000. Text alpha is (c - 100) * 2 clamped at 0, so at k = 850 c is 150 and
        /// alpha 100, and the text is gone by k = 900 while the bar still fades. The bar's x comes
        /// from blend, with k capped at 100, between an offscreen start and a stop set by text
        /// width.
        /// </summary>
        private void DrawInfoText(String text, float y, int k, bool isLeftSide)
        {
            float key_x;

            uint c = (uint)((k > 800) ? 1000 - k : 200);

            float w = Cx.TextWidth(id_FONT_WHITE, text, 0);

            // The text colour keeps 0xffffff in its upper three bytes with the computed alpha in
            // the low byte; for k up to 1000 that alpha is at most 200, so the byte cast keeps it.
            uint color = 0xffffff00 | (byte)Math.Max(0, ((int)c - 100) * 2);

            if (isLeftSide)
            {
                key_x = blend(-240 * 4.0f, -205 * 4.0f + w + 96 * 1.0f, Math.Min(100, k));
                Cx.DrawSprite(id_info_bar, key_x, y, 960, 45, c, 0);

                DrawTextWithBlackBorder(id_FONT_WHITE, text, key_x + 240 * 4 - w - 140, y, color, 0);
            }
            else
            {

                key_x = blend(240 * 4.0f, 205 * 4.0f - w - 96 * 1.0f, Math.Min(100, k));
                Cx.DrawSprite(id_info_bar, key_x, y, 960, 45, c, 1);

                DrawTextWithBlackBorder(id_FONT_WHITE, text, key_x + 140, y, color, 0);
            }

        }

        /// <summary>
        /// Overlay entry point: k = DrawInfoText_time * 1000 / UpdateOverlayText_delay_msec, so a
        /// 2000 ms message at 1700 ms gives k = 850. The bar is drawn at y = 270.
        /// </summary>
        private void DrawInfoText()
        {
            int k;
            int y = 135 * 2;
            k = (DrawInfoText_time * 1000) / (UpdateOverlayText_delay_msec);
            DrawInfoText(DrawInfoText_text, y, k, UpdateOverlayText_isLeftSide);

        }

        /// <summary>
        /// Pause overlay. flags is half the milliseconds since the pause started
        /// (Environment.TickCount against Cx.PauseStartTime plus Cx.CurrentTimeOffset), capped at
        /// 0xC8 = 200 after 400 ms, and goes to Cx.DrawFlatSquare over 960 by 540. With help
        /// showing nothing else is drawn. Otherwise text alpha is (flags - 100) * 2 clamped at 0,
        /// invisible for the first 200 ms and 200 at 400 ms.
        /// </summary>
        private void DrawPause()
        {
            uint flags;
            int i, y;

            flags = (uint)Math.Min(0xC8, ((Environment.TickCount - (Cx.PauseStartTime + Cx.CurrentTimeOffset)) / 2));
            Cx.DrawFlatSquare(0, 0, 480 * 2, 270 * 2, flags);

            if (DrawPause_ShowHelp)
            {
                return;
            }

            byte alpha = (byte)Math.Max(0, ((int)flags - 100) * 2);
            // menu_item and menu_n_item are overwritten with the two pause labels from entries 3
            // and 7 on every draw, so the shared list holds these while paused.
            i = 0;
            menu_item[i] = language.Item(3); i++;
            menu_item[i] = language.Item(7); i++;
            menu_n_item = i;
            y = 135;
            // The title from entry 14 is centred on x = 480 by subtracting half its width. Rows
            // follow 60 below it and 40 apart, the selected row in 0xfc6e06 and the others in
            // 0xc0c0c0, each with the alpha in its low byte.
            DrawTextWithBlackBorder(id_FONT_WHITE, language.Item(14), 240 * 2 - Cx.TextWidth(id_FONT_WHITE, language.Item(14), 0) / 2, y, (0xffffff00 | alpha), 0);
            y += 30 * 2;
            for (i = 0; i < menu_n_item; i++)
            {
                DrawTextWithBlackBorder(
                                          id_FONT_WHITE
                                        , menu_item[i]
                                        , 240 * 2 - Cx.TextWidth(id_FONT_WHITE, menu_item[i], 0) / 2
                                        , y, (uint)(((menu_item_selected == i) ? 0xfc6e0600 : 0xc0c0c000) | alpha)
                                        , 0);
                y += 40;
            }

            // APP_VERSION takes flags rather than the text alpha in its low byte, so it fades in
            // from the start of the pause.
            DrawTextWithBlackBorder(id_FONT_SMALLEST, APP_VERSION, 96, 486, 0xffffff00 | flags, 0);
        }

        #endregion drawing
    }

}
