/*
 * Each menu screen and each stage is brought up through the harness, and frames are run with a
 * draw on the last one, so any exception thrown while drawing fails the test. Menu screens that
 * build their items through a set-item method get it called first. Every stage is also checked for
 * exactly one start tile and one end tile in map layer 1.
 */
using Xunit;

public class DrawTests : GameTest
{
    public DrawTests(GameFixture f) : base(f) { }

    [Fact]
    public void EveryMenuScreen_DrawsFadingInAndShown()
    {
        (string phase, string setItem)[] screens = {
            ("MENU_LOAD_SAVE", null), ("MENU_SHOW_LOGO", null), ("MENU_INTRO", null), ("MENU_MAIN", "MenuMain_SetItem"),
            ("MENU_SELECT_LEVEL", null), ("MENU_SHOW_TROPHIES", "MenuShowTrophies_SetItem"), ("MENU_OPTIONS", "MenuOptions_SetItem"),
            ("MENU_GRAPHICS", "MenuGraphics_SetItem"), ("MENU_APPLY_CONFIRM", "MenuGraphics_SetItem"),
            ("MENU_CONTROLS", "MenuControls_SetItem"), ("MENU_SHOW_CREDITS", null) };
        Save[10] = 0x10; // 1-3 done: 2-1 is open,
        Save[16] = 0x15; // and done with two of its pieces
        foreach (var (phase, setItem) in screens)
        {
            ToMainMenu();
            Set("actual_world", 2);
            // CallNow passes Now only when the method takes a parameter, so the items are filled
            // before the phase is set.
            if (setItem != null) CallNow(setItem);
            Call("SetMenuPhase", C(phase));
            Step(1, true);  // fading in
            Step(70, true); // shown
            Assert.Equal(C(phase), Menu);
        }
        Set("MenuControls_Update_isChangingBindingcounter", 100); // awaiting a key
        Step(1, true);
    }

    [Fact]
    public void EveryStage_LoadsWithOneStartAndOneEnd_AndDrawsItsPhases()
    {
        for (int w = 1; w <= 5; w++)
            for (int s = w == 1 ? 0 : 1; s <= 3; s++)
            {
                ToMainMenu();
                Set("actual_world", w);
                Set("actual_stage", s);
                Call("BeginGame", Now);
                foreach (string tile in new[] { "id_map_sp_start", "id_map_sp_end" })
                    Assert.Single(G.map.layers[1], n => n == C(tile));
                Step(1, true);
                if (s == 0) continue;                      // the prologue plays as a cut scene
                Wait(4001);
                Step(2, true);
                Assert.Equal(C("GAME_LEVEL_MIDDLE"), Phase);
                Call("SetGamePhase", C("GAME_NINJUTSU"), Now);
                Step(40, true);
            }
    }
}
