/*
 * Holds the game's core state: the constants for game phases, menus, entity types, asset IDs and
 * input actions, plus the start-up code that builds the canvas, sound, language, platform and
 * input subsystems. Input comes in through UpdateActs. That method first waits for a button or key
 * to pick the main device, then each frame turns newly pressed bindings into flags in acts_state,
 * which isActActivated reads and can consume. Settings and key bindings live in the 256-byte
 * saved_data_bytes buffer. It is filled with defaults and then read from or created in a storage
 * container by RMS_LoadSavedData, and RMS_UpdateSavedData writes it back.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Nuclex.Input;

namespace AkaneTheKunoichi {
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class MainPRG : Microsoft.Xna.Framework.Game {
        const float MAX_MENU_BLEND = 10000;
        /// <summary>
        /// Bit flags for menu items, so several can be combined in one int, for example
        /// ITEM_RIGHT_ALIGNED | ITEM_DARKENED gives 6.
        /// </summary>
        const int ITEM_LEFT_ALIGNED = 1;
        const int ITEM_RIGHT_ALIGNED = 2;
        const int ITEM_DARKENED = 4;
        const int ITEM_EVIDENCED = 8;
        const int ITEM_LOCKED = 16;
        const int id_FONT_SMALLEST = 0;
        const int id_FONT_WHITE = 1;
        /// <summary>
        /// Byte offsets into saved_data_bytes. Each int takes four bytes, so the width uses 64..67
        /// and the height 68..71. Each flag takes one byte, at 72..75.
        /// </summary>
        const int SAVE_OFFSET_SCREEN_RES_WIDTH = 64;
        const int SAVE_OFFSET_SCREEN_RES_HEIGHT = 68;
        const int SAVE_OFFSET_IS_FULLSCREEN = 72;
        const int SAVE_OFFSET_IS_FILTERED = 73;
        const int SAVE_OFFSET_IS_MUSIC_ON = 74;
        const int SAVE_OFFSET_IS_SFX_ON = 75;
        /// <summary>
        /// Joystick bindings for acts 1..11 take 4 bytes each from offset 80, ending at 123.
        /// Keyboard bindings start at 128 and end at 171, so both tables fit inside SAVE_DATA_SIZE.
        /// </summary>
        const int SAVE_OFFSET_JOYSTICK_CONTROLS = 80;
        const int SAVE_OFFSET_KEYBOARD_CONTROLS = 128;
        const int SAVE_DATA_SIZE = 256;
        const int MENU_SPACING = 32;
        const int MAX_TROPHIES = 7;
        const int MAX_GRAPHICS_SETTINGS = 4;
        /// <summary>
        /// Values stored in game_phase by SetGamePhase. NO_GAME means no game is running.
        /// </summary>
        const int NO_GAME = -1;
        const int GAME_LEVEL_INTRO = 0;
        const int GAME_LEVEL_MIDDLE = 1;
        const int GAME_NINJUTSU = 2;
        const int GAME_CUTSCENE = 3;
        const int GAME_LEVEL_FAILED = 4;
        const int GAME_LEVEL_EXITING = 5;
        const int GAME_LEVEL_COMPLETED = 6;
        const int GAME_OVER = 7;

        /// <summary>
        /// A negative value keeps the no-menu marker apart from every real MENU_ value, which are
        /// all 0 or higher.
        /// </summary>
        const int NO_MENU = -16;
        const int MENU_LOAD_SAVE = 0;
        const int MENU_SHOW_LOGO = 1;
        const int MENU_INTRO = 2;
        const int MENU_MAIN = 3;
        const int MENU_SELECT_LEVEL = 5;
        const int MENU_SHOW_TROPHIES = 8;
        const int MENU_TRIAL_PROMO = 9;
        const int MENU_OPTIONS = 10;
        const int MENU_CONTROLS = 11;
        const int MENU_GRAPHICS = 12;
        const int MENU_APPLY_CONFIRM = 13;
        const int MENU_SHOW_CREDITS = 14;
        /// <summary>
        /// Values of menu_exit_code. SetMenuPhase resets the code to MENU_EXIT_NULL, and
        /// SetMenuExitCode sets the others.
        /// </summary>
        const int MENU_EXIT_NULL = 0;
        const int MENU_EXIT_OK = 1;
        const int MENU_EXIT_BACK = 2;
        const int SHOW_LOGO_DELAY = 8000;
        const int INTRO_DELAY = 17500;
        const int SHOW_TROPHY_DELAY = 6000;
        const int OVERLAY_TEXT_DELAY = 3000;
        const int MAX_WORLDS = 5;
        const int MAX_STAGES = 3;
        const int WORLD_1 = 1;
        const int LEVEL_1 = 1;
        const int NINJUTSU_DELAY = 2000;
        const int LEVEL_INTRO_DELAY = 4000;
        const int LEVEL_COMPLETED_DELAY = 16000;
        const int LEVEL_FAILED_DELAY = 4000;
        const float GRAVITY = 0.3f;
        const float MAX_GRAVITY = 12;
        const int MAX_ENTITIES = 2000;
        const int MAX_MANTLE_SEGS = 16;
        const int MAIN_CHARACTER_INDEX = 0;
        const int NINJA_TAIL_WIDTH = 8;
        /// <summary>
        /// The map layer that holds entities, triggers and the start and end tiles.
        /// </summary>
        const int MAP_LAYER_ENTITIES = 1;
        const int id_map_sp_start = 120;
        const int id_map_sp_end = 121;

        /// <summary>
        /// Each entity type uses its own bit, so a set of types can be tested with one mask.
        /// ENTITY_TYPE_NULL is 0 and matches no mask.
        /// </summary>
        const int ENTITY_TYPE_NULL = 0;
        const int ENTITY_TYPE_AKANE = 0x0000_0001;
        const int ENTITY_TYPE_AKANE_KUNAI = 0x0000_0002;
        const int ENTITY_TYPE_AKANE_MANTLE = 0x0000_0004;
        const int ENTITY_TYPE_ENEMY_KUNAI = 0x0000_0008;
        const int ENTITY_TYPE_WALKING_NINJA = 0x0000_0010;
        const int ENTITY_TYPE_SHOOTING_NINJA = 0x0000_0020;
        const int ENTITY_TYPE_MONK = 0x0000_0040;
        const int ENTITY_TYPE_MONK_HAT = 0x0000_0080;
        const int ENTITY_TYPE_DOG = 0x0000_0100;
        const int ENTITY_TYPE_STALACTITE = 0x0000_0200;
        const int ENTITY_TYPE_SPIKES = 0x0000_0400;
        const int ENTITY_TYPE_BOSS = 0x0000_0800;
        const int ENTITY_TYPE_MANEKINEKO_FRAGMENT = 0x0000_1000;
        const int ENTITY_TYPE_KIMONO_PIECE = 0x0000_2000;
        const int ENTITY_TYPE_BONUS = 0x0000_4000;
        const int ENTITY_TYPE_GORO = 0x0000_8000;
        const int ENTITY_TYPE_GEISHA = 0x0001_0000;
        const int ENTITY_TYPE_MOVING_PLATFORM_X = 0x0002_0000;
        const int ENTITY_TYPE_MOVING_PLATFORM_Y = 0x0004_0000;
        const int ENTITY_TYPE_MOVING_PLATFORM_FALLING = 0x0008_0000;
        const int ENTITY_TYPE_MOVING_PLATFORM_TRIGGERED = 0x0010_0000;
        /// <summary>
        /// The union of the four moving-platform bits: 0x20000 | 0x40000 | 0x80000 | 0x100000 =
        /// 0x1E0000. One AND against it tests for any platform kind.
        /// </summary>
        const int ENTITY_TYPE_MOVING_PLATFORM = 0x0001_E0000;
        const int ENTITY_TYPE_LEVEL_END = 0x0020_0000;
        const int ENTITY_TYPE_TRIGGER = 0x0040_0000;
        const int ENTITY_TYPE_OBJECT = 0x0080_0000;
        const int ENTITY_TYPE_WATER = 0x0100_0000;
        const int ENTITY_TYPE_LAVA = 0x0200_0000;
        const int ENTITY_TYPE_PARTICLE_HIT = 0x0400_0000;
        const int ENTITY_TYPE_PARTICLE_SMOKE = 0x0800_0000;
        const int ENTITY_TYPE_PARTICLE_WATER = 0x1000_0000;
        const int ENTITY_TYPE_PARTICLE_SNOW = 0x2000_0000;

        const int id_start_music = 1;
        const int id_ingame_music = 2;
        const int id_boss_music = 3;
        const int id_level_end_music = 4;
        const int id_intro_music = 5;

        const int id_menu_move_sound = 1;
        const int id_menu_OK_sound = 2;
        const int id_menu_LOCKED_sound = 3;
        const int id_menu_BACK_sound = 4;
        const int id_manekineko_broken_sound = 5;
        const int id_kimono_piece_taken_sound = 6;
        const int id_shuriken_launch_sound = 7;
        const int id_wall_grabbing_sound = 8;
        const int id_levelend_sound = 9;
        const int id_mitavan_sound = 10;
        const int id_enemy_bounce_A_sound = 11;
        const int id_enemy_bounce_B_sound = 12;
        const int id_akane_jump_sound = 13;
        const int id_akane_wound_sound = 14;
        const int id_akane_die_sound = 15;
        const int id_ninjutsu_sound = 16;
        const int id_dogs_barking_sound = 17;
        const int id_bonus_taken_sound = 18;
        const int id_kunai_hitting = 19;
        const int id_ambush_sound = 20;
        const int id_get_ready_vo = 30;

        const int id_trophy_info_plate = 1;
        const int id_trophy_taken = 2;
        const int id_trophy_untaken = 3;
        const int id_info_bar = 4;
        const int id_title = 5;
        const int id_menu_border = 6;
        const int id_select_level_plate = 7;
        const int id_button = 10;
        const int id_mitavan_logo = 14;
        public const int id_base_tile = 15;
        const int id_star = 17;
        const int id_intro_bk_A = 18;
        const int id_intro_bk_B = 19;
        const int id_intro_bk_C = 20;
        const int id_intro_akane = 21;
        const int id_trial_promo = 22;

        const int id_akane_kimono = 26;
        const int id_girl_kimono = 27;
        const int id_hiromi = 28;
        const int id_goro = 29;
        const int id_akane = 30;
        const int id_mantle = 31;
        const int id_kunai = 32;
        const int id_manekineko = 33;
        const int id_heart = 34;
        const int id_hourglass = 35;
        const int id_num_font = 36;
        const int id_kimono_piece = 37;
        const int id_smart_bomb = 38;
        const int id_pow = 39;
        const int id_object_background = 40;
        const int id_level_completed = 43;
        const int id_level_intro_backdrop = 44;
        const int id_level_intro_world = 45;
        const int id_target_arrow = 50;
        const int id_enemy_walking_ninja = 51;
        const int id_enemy_shooting_ninja = 52;
        const int id_enemy_kunai = 53;
        const int id_enemy_monk = 54;
        const int id_enemy_monk_hat = 55;
        const int id_enemy_dog = 56;
        const int id_enemy_stalactite = 57;
        const int id_enemy_spikes = 58;
        const int id_enemy_boss = 59;
        const int id_map_tile = 70;
        const int id_map_background = 71;
        const int id_particle_hit = 81;
        const int id_particle_smoke = 82;
        const int id_particle_water = 83;
        const int id_water = 84;
        const int id_particle_snow = 86;
        const int id_lava = 87;
        const int id_game_completed_good = 90;
        const int id_game_completed_bad = 91;

        /// <summary>
        /// Action indices into acts_state and both control maps. Index 0 is never bound, and
        /// SaveControls and LoadControlsFromSave skip it.
        /// </summary>
        const int ACT_LEFT = 1;
        const int ACT_RIGHT = 2;
        const int ACT_UP = 3;
        const int ACT_DOWN = 4;
        const int ACT_JUMP = 5;
        /// <summary>
        /// Shares index 5 with ACT_JUMP, so the same binding confirms in menus and jumps in play.
        /// </summary>
        const int ACT_OK = 5;
        const int ACT_BACK = 6;
        const int ACT_FIRE = 7;
        /// <summary>
        /// Shares index 7 with ACT_FIRE, so one binding serves both.
        /// </summary>
        const int ACT_BUY = 7;
        const int ACT_NINJUTSU = 8;
        const int ACT_PREV_NINJUTSU = 9;
        const int ACT_NEXT_NINJUTSU = 10;
        const int ACT_PAUSE = 11;
        /// <summary>
        /// Array size for the action tables: indices 0..11.
        /// </summary>
        const int MAX_ACT = 12;

        private string player_gamertag = "DUMMY";

        private MSound sound;
        public Canv Cx;
        private string RMS_StoreName = "AkaneTheKunoichi";
        public Language language;
        public string[] menu_item = new string[20];
        private int menu_item_selected;
        private int menu_n_item;
        public GameMap map;
        private int game_phase = NO_GAME;
        private int menu_phase = NO_MENU;
        private int game_phase_counter;
        private int game_cut_scene;
        private long game_phase_start_time;
        private int menu_exit_code;
        private int menu_phase_counter;
        private int menu_exit_counter;
        private Boolean[] isKimonoPieceTaken = new Boolean[3];
        private int ninjutsu_selected = 2;
        public SteamWrapper steamwrapper;
        /// <summary>
        /// Stick deflection beyond which UpdateActs_Single counts the left stick as a directional
        /// act. For example, an X of -0.5 activates ACT_LEFT, but -0.3 does not.
        /// </summary>
        public float joy_threshold = 0.4f;
        public float joy_x;
        public float joy_y;
        /// <summary>
        /// One flag per action, set on a new press by UpdateActs and cleared on release or when
        /// consumed by isActActivated.
        /// </summary>
        private Boolean[] acts_state = new Boolean[MAX_ACT];
        /// <summary>
        /// A fixed pool filled in InitApp, so entries are never null after start-up. The slot at
        /// MAIN_CHARACTER_INDEX is 0.
        /// </summary>
        public Entity[] entity = new Entity[MAX_ENTITIES];
        private Boolean isUsing360Pad;
        /// <summary>
        /// Active bindings, indexed by ACT_ constants, filled from the defaults or from the save
        /// buffer.
        /// </summary>
        private Keys[] control_map_keyboard = new Keys[MAX_ACT];
        private JoystickButtons[] control_map_joystick = new JoystickButtons[MAX_ACT];
        private InputManager nuclex_input;

        /// <summary>
        ///  Blends two values together using the given blend factor
        /// </summary>
        /// <param name="from">value 1</param>
        /// <param name="to">value 2</param>
        /// <param name="blend_factor">blend factor</param>
        /// <returns>the blended value</returns>
        public float blend(float from, float to, float blend_factor) {
            // blend_factor is a percentage. For example, blend(0, 200, 25) = (0*75 + 200*25)/100 =
            // 50, and a factor of 0 returns from unchanged.
            return (from * (100.0f - blend_factor) + to * blend_factor) / 100.0f;
        }
        long fps_last_frame_time = 0;
        int fps = 0;
        int n_frame_processed = 0;
        Boolean isDemoMode = false;
        string APP_VERSION;

        public MainPRG() {
            // Cx is still unset when the constructor runs, so the subsystems are built here once.
            this.IsFixedTimeStep = true;
            if (Cx == null) {
                steamwrapper = new SteamWrapper();
                Cx = new Canv(this);
                language = new Language();
                sound = new MSound(this);
                // Registering the input manager as a component lets the Game base class initialize
                // and update it with the other components.
                nuclex_input = new InputManager(this.Services, Window.Handle);
                this.Components.Add(nuclex_input);
            }
            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Builds a string such as "v.1.2.3.4" from the four parts of the assembly version.
            APP_VERSION = "v." + v.Major + "." + v.Minor + "." + v.Build + "." + v.Revision;
            Content.RootDirectory = "Content";
        }
        private float menu_blend = 0;
        protected override void OnExiting(Object sender, EventArgs args) {
            base.OnExiting(sender, args);
            // The platform wrapper is shut down after the base exit handling has run.
            steamwrapper.Shutdown();
        }

        private void InitApp() {
            Cx.InitMathFunc();
            Cx.InitScreen();
 
            // Fills every pool slot up front, so later code can reuse entities without allocating
            // them.
            for (int i = 0; i < MAX_ENTITIES; i++) {
                entity[i] = new Entity();
            }

            Cx.Pause = false;
            // Records the game start time after the screen and math setup.
            game_start_time = Cx.CurrentTime();
        }
        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize() {
            // InitApp runs before base.Initialize, so the entity pool and screen exist before the
            // components are initialized.
            InitApp();
            Window.Title = "Akane the Kunoichi";
            base.Initialize();
        }
    
        private void PlayVoiceOver(int id_vo) {
            sound.PlaySoundFX(id_vo, false);
        }
        #region Input Management & Events
 
        private void SetMenuExitCode(int code) {
            // Restarts the exit counter from 0. SetMenuPhase sets it to -1 together with
            // MENU_EXIT_NULL, which separates a pending exit from none.
            menu_exit_counter = 0;
            menu_exit_code = code;
        }
        private void SetMenuPhase(int phase) {
            // Entering a phase always resets its counter, the exit state and the selection, so
            // each menu opens with its first item highlighted.
            menu_phase = phase;
            menu_phase_counter = 0;
            menu_exit_counter = -1;
            menu_exit_code = MENU_EXIT_NULL;
            menu_item_selected = 0;
            UpdateMenuBlend();
        }

        /// <summary>
        /// Default bindings indexed by ACT_ constants. Slot 0 is None, and ACT_BACK and ACT_FIRE
        /// both default to the L key.
        /// </summary>
        private Keys[] default_control_map_keyboard = new Keys[] { Keys.None, Keys.A, Keys.D, Keys.W, Keys.S, Keys.K, Keys.L, Keys.L, Keys.Space, Keys.Q, Keys.E, Keys.Escape };
        private JoystickButtons[] default_control_map_joystick = new JoystickButtons[] { JoystickButtons.None, JoystickButtons.DPadLeft, JoystickButtons.DPadRight, JoystickButtons.DPadUp, JoystickButtons.DPadDown, JoystickButtons.A, JoystickButtons.B, JoystickButtons.X, JoystickButtons.Y, JoystickButtons.LS, JoystickButtons.RS, JoystickButtons.Start };

        private void SetGamePhase(int phase, long current_time) {
            game_phase = phase;
            // Storing the start time lets timing inside a phase be measured from the moment it
            // began.
            game_phase_start_time = current_time;
            game_phase_counter = 0;
        }
        private void SetSavedIntAtPos(int n, int pos) {
            // Writes the int big-endian: the lowest byte goes to pos+3 and the highest to pos. For
            // example, 1920 (0x780) is stored as 00 00 07 80.
            for (int i = 3; i >= 0; i--) {
                saved_data_bytes[pos + i] = (byte) (n & 0xFF);
                n = n >> 8;
            }
        }
        private int GetSavedIntAtPos(int pos) {
            // Reads the four bytes back in the same big-endian order. Every int written by
            // SetSavedIntAtPos, negative ones included, comes back unchanged.
            return saved_data_bytes[pos] << 24 | saved_data_bytes[pos + 1] << 16 | saved_data_bytes[pos + 2] << 8 | saved_data_bytes[pos + 3];
        }
        private void SaveScreenSettings(int w, int h, Boolean isFullscreen, Boolean isFiltered) {
            // Changes only the in-memory buffer. It reaches disk only when RMS_UpdateSavedData
            // runs.
            SetSavedIntAtPos(w, SAVE_OFFSET_SCREEN_RES_WIDTH);
            SetSavedIntAtPos(h, SAVE_OFFSET_SCREEN_RES_HEIGHT);
            saved_data_bytes[SAVE_OFFSET_IS_FULLSCREEN] = (byte) (isFullscreen ? 0x01 : 0x0);
            saved_data_bytes[SAVE_OFFSET_IS_FILTERED] = (byte) (isFiltered ? 0x01 : 0x0);
        }
        private void ApplyScreenSettingsFromSave() {
            int w = GetSavedIntAtPos(SAVE_OFFSET_SCREEN_RES_WIDTH);
            int h = GetSavedIntAtPos(SAVE_OFFSET_SCREEN_RES_HEIGHT);
            // Any nonzero flag byte counts as true.
            Cx.SetScreenResolution(w, h, saved_data_bytes[SAVE_OFFSET_IS_FULLSCREEN] == 0 ? false : true);
            Cx.isUsingBilinearFiltering = (saved_data_bytes[SAVE_OFFSET_IS_FILTERED] == 0 ? false : true);
        }
        private void CopyControlsFromTo(ref JoystickButtons[] from_jbs, ref Keys[] from_keys, ref JoystickButtons[] to_jbs, ref Keys[] to_keys) {
            // Copies element by element into the existing destination arrays, so other references
            // to those arrays see the new bindings.
            for (int i = 0; i < MAX_ACT; i++) {
                to_jbs[i] = from_jbs[i];
                to_keys[i] = from_keys[i];
            }
        }
        private void ResetControlsToDefault() {
            CopyControlsFromTo(ref default_control_map_joystick, ref default_control_map_keyboard, ref control_map_joystick, ref control_map_keyboard);
        }
        private void SaveControls(Boolean isWrite2DiskNeeded) {
            // Loops over acts 1..11. For example, act 11 (pause) has pos 40 and is stored at 120
            // for the joystick and 168 for the keyboard.
            for (int i = 1; i < MAX_ACT; i++) {
                int pos = (i - 1) * 4; // 4 bytes per act
                SetSavedIntAtPos((int) control_map_joystick[i], SAVE_OFFSET_JOYSTICK_CONTROLS + pos);
                SetSavedIntAtPos((int) control_map_keyboard[i], SAVE_OFFSET_KEYBOARD_CONTROLS + pos);
            }
            if (isWrite2DiskNeeded) {
                RMS_UpdateSavedData();
            }
        }
        private void LoadControlsFromSave() {
            // Slot 0 is left untouched, matching SaveControls.
            for (int i = 1; i < MAX_ACT; i++) {
                int pos = (i - 1) * 4; // 4 bytes per act
                control_map_joystick[i] = (JoystickButtons) GetSavedIntAtPos(SAVE_OFFSET_JOYSTICK_CONTROLS + pos);
                control_map_keyboard[i] = (Keys) GetSavedIntAtPos(SAVE_OFFSET_KEYBOARD_CONTROLS + pos);
            }
        }
        private void SyncAchievementsWithSteam() {
            // Each trophy index from 0 to MAX_TROPHIES-1 that is reported as won is passed to the
            // platform wrapper as the achievement with the same index.
            for (int i = 0; i < MAX_TROPHIES; i++) {
                if (isTrophyWon(i)) {
                    steamwrapper.SetAchievementByID(i);
                }
            }
        }
        private void RMS_LoadSavedData() {
            // Starts from an all-zero buffer, then writes the defaults into it. If no file exists
            // yet, these defaults become the new file's contents.
            saved_data_bytes = new byte[SAVE_DATA_SIZE];
            for (int i = 0; i < saved_data_bytes.Length; i++) {
                saved_data_bytes[i] = 0;
            }
            SetMusicStatus(true);
            SetSfxStatus(true);
            DisplayMode displayMode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            // Defaults to the current desktop mode in fullscreen. Filtering is turned on only when
            // the width is not a multiple of 960: 1920 stays unfiltered, while 1366 is filtered.
            SaveScreenSettings(displayMode.Width, displayMode.Height, true, ((displayMode.Width % 960) != 0));
            
            // Without a connected storage device, it shows the message and returns early. The
            // buffer then keeps the defaults written so far, and the bindings and sound flags are
            // not loaded from it.
            if ((Cx.storage_device == null) || (!Cx.storage_device.IsConnected)) {
                SetInfoText(language.Item(13), Cx.CurrentTime(), 2000, true);
                return;
            }

            // Default bindings are written into the buffer before the file is read, so a newly
            // created file stores them.
            ResetControlsToDefault();
            SaveControls(false);

            // Opens the container synchronously by blocking on the async handle until it is ready.
            IAsyncResult result = Cx.storage_device.BeginOpenContainer(RMS_StoreName, null, null);
            result.AsyncWaitHandle.WaitOne();
            StorageContainer container = Cx.storage_device.EndOpenContainer(result);
            string filename = "data.sav";
            Stream stream;
            // An existing file overwrites the default buffer. Otherwise a new file is created
            // holding the defaults.
            if (container.FileExists(filename)) {
                stream = container.OpenFile(filename, FileMode.Open);
                stream.Read(saved_data_bytes, 0, saved_data_bytes.Length);
            } else {
                stream = container.CreateFile(filename);
                stream.Write(saved_data_bytes, 0, saved_data_bytes.Length);
            }
            stream.Close();
            container.Dispose();

            // Bindings and sound flags are taken from the buffer after the read, so saved values
            // win over the defaults.
            LoadControlsFromSave();
            sound.isPlayMusicAllowed = (saved_data_bytes[SAVE_OFFSET_IS_MUSIC_ON] == 0) ? false : true;
            sound.isPlaySoundFXAllowed = (saved_data_bytes[SAVE_OFFSET_IS_SFX_ON] == 0) ? false : true;
        }
        private void RMS_UpdateSavedData() {
            // Saving requires a connected device. Otherwise it shows the same message as loading
            // and returns.
            if ((Cx.storage_device == null) || (!Cx.storage_device.IsConnected)) {
                SetInfoText(language.Item(13), Cx.CurrentTime(), 2000, true);
                return;
            }
            IAsyncResult result = Cx.storage_device.BeginOpenContainer(RMS_StoreName, null, null);
            result.AsyncWaitHandle.WaitOne();
            StorageContainer container = Cx.storage_device.EndOpenContainer(result);
            string filename = "data.sav";
            // Writes only into an existing file, which RMS_LoadSavedData creates. The buffer
            // overwrites the file from its start.
            if (container.FileExists(filename)) {
                Stream stream = container.OpenFile(filename, FileMode.Open);
                stream.Write(saved_data_bytes, 0, saved_data_bytes.Length);
                stream.Close();
            }
            container.Dispose();
        }

        private Keys[] temp_control_map_keyboard = new Keys[MAX_ACT];
        private JoystickButtons[] temp_control_map_joystick = new JoystickButtons[MAX_ACT];
        /// <summary>
        /// Stays true until a pad button or a key has chosen UpdateActs_main_pad.
        /// </summary>
        private Boolean UpdateActs_first_exec = true;
        private Boolean UpdateActs_Single(int act, ref GamePadState g, ref KeyboardState keyState) {
            Keys[] keyboard_buttons = control_map_keyboard;
            JoystickButtons[] joystick_buttons = control_map_joystick;

            // A connected pad's left stick can trigger the four directional acts without any bound
            // button.
            if (g.IsConnected) {
                float left_joy_x = g.ThumbSticks.Left.X;
                float left_joy_y = g.ThumbSticks.Left.Y;
                if (((act == ACT_LEFT) && (left_joy_x < -joy_threshold)) ||
                    ((act == ACT_RIGHT) && (left_joy_x > joy_threshold))  ||
                    ((act == ACT_DOWN) && (left_joy_y < -joy_threshold))  ||
                    ((act == ACT_UP) && (left_joy_y > joy_threshold))) {
                    return true;
                }
            }
            // Otherwise the act counts as held if its bound pad button or key is down in the given
            // states.
            if (Cx.isJoystickButtonPressed(joystick_buttons[act], ref g) || keyState.IsKeyDown(keyboard_buttons[act])) {
                return true;
            }
            return false;
        }
        private GamePadState UpdateActs_oldgamepad_state;
        private KeyboardState UpdateActs_oldkeyboard_state ;
        private ExtendedPlayerIndex UpdateActs_main_pad;
        private Boolean isAnyGamePadButtonPressed(ExtendedPlayerIndex index) {
            // Only A, B, X, Y, Start and the shoulder buttons count, not the D-pad or the sticks.
            GamePadState gamePadState = nuclex_input.GetGamePad( index ).GetState();
            return gamePadState.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.A) ||
                gamePadState.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.B) ||
                gamePadState.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.X) ||
                gamePadState.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.Y) ||
                gamePadState.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.Start) ||
                gamePadState.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.LeftShoulder) ||
                gamePadState.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.RightShoulder);
        }
        private Boolean isAnyInputEntered() {
            // Returns false until UpdateActs has picked a main device, so no input is reported
            // before then.
            if (this.UpdateActs_first_exec) return false;
            if (this.isAnyGamePadButtonPressed( this.UpdateActs_main_pad ) == true) return true;
			if (Keyboard.GetState().GetPressedKeys().Length >  0) return true;
            return false;
        }
        private void UpdateActs() {
            if (UpdateActs_first_exec) {
                // Scans pad indices 0..7. Later indices overwrite earlier ones, so the highest
                // attached index with a button down becomes the main pad.
                for (ExtendedPlayerIndex i = 0; i <= (ExtendedPlayerIndex) 7; i++) {
                    if (nuclex_input.GetGamePad( i ).IsAttached && this.isAnyGamePadButtonPressed( i )) {
                        UpdateActs_main_pad = i;
                        UpdateActs_first_exec = false;
                    }
                }
               KeyboardState keyState = Keyboard.GetState();
               Keys[] pressed_keys = keyState.GetPressedKeys();
               // A key press overrides the pad choice. The loop runs downward, so the main pad
               // becomes the lowest attached index, or 0 when none is attached.
               if (pressed_keys.Length > 0) {
                    UpdateActs_main_pad = 0;
                    for(ExtendedPlayerIndex i = (ExtendedPlayerIndex) 7; i >= 0; i-- ) {
                        if( nuclex_input.GetGamePad( i ).IsAttached ) 
                            UpdateActs_main_pad = i;
                    }
                    UpdateActs_first_exec = false;
                }
                if (!this.UpdateActs_first_exec) {
                    // Indices below Five count as 360-style pads. Once the device is chosen, all
                    // action flags are cleared.
                    isUsing360Pad = UpdateActs_main_pad < ExtendedPlayerIndex.Five;
                    for (int i = 0; i < MAX_ACT; i++) acts_state[i] = false;
                }
                // ACT_PAUSE reads as set on every call during device detection, including the call
                // that picks the device.
                acts_state[ACT_PAUSE] = true;
                return;
            }

            if (!UpdateActs_first_exec) {
                GamePadState g = nuclex_input.GetGamePad( UpdateActs_main_pad ).GetState();
                KeyboardState keyState = Keyboard.GetState();
                // The stick value is replaced by ±1 when the previous update left LEFT/RIGHT or
                // UP/DOWN set, so digital input gives full deflection.
                joy_x = (g.IsConnected) ? g.ThumbSticks.Left.X : 0;
                if      (acts_state[ACT_LEFT]) joy_x = -1;
                else if (acts_state[ACT_RIGHT]) joy_x = +1;
                joy_y = (g.IsConnected) ? g.ThumbSticks.Left.Y : 0;
                if      (acts_state[ACT_UP]) joy_y = +1;
                else if (acts_state[ACT_DOWN]) joy_y = -1;
                
                // Edge detection: an act not held now is cleared. An act held now but not in the
                // previous state is set. An act held in both keeps its flag, so a flag consumed by
                // isActActivated stays false until the input is released and pressed again.
                for (int i = 0; i < MAX_ACT; i++) {
                    if (!UpdateActs_Single(i, ref g, ref keyState)) {
                        acts_state[i] = false;
                    } else if (!UpdateActs_Single(i, ref UpdateActs_oldgamepad_state, ref UpdateActs_oldkeyboard_state)) {
                        acts_state[i] = true;
                    }
                }
                // Saves this frame's states for the next comparison. Before the first normal frame
                // they hold default values, so any input held then counts as a new press.
                UpdateActs_oldgamepad_state = g;
                UpdateActs_oldkeyboard_state = keyState;
            }
        }
        private Boolean isActActivated(int act, Boolean press_and_release) { // implements press & release
            // With press_and_release, reading a set flag clears it, so one press yields true once.
            // Without it, the flag stays true while held.
            Boolean r = acts_state[act];
            if (r && press_and_release) {
                acts_state[act] = false;
            }
            return r;
        }
        #endregion
        #region Update
        private Microsoft.Xna.Framework.Vector3 isOnscreen_pointA;
        private Microsoft.Xna.Framework.Vector3 isOnscreen_pointB;
        private Microsoft.Xna.Framework.Matrix isOnscreen_matrix;
        private int actual_world;
        private int actual_stage;
        private long game_start_time;
        private long level_start_time;
        private Boolean is_cheat_active;
        private long level_max_time_sec;
        private float ingame_music_volume_max;
        private float flash_request;
        private int kunai_power_level;
        private Boolean flawless_stage;
        private Boolean kunai_less_stage;
        private int ninjutsu_num;
        /// <summary>
        /// The fixed-size settings buffer whose layout is given by the SAVE_OFFSET_ constants. It
        /// is allocated in RMS_LoadSavedData.
        /// </summary>
        private byte[] saved_data_bytes;

        /// <summary>
        /// Fields named after a method keep that method's state between frames.
        /// </summary>
        private float UpdateAkaneMantle_wind_factor;
        private float UpdateAkaneMantle_factor_a;
        private float UpdateAkaneMantle_factor_b;
        private float UpdateAkaneMantle_factor_c;
        private float UpdateAkaneMantle_factor_d;
        private float UpdateAkaneMantle_factor_e;
        private int UpdateAkaneMantle_wind_counter;
        private int UpdateCutScene_1_0_1_start_quitting_counter;
        private int[] MenuGraphics_ResAvailableWidth;
        private int[] MenuGraphics_ResAvailableHeight;
        private int MenuGraphics_NumResAvailable;
        private int MenuGraphics_ResSelected;
        private Boolean MenuGraphics_isFiltered;
        private Boolean MenuGraphics_isFullscreen;
        private Boolean MenuControls_Update_isSelectingKeyboard;
        private int MenuControls_Update_isChangingBindingcounter;
        private Boolean MenuControls_Update_isChangingAllowed;
        private int DrawInfoText_time;
        private string DrawInfoText_text = "";
        private Boolean DrawPause_ShowHelp;
        private long UpdateOverlayText_start_time;
        private int UpdateOverlayText_delay_msec;
        private Boolean UpdateOverlayText_isLeftSide;
        private int DrawMapBackground_x;
        private float Update2dCamera_cx;
        private float Update2dCamera_cy;
        private float Update2dCamera_s;
        private float Update2dCamera_shake_counter;
        private long DrawHUD_time_pulse_start_time;
        private long DrawHUD_ninjitsu_start_time;
        private Boolean DrawAkaneNinjutsu_isAkaneOnTheLeft;
        private float DrawCurtain_target;
        private float DrawCurtain_value;
        private Matrix DrawScreen_camera_matrix;
        private Matrix DrawMenuBegin_a;
        private Matrix DrawMenuBegin_b;
        private long DrawTrophy_start_time;
        private Color DrawTextWithBlackBorder_color = new Color();
        private Vector2 DrawAkane_center = new Vector2(40, 80);
        private Vector2 DrawEnemyStalactite_center = new Vector2(48, 64);
        private Vector2 DrawEnemySpikes_center = new Vector2(16, 32);
        private Vector2 DrawBoss_1_center = new Vector2(128, 280);
        private Vector2 DrawBoss_2_center = new Vector2(135, 240);
        private Vector2 DrawBoss_3_center = new Vector2(135, 270);
        private Vector2 DrawBoss_4_center = new Vector2(128, 128);
        private Vector2 DrawKimonoPiece_center = new Vector2(24, 24);
        private Vector2 DrawEnemyShotsAndParticles_center = new Vector2(0, 0);
        private Vector2 DrawEnemyShotsAndParticles_center_enemy = new Vector2(24, 24);
        private Vector2 DrawEnemyShotsAndParticles_center_snow = new Vector2(8, 0);
        private Vector2 DrawHUD_center = new Vector2(16, 16);
        private Vector2 DrawHUD_kimono_piece_center = new Vector2(24, 0);
        private long[] DrawHUD_kimono_taken_start_time = new long[3];
        private Vector2 DrawLevelIntro_backdrop_center = new Vector2(960, 112);
        private Vector2 DrawLevelIntro_world_center = new Vector2(512, 112);
        private Vector2 DrawIntro_bk_center = new Vector2(480, 0);
        private Vector2 DrawIntro_akane_center = new Vector2(450, 540);
        private long DrawMenuSelectLevel_world_start_time = -1;
        private int DrawTrophyIcon_SIZE = 24;
        private int DrawTrophy_n = -1;

        private Boolean PlayVoiceOverSecondHalf_status;
        private void PlayVoiceOverSecondHalf(int id_vo, Boolean condition) {
            if (condition) {
                // Plays the voice-over once when condition becomes true, then waits until
                // condition has been false for a call before it can play again.
                if (!PlayVoiceOverSecondHalf_status) {
                    PlayVoiceOverSecondHalf_status = true;
                    PlayVoiceOver(id_vo);
                }
            } else PlayVoiceOverSecondHalf_status = false;
        }
        #endregion
    }
}
