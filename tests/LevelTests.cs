/*
 * Drives level select, the prologue, stage completion, stage failure and pause through key taps
 * and the harness clock, checking phases, save bytes and Akane's position. Every test begins from
 * a fresh save, so bytes written into Save before ToMainMenu are what the level select reads. Wait
 * only shifts the clock offset, so timed phase changes are reached in the single Step after it.
 */
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class LevelTests : GameTest
{
    public LevelTests(GameFixture f) : base(f) { }

    [Fact]
    public void LevelSelect_WorldAndStageMoveAndWrap_LockedRefused_UnlockedStarts()
    {
        Save[8] = 0x10; // stage 1-1 done
        ToMainMenu();
        Choose(0);
        WaitMenu();
        (int, int) At() => (Get<int>("actual_world"), Get<int>("actual_stage"));
        Assert.Equal((1, 1), At());
        // A and D step the stage, wrapping within 1 to 3; W and S step the world, wrapping between
        // 1 and 5 and keeping the stage: 1 left gives 3, two rights give 2, up gives 5, down gives
        // 1.
        Tap(Keys.A);
        Assert.Equal((1, 3), At());
        Tap(Keys.D);
        Tap(Keys.D);
        Assert.Equal((1, 2), At());
        Tap(Keys.W);
        Assert.Equal((5, 2), At());
        Tap(Keys.S);
        Assert.Equal((1, 2), At());
        Tap(Keys.D);
        Tap(Keys.K); // 1-3 is locked
        // Sixty frames pass, so a started game would have left NO_GAME.
        Step(60);
        Assert.Equal(C("MENU_SELECT_LEVEL"), Menu);
        Assert.Equal(C("NO_GAME"), Phase);
        Tap(Keys.A);
        Tap(Keys.K);
        Assert.True(StepUntil(() => Phase == C("GAME_LEVEL_INTRO"), 60));
        Assert.Equal((1, 2), At());
        (int x, int y) start = Find(1, C("id_map_sp_start"));
        // She stands centred in the start cell, feet on its bottom edge: with 32-pixel tiles, a
        // start at tile (4, 10) gives (144, 352).
        Assert.Equal(new[] { start.x * 32 + 16f, start.y * 32 + 32f }, new[] { Akane.x, Akane.y });
    }

    [Fact]
    public void Prologue_StartedByStage1_1_JumpSkipsItIntoStage1()
    {
        ToMainMenu();
        Choose(0);
        WaitMenu();
        Tap(Keys.K);
        Assert.True(StepUntil(() => Phase == C("GAME_CUTSCENE"), 60));
        Assert.Equal(0, Get<int>("actual_stage"));
        Step(200);
        // The jump key partway through skips the rest of the cut scene, and stage 1 begins its
        // intro.
        Tap(Keys.K);
        Step(200);
        Assert.Equal(C("GAME_LEVEL_INTRO"), Phase);
        Assert.Equal(1, Get<int>("actual_stage"));
        Assert.False((bool) Call("isTrophyWon", 0)); // only for watching it to its end
    }

    [Fact]
    public void StageCompleted_SavesStageAndPieces_ThenLevelSelectWithTheNextUnlocked()
    {
        StartLevel(1, 1);
        // The expected byte 0x12 is the 0x10 of a done stage plus a bit for piece 1.
        Get<bool[]>("isKimonoPieceTaken")[1] = true;
        (int x, int y) end = Find(1, C("id_map_sp_end"));
        // Five tiles (160 pixels) left of the end tile, feet on its row, so holding D walks her
        // into it.
        Place(end.x * 32 - 160, end.y * 32 + 32);
        Down(Keys.D);
        Assert.True(StepUntil(() => Phase == C("GAME_LEVEL_EXITING"), 120));
        Up(Keys.D);
        Assert.True(StepUntil(() => Phase == C("GAME_LEVEL_COMPLETED"), 200));
        Step(1, true);
        Assert.Equal(0x12, Save[8]);
        Assert.True((bool) Call("isTrophyWon", 2) && (bool) Call("isTrophyWon", 3)); // unhurt, no kunai
        Assert.Contains("TROPHY_2", Steamworks.SteamClient.Achievements);
        Wait(16001);
        Step();
        Assert.Equal(C("NO_GAME"), Phase);
        Assert.Equal(C("MENU_SELECT_LEVEL"), Menu);
        Assert.Equal(2, Get<int>("actual_stage"));
        Assert.True((bool) Call("isLevelUnlocked", 1, 2));
        Assert.Equal(0x12, File.ReadAllBytes(SaveFile)[8]);
    }

    [Fact]
    public void StageFailed_NoHeartsTimeOverOrAFall_Restarts()
    {
        // Cause 0: a ninja 10 pixels away takes her last heart; 1: the clock runs 300 s on; 2: she
        // is put 200 pixels below the map.
        for (int cause = 0; cause < 3; cause++)
        {
            StartLevel(1, 1);
            if (cause == 0)
            {
                Akane.hp = 1;
                Call("GenerateWalkingNinja", Akane.x + 10, Akane.y, Now, false);
                Step();
                Assert.Equal(0, Akane.hp);
                Wait(301);
            }
            if (cause == 1) Wait(300 * 1000);
            if (cause == 2) Akane.y = G.map.HeightPixel() + 200;
            Step();
            Assert.Equal(C("ENTITY_TYPE_KIMONO_PIECE"), Akane.status); // dying
            Wait(4001);
            Step();
            Assert.Equal(C("GAME_LEVEL_FAILED"), Phase);
            // Time over shows text 18; the other two causes show text 17, upper-cased.
            Assert.Equal(Text(cause == 1 ? 18 : 17).ToUpper(), InfoText);
            Wait(4001);
            Step();
            Assert.Equal(C("GAME_LEVEL_INTRO"), Phase);
            Assert.Equal(4, Akane.hp);
            Assert.Equal(1, Get<int>("actual_stage"));
        }
    }

    [Fact]
    public void Pause_ByEscapeOrFocusLoss_ResumesOrQuitsToLevelSelect()
    {
        StartLevel(1, 1);
        Tap(Keys.Escape);
        Assert.True(G.Cx.Pause);
        long t = Now;
        Step(10, true);
        // While paused the clock stands still across ten frames.
        Assert.Equal(t, Now);
        Assert.Equal(new[] { Text(3), Text(7) }, G.menu_item[..2]);
        Tap(Keys.L); // the fire button confirms: Resume
        Assert.False(G.Cx.Pause);
        Assert.Equal(C("GAME_LEVEL_MIDDLE"), Phase);

        // Focus loss is faked through the IsActive property on the platform's base type.
        object platform = Get<object>("Platform");
        var active = platform.GetType().BaseType.GetProperty("IsActive");
        active.SetValue(platform, false);
        Step();
        active.SetValue(platform, true);
        Assert.True(G.Cx.Pause);
        Step(1, true);
        Tap(Keys.S);
        Tap(Keys.L);
        Assert.False(G.Cx.Pause);
        Assert.Equal(C("NO_GAME"), Phase);
        Assert.Equal(C("MENU_SELECT_LEVEL"), Menu);
    }

    [Fact]
    public void EveryStage_WalkingLeftFromTheStartStaysInTheMap()
    {
        for (int w = 1; w <= 5; w++)
            for (int s = 1; s <= 3; s++)
            {
                StartLevel(w, s);
                Down(Keys.A);
                // 150 frames of walking left must keep her above x 0 and out of the dying state,
                // in each of the 15 stages.
                Step(150);
                Up(Keys.A);
                Assert.True(Akane.x > 0 && Akane.status != C("ENTITY_TYPE_KIMONO_PIECE"), w + "-" + s);
            }
    }
}
