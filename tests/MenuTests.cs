/*
 * Drives the menus end to end: the first start and its save file, the main menu items, credits,
 * trophies, sound options, graphics modes, key bindings, and what the save keeps over a restart.
 * Screens are driven with W, A, S, D, K and L through Choose and Tap, and results are checked both
 * in memory and in data.sav. The file read here is 256 bytes long. It holds the screen size at 64
 * and 68, bytes at 72 and 73, music and sound flags at 74 and 75, pad bindings from 80 and key
 * bindings from 128, each binding a big-endian int.
 */
using System.IO;
using System.Linq;
using AkaneTheKunoichi;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class MenuTests : GameTest
{
    public MenuTests(GameFixture f) : base(f) { }

    /// <summary>
    /// Big-endian: bytes 0, 0, 1, 0x40 at pos give 256 + 64 = 320.
    /// </summary>
    static int Int(byte[] b, int pos) => b[pos] << 24 | b[pos + 1] << 16 | b[pos + 2] << 8 | b[pos + 3];

    [Fact]
    public void Start_CreatesTheSaveWithDefaultsOrReadsItBack_ThenLogoIntroMainMenu()
    {
        // The constructor's Restart has just created the save, so the logo is showing.
        Assert.Equal(C("MENU_SHOW_LOGO"), Menu);
        byte[] file = File.ReadAllBytes(SaveFile);
        Assert.Equal(256, file.Length);
        Assert.Equal(new byte[] { 1, 1 }, file.Skip(74).Take(2));
        Assert.Equal((int) Keys.A, Int(file, 128));
        // Key bindings are four-byte ints from 128, one per row, so 128 + 40 is row 10 and 128 +
        // 16 is row 4.
        Assert.Equal((int) Keys.Escape, Int(file, 128 + 40));
        Assert.Equal((int) JoystickButtons.DPadLeft, Int(file, 80));
        Assert.Equal(G.GraphicsDevice.Viewport.Width, Int(file, 64));

        // The music flag is cleared in the file and read back by the restart.
        file[74] = 0;
        File.WriteAllBytes(SaveFile, file);
        Restart();
        Assert.False(Get<MSound>("sound").isPlayMusicAllowed);

        FreshSave();
        // After 470 frames the logo still shows; 12 more bring the intro.
        Step(470);
        Assert.Equal(C("MENU_SHOW_LOGO"), Menu);
        Step(12);
        Assert.Equal(C("MENU_INTRO"), Menu);
        Tap(Keys.K);
        Assert.Equal(C("MENU_INTRO"), Menu); // locked until the intro has played
        // After 1050 more frames the intro has played, and K now leads to the main menu.
        Step(1050);
        Tap(Keys.K);
        Assert.Equal(C("MENU_MAIN"), Menu);
    }

    [Fact]
    public void MainMenu_EachItemReachesItsScreen_ExitEndsTheGameWithTheSaveWritten()
    {
        // Rows 0 to 3 of the main menu in order; row 4 is exit.
        int[] screens = { C("MENU_SELECT_LEVEL"), C("MENU_SHOW_TROPHIES"), C("MENU_SHOW_CREDITS"), C("MENU_OPTIONS") };
        for (int i = 0; i < screens.Length; i++)
        {
            ToMainMenu();
            Choose(i);
            Assert.Equal(screens[i], Menu);
        }

        ToMainMenu();
        object platform = Get<object>("Platform");
        Save[7] = 1; // trophy 6, won but not yet written
        Choose(4);
        // Choosing exit only sets the platform's exiting counter, so DoExiting is called by hand
        // before the file is read.
        Assert.True(StepUntil(() => Get<int>(platform, "_isExiting") > 0, 60));
        Call("DoExiting"); // what Game.Run does once its loop ends
        Assert.Equal(1, File.ReadAllBytes(SaveFile)[7]);
        Set(platform, "_isExiting", 0); // the test goes on with the same game
    }

    [Fact]
    public void Credits_ShownAndLeftWithBack()
    {
        ToMainMenu();
        Choose(2);
        Step(1, true);
        Assert.Equal(C("MENU_SHOW_CREDITS"), Menu);
        WaitMenu();
        // L is back on this screen.
        Tap(Keys.L);
        Assert.True(StepUntil(() => Menu == C("MENU_MAIN"), 60));
    }

    [Fact]
    public void Trophies_ListedOnTheirScreen_WonOnesSyncedWhenTheIntroIsLeft()
    {
        Save[8] = 0x10; // stage 1-1 done: the intro may be left at once
        Save[5] = 1;    // trophy 4 won
        Call("RMS_UpdateSavedData");
        Steamworks.SteamClient.Achievements.Clear();
        Restart();
        // 482 frames reach the intro; the done stage lets K leave it at once, and leaving sends on
        // only trophy 4.
        Step(482);
        Tap(Keys.K);
        Assert.Equal(C("MENU_MAIN"), Menu);
        Assert.Equal(new[] { "TROPHY_4" }, Steamworks.SteamClient.Achievements);

        Choose(1);
        // Seven trophy names, text items 66, 68, and so on up to 78.
        Assert.Equal(Enumerable.Range(0, 7).Select(i => Text(66 + 2 * i)), G.menu_item.Take(Get<int>("menu_n_item")));
        WaitMenu();
        // W from the top row wraps to the last trophy, so DrawTrophy_n becomes 6; leaving resets
        // it to -1.
        Tap(Keys.W);
        Step();
        Assert.Equal(6, Get<int>("DrawTrophy_n"));
        Tap(Keys.L);
        Assert.True(StepUntil(() => Menu == C("MENU_MAIN"), 60));
        Assert.Equal(-1, Get<int>("DrawTrophy_n"));
    }

    [Fact]
    public void Options_MusicAndSoundToggles_KeptInTheSave()
    {
        MSound sound = Get<MSound>("sound");
        // The first pass turns music and then sound off with K on rows 0 and 1; the second turns
        // both back on.
        for (int on = 0; on < 2; on++)
        {
            ToMainMenu();
            Choose(3);
            WaitMenu();
            Tap(Keys.K);
            Tap(Keys.S);
            Tap(Keys.K);
            Assert.Equal(on == 1, sound.isPlayMusicAllowed);
            Assert.Equal(on == 1, sound.isPlaySoundFXAllowed);
            Assert.Equal(on == 1, Get<object>(sound, "music_playing") != null); // the menu music stops and restarts
            Tap(Keys.L);
            Assert.True(StepUntil(() => Menu == C("MENU_MAIN"), 60));
            // Both flags are written at 74 and 75 as soon as the screen is left.
            Assert.Equal(new byte[] { (byte) on, (byte) on }, File.ReadAllBytes(SaveFile).Skip(74).Take(2));
        }
    }

    [Fact]
    public void Graphics_AppliedWithConfirmation_RevertedOnBackOrAfter600Frames()
    {
        int w0 = G.GraphicsDevice.Viewport.Width, h0 = G.GraphicsDevice.Viewport.Height;
        Assert.True(G.Cx.graphics.IsFullScreen);
        // For a 5:4 screen such as 1280 by 1024, the 960-wide view is 960 / 1.25 = 768 rows tall;
        // minus 540 gives 228, so there are 114 rows of bars above and below.
        Assert.Equal((int) (960 / ((float) w0 / h0) - 540) / 2, G.Cx.top_black_mask); // letterbox for 5:4
        // Answer 0 backs out with L, 1 lets the 600-frame timeout run, and 2 keeps the mode with
        // K; the first two revert to the full-screen width.
        for (int answer = 0; answer < 3; answer++)
        {
            ToMainMenu();
            Choose(3);
            Choose(2);
            Assert.Equal(C("MENU_GRAPHICS"), Menu);
            WaitMenu();
            Tap(Keys.S);
            Tap(Keys.K); // windowed: 16:9 sizes
            int[] ws = Get<int[]>("MenuGraphics_ResAvailableWidth"), hs = Get<int[]>("MenuGraphics_ResAvailableHeight");
            int n = Get<int>("MenuGraphics_NumResAvailable");
            // Every windowed size is 16:9, so each height is the width times 9/16, truncated.
            Assert.All(Enumerable.Range(0, n), i => Assert.Equal((int) (ws[i] / 16f * 9), hs[i]));
            int sel = Get<int>("MenuGraphics_ResSelected");
            Tap(Keys.W);
            Tap(Keys.K);
            // W then K steps the chosen resolution on by one, wrapping at n.
            sel = (sel + 1) % n;
            Assert.Equal(sel, Get<int>("MenuGraphics_ResSelected"));
            // After a size change, filtering is on unless the width is a multiple of 960; two rows
            // down, K toggles it.
            Assert.Equal(ws[sel] % 960 != 0, Get<bool>("MenuGraphics_isFiltered"));
            Tap(Keys.S, 2);
            Tap(Keys.K);
            Assert.Equal(ws[sel] % 960 == 0, Get<bool>("MenuGraphics_isFiltered"));
            Tap(Keys.S);
            Tap(Keys.K);
            // The next row applies the mode: the viewport takes the chosen width, windowed, with
            // no black bars.
            Assert.Equal(ws[sel], G.GraphicsDevice.Viewport.Width);
            Assert.False(G.Cx.graphics.IsFullScreen);
            Assert.Equal(0, G.Cx.top_black_mask + G.Cx.left_black_mask);
            Assert.True(StepUntil(() => Menu == C("MENU_APPLY_CONFIRM"), 60));
            WaitMenu();
            if (answer == 0) Tap(Keys.L);
            if (answer == 1) Step(600);
            if (answer == 2) Tap(Keys.K);
            Assert.True(StepUntil(() => Menu != C("MENU_APPLY_CONFIRM"), 60));
            if (answer < 2)
            {
                Assert.Equal(C("MENU_GRAPHICS"), Menu);
                Assert.Equal(w0, G.GraphicsDevice.Viewport.Width);
                Assert.True(G.Cx.graphics.IsFullScreen);
            }
        }
        Assert.Equal(C("MENU_OPTIONS"), Menu);
        int w = G.GraphicsDevice.Viewport.Width;
        // The save keeps the width, width / 16 * 9 as the height, 0 at byte 72, and byte 73 set
        // for widths that are multiples of 960.
        Assert.Equal(new[] { w, w / 16 * 9, 0 }, new[] { Int(Save, 64), Int(Save, 68), (int) Save[72] });
        Assert.Equal(w % 960 == 0 ? 1 : 0, Save[73]);

        // At 1280 by 480 the 16:9 view is scaled to the height, so the matrix maps the far corner
        // to 480 down and vp_offset_x short of the right edge.
        G.Cx.SetScreenResolution(1280, 480, false); // wider than 16:9: bars at the sides
        Microsoft.Xna.Framework.Vector2 corner = Microsoft.Xna.Framework.Vector2.Transform(new(960000, 540000), G.Cx.spriteBatch_matrix);
        Assert.Equal(1280 - G.Cx.vp_offset_x, corner.X, 0.5f);
        Assert.Equal(480, corner.Y, 0.5f);
        // Puts back the kept width.
        G.Cx.SetScreenResolution(w, G.GraphicsDevice.Viewport.Height, false);
    }

    [Fact]
    public void Controls_RebindClearsTheOldAct_RefusedWhileUnbound_DefaultsRestored_KeptInTheSave()
    {
        Keys[] temp = Get<Keys[]>("temp_control_map_keyboard"), live = Get<Keys[]>("control_map_keyboard");
        JoystickButtons[] pad = Get<JoystickButtons[]>("temp_control_map_joystick");
        ToMainMenu();
        Choose(3);
        Choose(3);
        Assert.Equal(C("MENU_CONTROLS"), Menu);
        WaitMenu();
        // Bind moves the cursor to a row, opens it with K, and taps the new key a frame later.
        void Bind(int row, Keys k)
        {
            while (Selected != row) Tap(Keys.S);
            Tap(Keys.K);
            Step();
            Tap(k);
            Step();
        }
        Bind(0, Keys.J);
        // Row r is held at index r + 1 of the map.
        Assert.Equal(Keys.J, temp[1]);
        Bind(1, Keys.J);
        // Binding J to row 1 clears it from row 0.
        Assert.Equal(new[] { Keys.None, Keys.J }, temp.Skip(1).Take(2));
        Bind(12, Keys.F1); // a row past the acts: the last row validates instead
        // With row 0 left unbound, validating is refused with text 56, and the live map keeps A.
        Assert.Equal(Text(56).ToUpper(), InfoText);
        Assert.Equal(Keys.A, live[1]);

        Tap(Keys.A); // the other column: a pad button is awaited, none comes
        Tap(Keys.W, 12);
        Tap(Keys.K);
        Assert.True(Get<int>("MenuControls_Update_isChangingBindingcounter") > 0);
        // 241 frames run the wait counter down to 0, and the pad binding stays at its default.
        Step(241);
        Assert.Equal(0, Get<int>("MenuControls_Update_isChangingBindingcounter"));
        Assert.Equal(JoystickButtons.DPadLeft, pad[1]);
        Tap(Keys.D);

        Tap(Keys.W, 2);
        Tap(Keys.K); // restore defaults
        // Restoring defaults refills the temp map. J bound on row 4 and validated from row 12
        // reaches live[5] and the file at 128 + 16, with text 39 shown.
        Assert.Equal(Get<Keys[]>("default_control_map_keyboard"), temp);
        Bind(4, Keys.J);
        while (Selected != 12) Tap(Keys.S);
        Tap(Keys.K); // the live map still has K until validated
        Assert.Equal(Text(39).ToUpper(), InfoText);
        Assert.Equal(Keys.J, live[5]);
        Assert.Equal((int) Keys.J, Int(File.ReadAllBytes(SaveFile), 128 + 16));
    }

    [Fact]
    public void Saving_ProgressOptionsBindingsSurviveARestart_WithoutStorageTheWarningShows()
    {
        Set("actual_world", 1);
        Set("actual_stage", 1);
        bool[] taken = Get<bool[]>("isKimonoPieceTaken");
        taken[0] = taken[2] = true;
        Call("SetLevelCompletedOnSave");
        taken[0] = taken[2] = false;
        Call("SetMusicStatus", false);
        Get<Keys[]>("control_map_keyboard")[7] = Keys.J;
        Call("SaveControls", true);

        Restart();
        Assert.True((bool) Call("isLevelUnlocked", 1, 2));
        Assert.Equal(new[] { true, false, true }, Enumerable.Range(0, 3).Select(i => (bool) Call("wasKimonoPieceTaken", 1, 1, i)));
        Assert.False(Get<MSound>("sound").isPlayMusicAllowed);
        Assert.Equal(Keys.J, Get<Keys[]>("control_map_keyboard")[7]);

        File.Delete(SaveFile);
        Directory.CreateDirectory(SaveFile); // the save cannot be made
        Restart();
        Assert.Null(G.Cx.storage_device);
        Assert.Equal(Text(13).ToUpper(), InfoText);
        Assert.Equal(C("MENU_SHOW_LOGO"), Menu);
        FreshSave();
        Assert.NotNull(G.Cx.storage_device);
    }
}
