/*
 * Plays boss stages through on the shared game fixture. Each test starts a level and stands Akane
 * on a layer-1 trigger tile to start a cut scene. It then checks the phases the game passes
 * through, the map cells that change, and the progress and trophies recorded.
 */
using AkaneTheKunoichi;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class BossTests : GameTest
{
    public BossTests(GameFixture f) : base(f) { }

    /// <summary>
    /// Stands Akane on trigger tile n of layer 1, at the middle of its cell's bottom edge with
    /// 32-pixel tiles: cell (10, 4) gives (336, 160). One step must enter the cut scene, and the
    /// scene must end within 1000 steps.
    /// </summary>
    void Trigger(int n)
    {
        (int x, int y) t = Find(1, n);
        Place(t.x * 32 + 16, (t.y + 1) * 32);
        Step();
        Assert.Equal(C("GAME_CUTSCENE"), Phase);
        Assert.True(StepUntil(() => Phase == C("GAME_LEVEL_MIDDLE"), 1000));
    }

    [Fact]
    public void BossStages_CutScenesFightThenTheDoorOpensToTheNextWorld()
    {
        (int x, int y)[] stand = { (244, 26), (95, 17), (63, 53), (97, 41) };
        (int x, int y)[] door = { (246, 24), (98, 15), (69, 45), (101, 30) };
        // Worlds 1 to 4 each end in stage 3, and each must unlock the next world's first stage.
        for (int w = 1; w <= 4; w++)
        {
            StartLevel(w, 3);
            Akane.hp = 99; // the fight itself is not under test
            Trigger(77);
            // World 1 runs a second cut scene, from trigger 78, before the fight.
            if (w == 1) Trigger(78);
            Entity boss = First("ENTITY_TYPE_BOSS");
            Assert.Equal(C("GAME_LEVEL_MIDDLE"), Phase);
            // With 1 hp left, the boss is expected to fall to the one kunai passed to
            // UpdateBoss_ProcessDamage.
            boss.hp = 1;
            Entity kunai = G.entity[(int) Call("GenerateAkaneKunai_Single", boss.x, boss.y, 0f, 0f, 2, Now)];
            Call("UpdateBoss_ProcessDamage", boss, kunai, Now);
            Assert.True(StepUntil(() => Phase == C("GAME_CUTSCENE"), 600));    // beaten, it falls away
            Assert.True(StepUntil(() => Phase == C("GAME_LEVEL_MIDDLE"), 600));
            // Per world, stand gives Akane's cell after the cut scene and door the cell that must
            // then be empty; (244, 26) is pixel (7808, 832).
            Assert.Equal((stand[w - 1].x * 32f, stand[w - 1].y * 32f), (Akane.x, Akane.y));
            Assert.Equal(0, G.map.GetTileAtPosition(door[w - 1].x, door[w - 1].y)); // open
            if (w == 2) Assert.NotEqual(0, G.map.GetTileAtPosition(98, 8));          // the wall above the door stays
            Down(Keys.D);
            Assert.True(StepUntil(() => Phase == C("GAME_LEVEL_EXITING"), 300));
            Up(Keys.D);
            Assert.True(StepUntil(() => Phase == C("GAME_LEVEL_COMPLETED"), 300));
            Wait(16001);
            Step();
            // After 16001 ms, one step must show the level select at the next world's stage 1.
            Assert.Equal((C("MENU_SELECT_LEVEL"), w + 1, 1), (Menu, Get<int>("actual_world"), Get<int>("actual_stage")));
            Assert.True((bool) Call("isLevelUnlocked", w + 1, 1));
        }
        Assert.True((bool) Call("isTrophyWon", 4));
    }

    [Fact]
    public void FinalStage_EndingGoodOrBadByTheKimonoPieces()
    {
        for (int all = 0; all < 2; all++)
        {
            FreshSave();
            // The second run writes 0x17 into the first three bytes of each eight-byte group from
            // 8 to 47. The test expects this to count as every kimono piece taken, so trophy 6 and
            // the kimono sprite follow.
            if (all == 1) for (int i = 8; i < 48; i++) if (i % 8 < 3) Save[i] = 0x17;
            StartLevel(5, 3);
            Akane.hp = 99;
            Trigger(77);
            Entity hiromi = First("ENTITY_TYPE_BOSS");
            hiromi.hp = 1;
            Call("GenerateAkaneKunai_Single", hiromi.x, hiromi.y - 30, 0.5f, 0f, 2, Now);
            Step();
            Assert.Equal(C("GAME_CUTSCENE"), Phase);
            if (all == 1)
            {
                // On the good ending, the camera's zoom must be near 1.5 at cut-scene frame 1600.
                Assert.True(StepUntil(() => Get<int>("game_phase_counter") == 1600, 2000));
                Call("Update2dCamera", Now, false);
                Assert.InRange(Get<Microsoft.Xna.Framework.Vector3>("Update2dCamera_CutScene_vector").Z, 1.45f, 1.55f); // zooming in smoothly
            }
            Assert.True(StepUntil(() => Phase == C("GAME_LEVEL_COMPLETED"), 2500));
            Step(1, true);
            Assert.True((bool) Call("isTrophyWon", 5));
            Assert.Equal(all == 1, (bool) Call("isTrophyWon", 6));
            Assert.Equal(all == 1 ? C("id_akane_kimono") : C("id_akane"), Akane.bob_id);
            Assert.Equal(0x10, Save[42] & 0x10);
            Wait(26001);
            Step();
            Assert.Equal((C("MENU_SELECT_LEVEL"), 5, 3), (Menu, Get<int>("actual_world"), Get<int>("actual_stage")));
        }
    }

    [Fact]
    public void Stage1_2_CutSceneRaisesThePlatforms_ThoseLeftBehindAreLost()
    {
        StartLevel(1, 2);
        Trigger(77);
        float y = Akane.y;
        // Every triggered moving platform must be rising, with negative vy.
        Assert.All(G.entity, e => Assert.True(e.type != C("ENTITY_TYPE_MOVING_PLATFORM_TRIGGERED") || e.vy < 0));
        Step(300);
        Assert.True(Akane.y < y - 100, "carried up from " + y + " to " + Akane.y);
        // Moving 1200 pixels left takes Akane off the platforms; her status must then equal
        // ENTITY_TYPE_KIMONO_PIECE.
        Akane.x -= 1200; // off the platforms, out of sight
        Step(2);
        Assert.Equal(C("ENTITY_TYPE_KIMONO_PIECE"), Akane.status);
    }
}
