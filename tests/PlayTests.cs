/*
 * Plays stages through keys and the harness helpers, checking Akane's moves, kunai throws and
 * ninjutsu, enemies and their shots, Manekineko bonuses and kimono pieces, and platforms, water,
 * lava and spikes. Status values are the game's raw numbers, named in the comments beside them.
 * Entities are dropped from the counts by setting their type to 0. Enemies are made with the
 * game's own Generate methods, whose result is used as an index into G.entity. Wait moves the
 * clock, so timers such as the one between throws lapse without frames being run.
 */
using System.Linq;
using AkaneTheKunoichi;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class PlayTests : GameTest
{
    public PlayTests(GameFixture f) : base(f) { }

    [Fact]
    public void Moves_RunJumpSquat_WallSlideAndWallJump()
    {
        StartLevel(1, 1);
        float x0 = Akane.x, y0 = Akane.y;
        Down(Keys.D);
        Step(20);
        Assert.Equal(64, Akane.status);                      // walking
        Assert.True(Akane.x > x0 + 20 && Akane.vx > 1 && !Akane.isLeftFacing);
        Up(Keys.D);
        Step(30);
        // Thirty frames after letting go, she is standing with vx 0.
        Assert.Equal((16, 0f), (Akane.status, Akane.vx));
        Down(Keys.K);
        Step();
        Assert.Equal(128, Akane.status);                     // rising while jump is held
        Step(20);
        Assert.Equal(1024, Akane.status);                    // falling past the jump's top
        // The jump lifts her more than 60 pixels above where she started.
        Assert.True(Akane.y < y0 - 60);
        Up(Keys.K);
        Assert.True(StepUntil(() => Akane.status == 16, 120));
        // She lands back on the same pixel row.
        Assert.Equal(y0, (int) Akane.y);
        Down(Keys.S);
        Step(2);
        Assert.Equal(256, Akane.status);                     // squatting
        Up(Keys.S);
        Step(2);
        Assert.Equal(512, Akane.status);                     // getting up
        // Wait(101) lets getting up finish.
        Wait(101);
        Step();
        Assert.Equal(16, Akane.status);

        // From her column, the scan right along her row finds the first empty tile (the pit) and
        // then the first solid tile past it (its far wall); with 32-pixel tiles, x 100 is column
        // 3.
        int row = (int) y0 / 32, pit = (int) x0 / 32;
        while (G.map.GetTileAtPosition(pit, row) != 0) pit++;
        int wall = pit;
        while (G.map.GetTileAtPosition(wall, row) == 0) wall++;
        // 20 pixels short of the wall's left edge and 40 below the floor, falling with vy 1, so
        // holding D presses her against the wall.
        Place(wall * 32 - 20, y0 + 40);                      // in the pit, the pit's far side ahead
        Akane.set_status(1024, Now);
        Akane.vy = 1;
        Down(Keys.D);
        Assert.True(StepUntil(() => Akane.status == 2048, 10)); // sliding down the wall
        float y1 = Akane.y;
        Step(10);
        // Sliding slows the fall: ten frames move her between 0.1 and 5.5 pixels down.
        Assert.InRange(Akane.y - y1, 0.1f, 5.5f);
        Up(Keys.D);
        Down(Keys.A);
        Step(2);
        // Jumping while holding away from the wall.
        Tap(Keys.K);
        Up(Keys.A);
        Assert.Equal(1024, Akane.status);                    // pushed off the wall
        Assert.True(Akane.isLeftFacing && Akane.vx < 0 && Akane.y < y1);
    }

    [Fact]
    public void Throws_KunaiByPowerLevel_NinjutsuOfThreeKindsChosenWithQAndE()
    {
        StartLevel(1, 1);
        // Power levels 1, 2 and 3 throw 1, 3 and 5 kunai at once.
        int[] thrown = { 1, 3, 5 };
        for (int power = 1; power <= 3; power++)
        {
            // Kunai from the last throw are taken out of the count.
            foreach (Entity e in G.entity.Where(e => e.type == C("ENTITY_TYPE_AKANE_KUNAI"))) e.type = 0;
            Set("kunai_power_level", power);
            Wait(200);
            Step(); // a press inside the 160 ms between throws is lost
            Tap(Keys.L);
            Assert.Equal(thrown[power - 1], Count("ENTITY_TYPE_AKANE_KUNAI"));
        }
        Assert.False(Get<bool>("kunai_less_stage"));

        // E steps the selection forward and Q steps it back, modulo 3: from sel, E and then Q
        // twice ends on (sel + 2) % 3.
        int sel = Get<int>("ninjutsu_selected");
        Tap(Keys.E);
        Assert.Equal((sel + 1) % 3, Get<int>("ninjutsu_selected"));
        Tap(Keys.Q);
        Tap(Keys.Q);
        Assert.Equal((sel + 2) % 3, Get<int>("ninjutsu_selected"));
        int[] kunai = { 64, 60, 32 }; // burst, rain, snake
        // Three uses take ninjutsu_num from 3 down to 0, one per use.
        for (int n = 3; n > 0; n--)
        {
            Tap(Keys.E);
            sel = Get<int>("ninjutsu_selected");
            foreach (Entity e in G.entity.Where(e => e.type == C("ENTITY_TYPE_AKANE_KUNAI"))) e.type = 0;
            Tap(Keys.Space);
            Assert.Equal(C("GAME_NINJUTSU"), Phase);
            Step(60);
            Assert.InRange(Count("ENTITY_TYPE_AKANE_KUNAI"), kunai[sel], kunai[sel] + 1);
            // 2 s after it starts, the ninjutsu phase returns to the level.
            Wait(2001);
            Step();
            Assert.Equal(C("GAME_LEVEL_MIDDLE"), Phase);
            Assert.Equal(n - 1, Get<int>("ninjutsu_num"));
        }
        Tap(Keys.Space);
        Assert.Equal(C("GAME_LEVEL_MIDDLE"), Phase);            // none left
    }

    [Fact]
    public void Enemies_HurtAkaneAndAreBeatenByKunai()
    {
        StartLevel(1, 1);
        Place(3 * 32, Akane.y);
        // The ninja is 250 pixels ahead: from x 96 that is 346.
        int id = (int) Call("GenerateWalkingNinja", Akane.x + 250, Akane.y, Now, false);
        Entity ninja = G.entity[id];
        // Each kunai takes 2 hp, so hp goes 5, 3, 1, -1.
        for (int hit = 1; hit <= 3; hit++)
        {
            Wait(200);
            Step();
            Tap(Keys.L);
            Assert.True(StepUntil(() => Count("ENTITY_TYPE_AKANE_KUNAI") == 0, 60));
            Assert.Equal(5 - 2 * hit, ninja.hp);
        }
        Assert.Equal(C("ENTITY_TYPE_KIMONO_PIECE"), ninja.status);  // beaten: falls away
        Assert.Equal(4, Akane.hp);

        Set("kunai_power_level", 2);
        // A ninja 20 pixels away touches her within one frame.
        Call("GenerateWalkingNinja", Akane.x + 20, Akane.y, Now, false);
        Step();
        Assert.Equal((3, 4096, 1), (Akane.hp, Akane.status, Get<int>("kunai_power_level"))); // hurt, pushed back, power lost
        Assert.False(Get<bool>("flawless_stage"));
        // After 301 ms she is flickering.
        Wait(301);
        Step();
        Assert.True(Akane.flickering_counter > 0);
        Step(5);
        Assert.Equal(3, Akane.hp);                                    // no second hit while flickering
    }

    [Fact]
    public void Enemies_SpawnOnceInSight_KunaiAndHatHurt_TheHatGoesBackToItsMonk()
    {
        StartLevel(1, 1);
        Assert.True(Count("ENTITY_TYPE_WALKING_NINJA") > 0);        // its tile is in sight from the start
        // Types sharing a bit with 0x1F8 are set to 0, and no walking ninja reappears from its
        // tile.
        foreach (Entity e in G.entity.Where(e => (e.type & 0x1F8) != 0)) e.type = 0;
        Step(5);
        Assert.Equal(0, Count("ENTITY_TYPE_WALKING_NINJA"));        // spawned once only
        Place(3 * 32, Akane.y);
        // Nine hearts leave room for two hits: the hat brings her to 8, the enemy kunai to 7.
        Akane.hp = 9;
        Entity monk = G.entity[(int) Call("GenerateMonk", Akane.x + 200, Akane.y, Now, false)];
        // Once the monk starts firing, 401 ms later a hat is out.
        Assert.True(StepUntil(() => monk.firing_start_time != -1, 80));
        Wait(401);
        Step();
        Entity hat = First("ENTITY_TYPE_MONK_HAT");
        Assert.True(StepUntil(() => Akane.hp == 8, 60));
        // One more second lets the hat turn back. When caught, its type is 0 and the monk's firing
        // time is reset to -1.
        Wait(1001);
        Assert.True(StepUntil(() => hat.type == 0, 200));           // caught again by the monk
        Assert.Equal(-1, monk.firing_start_time);
        monk.type = 0;

        Step(200);                                                  // past the flicker
        Entity ninja = G.entity[(int) Call("GenerateShootingNinja", Akane.x + 400, Akane.y, Now, false)];
        Assert.True(StepUntil(() => ninja.firing_start_time != -1, 200));
        Wait(401);
        Step();
        Assert.Equal(1, Count("ENTITY_TYPE_ENEMY_KUNAI"));
        Assert.True(StepUntil(() => Akane.hp == 7, 100));
        Assert.Equal(0, Count("ENTITY_TYPE_ENEMY_KUNAI"));           // spent on her
    }

    [Fact]
    public void Manekineko_DropTheirBonuses_KimonoPiecesAreTaken()
    {
        StartLevel(1, 1);
        (int x, int y) cat = Find(0, 63);
        // Row-major cell index: row times width plus column.
        int cell = cat.y * G.map.width + cat.x;
        Akane.hp = 2;
        long time = Get<long>("level_max_time_sec");
        string[] check = { "kunai_power_level", "hp", "level_max_time_sec", "ninjutsu_num" };
        for (int bonus = 0; bonus < 4; bonus++)
        {
            foreach (Entity e in G.entity.Where(e => (e.type & (C("ENTITY_TYPE_MANEKINEKO_FRAGMENT") | 0x1F8)) != 0))
                e.type = 0;                                         // no enemies around, no fragments left
            // Tiles 63 to 66 are the cat holding bonus 0 to 3. The cell is rewritten each pass
            // because breaking the cat leaves tile 0 there.
            G.map.layers[0][cell] = 63 + bonus;
            G.map.SetMaskAtPosition(cat.x, cat.y, 0, true);
            Place(cat.x * 32 - 16, (cat.y + 1) * 32);           // the cell left of the cat
            Akane.isLeftFacing = false;
            Wait(200);
            Step();
            Tap(Keys.L);
            // A kunai thrown right breaks the cat into four fragments and one bonus.
            Assert.True(StepUntil(() => Count("ENTITY_TYPE_BONUS") == 1, 30));
            Assert.Equal(0, G.map.GetTileAtPosition(cat.x, cat.y));  // broken
            Assert.Equal(4, Count("ENTITY_TYPE_MANEKINEKO_FRAGMENT"));
            Entity b = First("ENTITY_TYPE_BONUS");
            Assert.Equal(bonus, b.subtype);
            Step(30);
            // Thirty frames let the bonus settle, then she stands on it and takes it.
            Place(b.x, b.y);
            Step();
            Assert.Equal(0, Count("ENTITY_TYPE_BONUS"));
        }
        G.map.layers[0][cell] = 63;                                  // the loaded map is shared by later loads
        // Bonuses 0 to 3 raise, in turn, the kunai power, her hearts from 2 to 3, the time limit
        // by 20 s, and ninjutsu_num.
        Assert.Equal(new long[] { 2, 3, time + 20, 4 },
            new long[] { Get<int>("kunai_power_level"), Akane.hp, Get<long>("level_max_time_sec"), Get<int>("ninjutsu_num") });

        Steamworks.SteamClient.Achievements.Clear();
        (int x, int y) piece = Find(1, 91);
        // Standing on tile 91 of layer 1 takes kimono piece 1.
        Place(piece.x * 32 + 16, (piece.y + 1) * 32);
        Step(2);
        Assert.Equal(new[] { false, true, false }, Get<bool[]>("isKimonoPieceTaken"));
        Assert.Equal(1, Get<int>("DrawTrophy_n"));                   // the trophy is shown,
        Assert.True((bool) Call("isTrophyWon", 1));                  // kept in the save
        Assert.Contains("TROPHY_1", Steamworks.SteamClient.Achievements); // and sent on
        Step(1, true);
    }

    [Fact]
    public void Hazards_PlatformsCarry_WaterDrifts_LavaAndSpikesHurt()
    {
        StartLevel(1, 1);
        Entity p = First("ENTITY_TYPE_MOVING_PLATFORM_X");
        // Placed 1 pixel above the platform and falling, so she lands on it.
        Place(p.x, p.y - 1);
        Akane.set_status(1024, Now);
        Akane.vy = 1;
        Step();
        float ax = Akane.x, px = p.x;
        Step(10);
        // Over ten frames she moves exactly as far as the platform does.
        Assert.Equal(p.x - px, Akane.x - ax, 0.01f);                 // carried along
        Assert.NotEqual(px, p.x);
        Entity spikes = First("ENTITY_TYPE_SPIKES");
        Place(spikes.x, spikes.y);
        Step();
        // Spikes take one heart, from 4 to 3.
        Assert.Equal(3, Akane.hp);

        StartLevel(2, 2);
        p = First("ENTITY_TYPE_MOVING_PLATFORM_FALLING");
        Place(p.x, p.y - 1);
        Akane.set_status(1024, Now);
        Akane.vy = 1;
        Step(20);
        Assert.True(p.y > p.start_y);                                // falls once stood on
        Entity water = G.entity.Last(e => e.type == C("ENTITY_TYPE_WATER") && e.subtype >= 6);
        // Put 16 pixels into the last water entity of subtype 6 or above, she gets a drift_vx of 2
        // and moves right.
        Place(water.x, water.y + 16);
        Step();
        float x = Akane.x;
        Step(5);
        Assert.Equal(2, Akane.drift_vx);                             // the current pushes right
        Assert.True(Akane.x > x);

        StartLevel(3, 1);
        Entity lava = First("ENTITY_TYPE_LAVA");
        Place(lava.x, lava.y);
        Step();
        // Lava also takes one heart.
        Assert.Equal(3, Akane.hp);
    }
}
