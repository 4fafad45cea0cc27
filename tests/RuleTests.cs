/*
 * Exercises game rules through the shared fixture: box collision and entity reset, tile collision
 * on a hand-built 10x10 map, the byte layout of the save buffer, stage unlocking and kimono-piece
 * bookkeeping, the canvas's integer maths and paused clock, and the mapping from keys to acts.
 * Most tests drive the game by name through the base class's Call, Get and Set, then check the
 * returned values or raw save bytes. The map test swaps in its own map and restores the old one in
 * a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AkaneTheKunoichi;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class RuleTests : GameTest
{
    public RuleTests(GameFixture f) : base(f) { }

    /// <summary>
    /// Builds an entity whose collision box reaches 14 pixels either side of x and 60 pixels up
    /// from y, so two boxes 28 pixels apart exactly touch.
    /// </summary>
    static Entity Box(float x, float y)
    {
        Entity e = new Entity();
        e.init(1, x, y, 0, 0, 0, 3, 1, -1);
        e.set_cbox(-14, -60, 14, 0);
        return e;
    }

    [Fact]
    public void Entity_BoxesCollideOnlyWhenOverlappingAndBothCollide_InitAndStatusReset()
    {
        // c overlaps a by one pixel on each axis: 27 < 28 horizontally and 59 < 60 vertically.
        Entity a = Box(0, 0), b = Box(28, 0), c = Box(27, 59);
        Assert.False(Entity.areColliding(ref a, ref b)); // edges touching
        Assert.True(Entity.areColliding(ref a, ref c) && Entity.areColliding(ref c, ref a));
        // With a 60-pixel gap the vertical edges only touch, which counts as no collision, as it
        // does horizontally.
        c.y = 60;
        Assert.False(Entity.areColliding(ref a, ref c));
        c.y = 0;
        // Disabling collision on one entity is enough to stop the pair colliding, in either
        // argument order.
        a.disable_collision();
        Assert.False(Entity.areColliding(ref c, ref a));

        a.isLeftFacing = true;
        // These fields are dirtied before init so the asserts below show init resets them, while
        // facing survives.
        a.subtype = 3; a.drift_vx = 2; a.flickering_counter = 9; a.firing_start_time = 5; a.hp = 1;
        a.init(16, 5, 6, 1, 2, 51, 5, 1, 3);
        Assert.True(Entity.areColliding(ref a, ref c));
        Assert.True(a.isLeftFacing);
        // The expected values show how init fills the fields: hp and max_hp come from the seventh
        // argument (5), the start position from x and y (5, 6), and father from the last argument
        // (3).
        Assert.Equal(new object[] { 0, 0f, 0, -1L, 5, 5, 5f, 6f, 3 },
            new object[] { a.subtype, a.drift_vx, a.flickering_counter, a.firing_start_time, a.hp, a.max_hp, a.start_x, a.start_y, a.father });
        a.status_counter = 40;
        // set_status stores the status and its start time, and zeroes status_counter (40 becomes
        // 0).
        a.set_status(128, 1234);
        Assert.Equal(new long[] { 128, 1234, 0 }, new long[] { a.status, a.start_time, a.status_counter });
    }

    [Fact]
    public void MapCollision_FloorWallRoofAndClimb_ManekinekoSolidButNotForBosses_MaskHides()
    {
        GameMap old = G.map;
        // Layers are row-major, so tile (x, y) sits at index y * 10 + x.
        int[] l0 = new int[10 * 10];
        for (int x = 0; x < 10; x++) l0[8 * 10 + x] = 1;        // floor on row 8
        for (int y = 0; y < 10; y++) l0[y * 10 + 6] = 14;       // wall on column 6
        l0[4 * 10 + 2] = 60;                                    // manekineko on row 4
        G.map = new GameMap { width = 10, height = 10, tile_size = 32, layers = new List<int[]> { l0, new int[100] } };
        Set("actual_world", 1);
        try
        {
            // At y = 256 the feet rest on floor row 8, whose top is 8 * 32; one pixel higher the
            // entity is falling.
            Entity e = Box(80, 256);
            bool Falling() => (bool) Call("isEntityFalling", e, 0);
            bool Wall(bool left) => (bool) Call("isEntityAgainstWall", e, left);
            Assert.False(Falling());
            e.y = 255;
            Assert.True(Falling());
            e.x = 177; // right edge at 191, the wall starts at 192
            Assert.False(Wall(false));
            // x + 14 = 192 is the first pixel of column 6.
            e.x = 178;
            Assert.True(Wall(false) && !Wall(true));
            e.isLeftFacing = false;
            Assert.True((bool) Call("isEntityClimbing", e));
            e.x = 80; e.y = 5 * 32 + 50; // head inside the manekineko row
            Assert.True((bool) Call("isEntityAgainstRoof", e));
            // Row 4 starts at pixel 128, so the feet stand on the manekineko tile; a boss with the
            // same box falls through it.
            e.y = 128;
            Assert.False(Falling());
            e.type = C("ENTITY_TYPE_BOSS");
            Assert.True(Falling());
            // Once the mask is enabled, clearing the mask at (2, 4) makes that tile read as 0; a
            // pixel left of the map also reads 0.
            G.map.SetMask(true);
            G.map.SetMaskAtPosition(2, 4, 0);
            Assert.Equal(0, G.map.GetTileAtPosition(2, 4));
            Assert.Equal(0, G.map.GetTileAtPositionPixel(-1, 8 * 32));
            Assert.Equal(1, G.map.GetTileAtPositionPixel(0, 8 * 32));
        }
        finally { G.map = old; }
    }

    [Fact]
    public void SaveLayout_EveryRecordHasItsOwnBytes_IntsBigEndianWithSign()
    {
        byte[] s = Save;
        for (int t = 0; t < 7; t++) Call("SetTrophyWin", t, Now);
        bool[] taken = Get<bool[]>("isKimonoPieceTaken");
        for (int w = 1; w <= 5; w++)
            for (int st = 1; st <= 3; st++)
            {
                Set("actual_world", w); Set("actual_stage", st);
                // Flags alternate across world, stage and piece, so records that shared bytes
                // would read back wrongly.
                for (int i = 0; i < 3; i++) taken[i] = (w + st + i) % 2 == 0;
                Call("SetLevelCompletedOnSave");
            }
        Call("SaveScreenSettings", -2, 0x01020304, true, false);
        Call("SaveControls", false);
        Call("SetSfxStatus", false);

        // Bytes 64-71 hold two big-endian ints, with -2 stored as FF FF FF FE, followed by one
        // byte per flag.
        Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFE, 1, 2, 3, 4, 1, 0, 1, 0 }, s.Skip(64).Take(12));
        Assert.Equal(-2, (int) Call("GetSavedIntAtPos", 64));
        Assert.All(Enumerable.Range(0, 7), t => Assert.True((bool) Call("isTrophyWon", t)));
        for (int w = 1; w <= 5; w++)
            for (int st = 1; st <= 3; st++)
                for (int i = 0; i < 3; i++)
                    Assert.Equal((w + st + i) % 2 == 0, (bool) Call("wasKimonoPieceTaken", w, st, i));
        // The array is the live control map, so editing it and saving writes the new key into the
        // save.
        Keys[] keys = Get<Keys[]>("control_map_keyboard");
        keys[11] = Keys.F; // act 11 is the last record: bytes 168-171
        Call("SaveControls", false);
        Assert.Equal((int) Keys.F, (int) Call("GetSavedIntAtPos", 168));
        // Clearing the key before loading shows the value really comes back from the save bytes.
        keys[11] = Keys.None;
        Call("LoadControlsFromSave");
        Assert.Equal(Keys.F, keys[11]);
        Assert.Equal(Get<JoystickButtons[]>("default_control_map_joystick"), Get<JoystickButtons[]>("control_map_joystick"));
    }

    [Fact]
    public void Unlocks_EachStageNeedsThePreviousOne_KimonoFlagsAddUp_AllPiecesNeedAllStages()
    {
        bool Unlocked(int w, int s) => (bool) Call("isLevelUnlocked", w, s);
        bool[] taken = Get<bool[]>("isKimonoPieceTaken");
        Assert.True(Unlocked(1, 1));
        Assert.False(Unlocked(1, 2) || Unlocked(2, 1));
        // Completing 1-3 unlocks 2-1 only; each stage still needs its predecessor.
        Set("actual_world", 1); Set("actual_stage", 3);
        Array.Clear(taken);
        Call("SetLevelCompletedOnSave");
        Assert.True(Unlocked(2, 1));
        Assert.False(Unlocked(1, 2) || Unlocked(2, 2));

        // Piece flags are OR-ed across runs, so clearing the array before the next save keeps
        // piece 1.
        taken[1] = true;
        Call("SetLevelCompletedOnSave");
        Array.Clear(taken);
        taken[2] = true;
        Call("SetLevelCompletedOnSave");                        // a later run keeps earlier pieces
        Assert.Equal(new[] { false, true, true }, Enumerable.Range(0, 3).Select(i => (bool) Call("wasKimonoPieceTaken", 1, 3, i)));

        Assert.False((bool) Call("wasAllKimonoPiecesTaken"));
        // Each stage has one byte at 8 * world + stage - 1, so 5-3 is byte 42; 0x17 marks every
        // stage done.
        for (int i = 8; i < 48; i++) if (i % 8 < 3) Save[i] = 0x17;
        Assert.True((bool) Call("wasAllKimonoPiecesTaken"));
        // 0x13 drops the 0x04 bit of 0x17, the third piece.
        Save[42] = 0x13;                                         // 5-3 missing its third piece
        Assert.False((bool) Call("wasAllKimonoPiecesTaken"));
    }

    [Fact]
    public void CanvMaths_CosAndSinScaledBy100()
    {
        Canv cx = G.Cx;
        // Values are scaled by 100, so cos 60 is 50; angles outside 0-359, such as 360 and -1,
        // give 0 instead of wrapping.
        Assert.Equal(new[] { 100, 50, 0, -100, 0, 0 }, new[] { cx.Cos(0), cx.Cos(60), cx.Cos(90), cx.Cos(180), cx.Cos(360), cx.Cos(-1) });
        Assert.Equal(new[] { 0, 50, 100, -100 }, new[] { cx.Sin(0), cx.Sin(30), cx.Sin(90), cx.Sin(270) });
    }

    [Fact]
    public void CanvMaths_IntegerAtanAndSqrt_PausedClockFreezesAndResumes()
    {
        Canv cx = G.Cx;
        // aTan takes the x component first and returns whole degrees from 0 to 359,
        // counterclockwise; (3, 1) gives 18 for an exact 18.43.
        Assert.Equal(new[] { 0, 45, 90, 135, 180, 225, 270, 315, 18, 72 },
            new[] { cx.aTan(5, 0), cx.aTan(1, 1), cx.aTan(0, 3), cx.aTan(-1, 1), cx.aTan(-2, 0), cx.aTan(-1, -1), cx.aTan(0, -7), cx.aTan(1, -1), cx.aTan(3, 1), cx.aTan(1, 3) });
        for (int c = -40; c <= 40; c += 3)
            for (int s = -40; s <= 40; s += 7)
            {
                // The angular difference is measured both ways round, so 359 against 0.5 counts as
                // 1.5.
                double exact = (Math.Atan2(s, c) * 180 / Math.PI + 360) % 360, d = Math.Abs(cx.aTan(c, s) - exact);
                Assert.True(Math.Min(d, 360 - d) < 1.5, c + "," + s);
            }
        for (long i = 3; i < 5000; i += 7) Assert.True(Math.Abs(cx.Sqrt(i) - Math.Sqrt(i)) <= 1, i.ToString());
        Assert.Equal(new[] { 4, 1000 }, new[] { cx.Sqrt(16), cx.Sqrt(1000000) });
        Assert.Throws<ArithmeticException>(() => cx.Sqrt(-1));
        // Threshold gives the sign of the value once its magnitude passes the limit, or 0
        // otherwise: 0.3 gives 0, -0.7 gives -1, 2 gives 1.
        Assert.Equal(new[] { 0, -1, 1 }, new[] { cx.Threshold(0.3f, 0.5f), cx.Threshold(-0.7f, 0.5f), cx.Threshold(2, 0.5f) });

        // While paused the clock stays still despite the 30 ms sleep, and it does not jump by the
        // paused time after resuming.
        long t0 = cx.CurrentTime();
        cx.ActivatePause();
        System.Threading.Thread.Sleep(30);
        Assert.InRange(cx.CurrentTime() - t0, 0, 5);
        cx.DeActivatePause();
        Assert.InRange(cx.CurrentTime() - t0, 0, 10);
    }

    [Fact]
    public void ControlMap_ActsFireOnPressOnce_HeldReadsStay_OneKeyMayDriveTwoActs()
    {
        ToMainMenu();
        Call("SetMenuPhase", C("MENU_LOAD_SAVE")); // a phase that reads no act
        bool[] acts = Get<bool[]>("acts_state");
        bool Act(int a, bool consume) => (bool) Call("isActActivated", a, consume);
        // A non-consuming read keeps reporting a held act; a consuming read returns true once,
        // then false until the key is released.
        Down(Keys.K);
        Step();
        Assert.True(Act(5, false) && Act(5, false)); // jump held
        Assert.True(Act(5, true));
        Step();
        Assert.False(Act(5, true));                  // consumed until released
        Up(Keys.K);
        Step();
        // Two keys raise three acts, so at least one key drives two acts.
        Down(Keys.K, Keys.L);
        Step();
        Assert.True(acts[5] && acts[C("ACT_BACK")] && acts[C("ACT_FIRE")]);
        Up(Keys.K, Keys.L);
        Step();
        Assert.DoesNotContain(true, acts);
        // Unknown keys print "?????".
        Assert.Equal(new[] { "Space", "Esc", "D5", "F3", "?????" },
            new[] { Keys.Space, Keys.Escape, Keys.D5, Keys.F3, Keys.None }.Select(G.Cx.Key2String));
        // The flag selects the naming style: true gives names such as "A", false gives "Button 1"
        // or "DPad Up".
        Assert.Equal(new[] { "A", "Button 1", "DPad Up", "Start" },
            new[] { G.Cx.JoystickButtons2String(JoystickButtons.A, true), G.Cx.JoystickButtons2String(JoystickButtons.A, false),
                    G.Cx.JoystickButtons2String(JoystickButtons.DPadUp, false), G.Cx.JoystickButtons2String(JoystickButtons.Start, true) });
    }
}
