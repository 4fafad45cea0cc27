// Test harness: one real game for the whole run (MonoGame allows one window a process), stepped
// frame by frame, with keys put where MonoGame's Keyboard reads them. Private members of the game
// are reached by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AkaneTheKunoichi;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameFixture> { }

public class GameFixture : IDisposable
{
    public readonly MainPRG Game;
    public readonly string DataHome;

    public GameFixture()
    {
        DataHome = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        Game = new MainPRG();
        // One Update per RunOneFrame, however long a test spends between frames.
        Game.IsFixedTimeStep = false;
        Game.RunOneFrame();
    }

    public void Dispose()
    {
        Game.Dispose();
        Directory.Delete(DataHome, true);
    }
}

[Collection("game")]
public abstract class GameTest
{
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    static readonly List<Keys> keys = (List<Keys>) typeof(Keyboard).GetField("_keys", All).GetValue(null);
    protected readonly MainPRG G;
    protected readonly string DataHome;

    protected GameTest(GameFixture f)
    {
        G = f.Game;
        DataHome = f.DataHome;
        keys.Clear();
        FreshSave();                                           // each test starts from a new save
        if (Get<bool>("UpdateActs_first_exec")) Tap(Keys.F12); // the first key picks the device
    }

    static MemberInfo Member(Type t, string name) => t.GetMember(name, All).First();
    protected static T Get<T>(object o, string name) => (T) (Member(o.GetType(), name) is FieldInfo f ? f.GetValue(o) : ((PropertyInfo) Member(o.GetType(), name)).GetValue(o));
    protected T Get<T>(string name) => Get<T>(G, name);
    protected static void Set(object o, string name, object v) => ((FieldInfo) Member(o.GetType(), name)).SetValue(o, v);
    protected void Set(string name, object v) => Set(G, name, v);
    protected static int C(string name) => (int) ((FieldInfo) Member(typeof(MainPRG), name)).GetRawConstantValue();
    protected object Call(string name, params object[] args) =>
        typeof(MainPRG).GetMethods(All).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(G, args);

    /// <summary>Calls a method that takes nothing or only the current time.</summary>
    protected void CallNow(string name)
    {
        MethodInfo m = typeof(MainPRG).GetMethod(name, All);
        m.Invoke(G, m.GetParameters().Length == 0 ? null : new object[] { Now });
    }

    protected long Now => G.Cx.CurrentTime();
    protected void Wait(int ms) => G.Cx.CurrentTimeOffset -= ms;
    protected int Menu => Get<int>("menu_phase");
    protected int Phase => Get<int>("game_phase");
    protected int Selected => Get<int>("menu_item_selected");
    protected byte[] Save => Get<byte[]>("saved_data_bytes");
    protected string SaveFile => Path.Combine(DataHome, Get<string>("RMS_StoreName"), "data.sav");
    protected string Text(int n) => G.language.Item(n);
    protected string InfoText => Get<string>("DrawInfoText_text");
    protected Entity Akane => G.entity[0];

    /// <summary>
    /// Runs n frames, drawing one frame in DrawEvery (a Draw costs ~60 ms under Xvfb; the game
    /// takes updates without draws anyway, as a fixed time step skips draws when late).
    /// </summary>
    protected void Step(int n = 1, bool draw = false)
    {
        for (int i = 1; i <= n; i++)
        {
            if (++frames % DrawEvery != 0 && !(draw && i == n)) G.SuppressDraw();
            G.RunOneFrame();
        }
    }

    static int frames;
    const int DrawEvery = 240;

    protected bool StepUntil(Func<bool> done, int max)
    {
        for (int i = 0; i < max && !done(); i++) Step();
        return done();
    }

    protected void Down(params Keys[] k) => keys.AddRange(k);
    protected void Up(params Keys[] k) { foreach (Keys x in k) keys.Remove(x); }
    protected void Tap(Keys k, int times = 1)
    {
        for (int i = 0; i < times; i++) { Down(k); Step(); Up(k); Step(); }
    }

    /// <summary>Waits for the menu to finish fading in; menus only read input then.</summary>
    protected void WaitMenu() => Assert.True(StepUntil(() => Get<float>("menu_blend") == 10000, 120));

    /// <summary>Moves the cursor down to row n, confirms, and waits for the next screen.</summary>
    protected void Choose(int n, Keys ok = Keys.K)
    {
        WaitMenu();
        StepUntil(() => { if (Selected != n) Tap(Keys.S); return Selected == n; }, 20);
        int menu = Menu;
        Tap(ok);
        StepUntil(() => Menu != menu, 120);
    }

    protected void ToMainMenu()
    {
        keys.Clear();
        G.Cx.DeActivatePause();
        Call("SetGamePhase", C("NO_GAME"), Now);
        Call("SetMenuPhase", C("MENU_MAIN"));
        Call("MenuMain_SetItem");
        WaitMenu();
    }

    /// <summary>The game's own start: storage, save, screen settings, then the logo.</summary>
    protected void Restart()
    {
        Call("SetGamePhase", C("NO_GAME"), Now);
        Call("LoadContent");
        Step();
    }

    /// <summary>Starts a stage as level select does, past its 4 s intro.</summary>
    protected void StartLevel(int world, int stage)
    {
        ToMainMenu();
        Set("actual_world", world);
        Set("actual_stage", stage);
        Call("BeginGame", Now);
        Wait(4001);
        Step(2);
        Assert.Equal(C("GAME_LEVEL_MIDDLE"), Phase);
    }

    /// <summary>The first cell holding tile n in the map's layer, as (x, y) in tiles.</summary>
    protected (int x, int y) Find(int layer, int n)
    {
        int i = Array.IndexOf(G.map.layers[layer], n);
        return (i % G.map.width, i / G.map.width);
    }

    protected int Count(string type) => G.entity.Count(e => e.type == C(type));
    protected Entity First(string type) => G.entity.First(e => e.type == C(type));

    /// <summary>Puts Akane standing at (x, y) pixels, her feet at y, with the camera on her.</summary>
    protected void Place(float x, float y)
    {
        Akane.x = x;
        Akane.y = y;
        Akane.vx = Akane.vy = 0;
        Akane.set_status(16, Now);
        Call("Update2dCamera", Now, false);
    }

    protected void FreshSave()
    {
        if (Directory.Exists(SaveFile)) Directory.Delete(SaveFile);
        File.Delete(SaveFile);
        Restart();
    }
}
