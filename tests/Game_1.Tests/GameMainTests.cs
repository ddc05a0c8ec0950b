/*
 * Runs GameMain's real loop headless and checks it through its private fields and the screen's raw
 * pixels. Play hooks a step into Events.Tick, so each step can hold keys, move the ball or assert
 * on the state after the previous game tick. Hold writes straight into SDL's native key array,
 * which Keyboard.IsKeyPressed reads. Pixels and Count read the screen surface's memory at native
 * SDL_Surface offsets.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using Tao.Sdl;
using Xunit;

namespace Game_1.Tests
{
  // Drives GameMain as Main joins it, on SDL's dummy video driver: its ticks run through Events, keys
  // are held in SDL's own key state and its private state is read by reflection.
  public class GameMainTests
  {
    /// <summary>
    /// Static is included so the same flags also find Events' Tick field and Tao's private
    /// key-state method.
    /// </summary>
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    static GameMainTests()
    {
      // This must be set before Video.SetVideoMode calls SDL_Init. The static constructor runs
      // before the first test in the class uses SDL.
      Environment.SetEnvironmentVariable("SDL_VIDEODRIVER", "dummy");
      // Relative file paths then resolve against the folder of the test assembly, whatever
      // directory the runner started in.
      Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
    }

    static T Get<T>(GameMain game, string name)
    {
      // GetField returns null for an unknown name, so a misspelt field fails here with a
      // NullReferenceException.
      return (T)typeof(GameMain).GetField(name, Hidden).GetValue(game);
    }

    static void Set(GameMain game, string name, object value)
    {
      typeof(GameMain).GetField(name, Hidden).SetValue(game, value);
    }

    static void Hold(int key, bool down)
    {
      // This gets the address of SDL's key-state array, the memory that SDL_GetKeyState hands to
      // Keyboard.IsKeyPressed.
      IntPtr keys = (IntPtr)typeof(Sdl).GetMethod("SDL_GetKeyStateInternal", Hidden).Invoke(null, new object[] { 0 });
      // The array is indexed by SDLK code, as the Key values are, so 1 counts as held until it is
      // written back to 0.
      Marshal.WriteByte(keys, key, (byte)(down ? 1 : 0));
    }

    /// <summary>
    /// Runs run (Go or Main) with step called before each of the game's ticks, with the tick's number
    /// from 1, until step returns false.
    /// </summary>
    static void Play(Action run, Func<int, bool> step)
    {
      int tick = 0;
      // QuitApplication only sets a flag, so Run finishes the current tick, then calls SDL_Quit.
      Events.Tick += (sender, e) => { if (!step(++tick)) Events.QuitApplication(); };
      try
      {
        run();
      }
      finally
      {
        // Clearing the event's backing field drops every handler, the game's own included, so none
        // of them fires in the next test's Run.
        typeof(Events).GetField("Tick", Hidden).SetValue(null, null);
      }
    }

    /// <summary>
    /// The 600x400 screen's 32-bit pixels, 0x00RRGGBB, read at the native SDL_Surface's pixels pointer.
    /// </summary>
    static int[] Pixels()
    {
      IntPtr screen = (IntPtr)typeof(Surface).GetField("handle", Hidden).GetValue(Video.Screen);
      int[] pixels = new int[600 * 400];
      // The pixels pointer follows flags, format, w, h and the padded pitch. On 64-bit that is
      // 3*8+8 = 32 bytes, and on 32-bit 3*4+8 = 20. Rows are read as 600 ints each.
      Marshal.Copy(Marshal.ReadIntPtr(screen, 3 * IntPtr.Size + 8), pixels, 0, pixels.Length);
      return pixels;
    }

    static int Count(Rectangle area, Color color)
    {
      int[] pixels = Pixels();
      int count = 0;
      for (int y = area.Top; y < area.Bottom; y++)
        for (int x = area.Left; x < area.Right; x++)
          if (pixels[y * 600 + x] == (color.ToArgb() & 0xFFFFFF))
            count++;
      return count;
    }

    static void Start(GameMain game, float x, float y, double degrees, float speed)
    {
      Set(game, "pntBall", new PointF(x, y));
      // Angles are in screen space, where y grows downward, so -90 degrees (sine -1) sends the
      // ball toward y 0.
      Set(game, "fltBallDirection", (float)(Math.PI * degrees / 180));
      Set(game, "fltBallSpeed", speed);
    }

    static readonly Rectangle Field = new Rectangle(0, 0, 600, 400);
    static readonly Color Paddle = Color.FromArgb(200, 200, 200);

    [Fact]
    public void StartShowsFieldPaddlesBallAndHelp()
    {
      GameMain game = new GameMain();
      Play(game.Go, tick =>
      {
        if (tick < 2) return true;
        Assert.Equal(new Size(600, 400), Video.Screen.Size);
        Assert.True(Count(Field, Color.Black) > 200000);
        // The bottom paddle fills 252 to 347 by 384 to 399 completely: 96*16 = 1536 pixels.
        Assert.Equal(96 * 16, Count(new Rectangle(252, 384, 96, 16), Paddle));
        Assert.True(Count(new Rectangle(250, 0, 100, 20), Paddle) > 90 * 14);
        Assert.True(Count(new Rectangle(292, 192, 16, 16), Color.White) > 100);
        Assert.True(Count(new Rectangle(0, 185, 600, 20), Color.Green) > 100);
        Assert.True(Count(new Rectangle(0, 212, 600, 20), Color.ForestGreen) > 100);
        return false;
      });
    }

    [Fact]
    public void SpaceStartsRoundFromCentre()
    {
      GameMain game = new GameMain();
      Play(game.Go, tick =>
      {
        // Space is held only for the game's first tick and released from tick 2 on.
        Hold(Sdl.SDLK_SPACE, tick == 1);
        if (tick < 12) return true;
        PointF ball = Get<PointF>(game, "pntBall");
        Assert.True(Get<bool>(game, "bolGameRunning"));
        Assert.Equal(10, Math.Sqrt(Math.Pow(ball.X - 300, 2) + Math.Pow(ball.Y - 200, 2)), 3);
        // A cosine of at most 0.5 keeps the start direction within 60 degrees of vertical.
        Assert.True(Math.Abs(Math.Cos(Get<float>(game, "fltBallDirection"))) <= 0.5);
        Assert.Equal(0, Count(Field, Color.Green) + Count(Field, Color.ForestGreen));
        return false;
      });
    }

    [Fact]
    public void PaddlesMoveSixPixelsAndStayOnField()
    {
      GameMain game = new GameMain();
      // These are the X values expected at ticks 3 to 6. For example, tick 5 reads 48/552 because
      // at tick 4 the paddles were set to 50/550 and pushed apart. 50-6 = 44 is held at 48, and
      // 550+6 at 552.
      int[,] steps = { { 294, 306 }, { 300, 300 }, { 48, 552 }, { 552, 48 } };
      Play(game.Go, tick =>
      {
        Hold(Sdl.SDLK_SPACE, tick == 1);
        if (tick > 2)
        {
          // The assert reads the position left by the game's previous tick, before this step moves
          // or holds anything.
          Assert.Equal(steps[tick - 3, 0], Get<Point>(game, "pntPlayer1").X);
          Assert.Equal(steps[tick - 3, 1], Get<Point>(game, "pntPlayer2").X);
        }
        if (tick == 4)
        {
          Set(game, "pntPlayer1", new Point(50, 8));
          Set(game, "pntPlayer2", new Point(550, 392));
        }
        if (tick == 5)
        {
          Set(game, "pntPlayer1", new Point(550, 8));
          Set(game, "pntPlayer2", new Point(50, 392));
        }
        bool apart = tick == 2 || tick == 4;
        // A moves player 1 left and Right moves player 2 right, so together they push the paddles
        // apart.
        Hold(Sdl.SDLK_a, apart);
        Hold(Sdl.SDLK_RIGHT, apart);
        Hold(Sdl.SDLK_d, tick == 3 || tick == 5);
        Hold(Sdl.SDLK_LEFT, tick == 3 || tick == 5);
        return tick < 6;
      });
    }

    [Fact]
    public void BallBouncesOffSidesAndPaddlesSpeedItUpWithTrail()
    {
      GameMain game = new GameMain();
      Play(game.Go, tick =>
      {
        Hold(Sdl.SDLK_SPACE, tick == 1);
        float direction = Get<float>(game, "fltBallDirection");
        switch (tick)
        {
          case 2:
            Start(game, 5, 200, 150, 1);
            break;
          case 3:
            // The ball sent at 150 degrees next to the left side comes back at 30: cosine about
            // 0.87 and sine 0.5.
            Assert.True(Math.Cos(direction) > 0.8 && Math.Abs(Math.Sin(direction) - 0.5) < 0.01);
            Start(game, 595, 200, 30, 1);
            break;
          case 4:
            Assert.True(Math.Cos(direction) < -0.8 && Math.Abs(Math.Sin(direction) - 0.5) < 0.01);
            Start(game, 300, 16.5f, -90, 1);
            break;
          case 5:
            // One paddle hit turns speed 1 into 1.1.
            Assert.Equal(1.1f, Get<float>(game, "fltBallSpeed"));
            Start(game, 300, 16.5f, -90, 7.5f);
            break;
          case 6:
            // 7.5 comes back as 8, not 7.5*1.1 = 8.25.
            Assert.Equal(8f, Get<float>(game, "fltBallSpeed"));
            Start(game, 300, 100, 90, 8);
            break;
          case 7:
            // The ball is now at y 100 to 115, drawn whole; the copies above it fade out upward.
            int[] pixels = Pixels();
            // The low byte is blue. At x 300 it must grow from y 80 down to 105, toward the ball.
            int[] trail = Array.ConvertAll(new[] { 80, 90, 98, 105 }, y => pixels[y * 600 + 300] & 0xFF);
            Assert.True(0 < trail[0] && trail[0] < trail[1] && trail[1] < trail[2] && trail[2] < trail[3]);
            Assert.Equal(16 * 16, Count(new Rectangle(292, 100, 16, 16), Color.White));
            return false;
        }
        return true;
      });
    }

    [Fact]
    public void PaddlesReturnTheBallTowardTheOtherPlayer()
    {
      GameMain game = new GameMain();
      // The ball 1 pixel before the top paddle's face, then the bottom one's, at its centre and 40
      // pixels right of it.
      float[,] hits = { { 300, 16.5f }, { 340, 16.5f }, { 300, 383.5f }, { 340, 383.5f } };
      Play(game.Go, tick =>
      {
        Hold(Sdl.SDLK_SPACE, tick == 1);
        // Each of the four hits gets 10 ticks. Tick 23 gives hit 2, phase 1, and hit 4 (tick 42)
        // ends the test.
        int hit = (tick - 2) / 10;
        if (tick < 2 || hit == 4) return tick < 2;
        // down is 1 for the top paddle, whose return should head toward larger y, and -1 for the
        // bottom one.
        int down = hits[hit, 1] < 200 ? 1 : -1;
        float direction = Get<float>(game, "fltBallDirection");
        switch ((tick - 2) % 10)
        {
          case 0:
            Start(game, hits[hit, 0], hits[hit, 1], -90 * down, 1);
            break;
          case 1:
            Assert.True(Math.Sin(direction) * down > 0.9);
            // A hit 40 pixels off centre is expected to tilt the return to a cosine of about 0.38,
            // near 67.5 degrees from horizontal, and a central hit to go straight.
            Assert.Equal(hits[hit, 0] == 300 ? 0 : 0.38, Math.Cos(direction), 2);
            break;
          case 9:
            Assert.True(Get<bool>(game, "bolGameRunning"));
            // After 8 more game ticks the ball must have travelled more than 5 pixels back from
            // the paddle.
            Assert.True((Get<PointF>(game, "pntBall").Y - hits[hit, 1]) * down > 5);
            break;
        }
        return true;
      });
    }

    [Fact]
    public void RoundEndsWithWinnerAndWaitsForSpace()
    {
      GameMain game = new GameMain();
      Rectangle winnerLine = new Rectangle(0, 230, 600, 20);
      Play(game.Go, tick =>
      {
        Hold(Sdl.SDLK_SPACE, tick == 1 || tick == 7);
        // A is held while no round runs, and the paddle must stay at 300.
        Hold(Sdl.SDLK_a, tick > 3 && tick < 7);
        switch (tick)
        {
          case 2:
            Start(game, 300, 5, -90, 1);
            break;
          case 3:
            Assert.False(Get<bool>(game, "bolGameRunning"));
            Assert.True(Count(winnerLine, Color.SkyBlue) > 100);
            Assert.True(Count(new Rectangle(0, 185, 600, 20), Color.Green) > 100);
            break;
          case 7:
            // The ball stays where the round ended: one step up from y 5.
            Assert.Equal(new PointF(300, 4), Get<PointF>(game, "pntBall"));
            Assert.Equal(300, Get<Point>(game, "pntPlayer1").X);
            break;
          case 8:
            // Space at tick 7 puts the ball back at the centre and starts the round.
            Assert.Equal(new PointF(300, 200), Get<PointF>(game, "pntBall"));
            Assert.True(Get<bool>(game, "bolGameRunning"));
            Start(game, 300, 395, 90, 1);
            break;
          case 9:
            // Losing at the bottom must change the winner line's colour from SkyBlue to IndianRed.
            Assert.True(Count(winnerLine, Color.IndianRed) > 100);
            Assert.Equal(0, Count(winnerLine, Color.SkyBlue));
            return false;
        }
        return true;
      });
    }

    [Fact]
    public void EscapeQuitsThroughMain()
    {
      int ticks = 0;
      Play(GameMain.Main, tick =>
      {
        ticks = tick;
        // Escape in tick 3's step ends Run within that tick, so step is never called with 4. The
        // limit of 100 only stops a loop that never quits.
        Hold(Sdl.SDLK_ESCAPE, tick == 3);
        return tick < 100;
      });
      Assert.Equal(3, ticks);
    }

    [Fact]
    public void AnglesConvertAndSegmentsIntersect()
    {
      GameMain game = new GameMain();
      Assert.Equal(-Math.PI / 2, game.degToRad(-90), 10);
      Assert.Equal(180, game.radToDeg(Math.PI), 10);
      // The diagonals of the 10 by 10 square cross at its centre.
      Assert.Equal(new PointF(5, 5), GameMain.lineIntersect(new PointF(0, 0), new PointF(10, 10), new PointF(0, 10), new PointF(10, 0)));
      // Parallel, too short to reach the other segment, and crossing the other line beyond its end.
      Assert.Equal(PointF.Empty, GameMain.lineIntersect(new PointF(0, 0), new PointF(10, 10), new PointF(0, 1), new PointF(10, 11)));
      Assert.Equal(PointF.Empty, GameMain.lineIntersect(new PointF(0, 0), new PointF(1, 1), new PointF(0, 10), new PointF(10, 0)));
      Assert.Equal(PointF.Empty, GameMain.lineIntersect(new PointF(0, 0), new PointF(10, 10), new PointF(6, 4), new PointF(10, 0)));
    }
  }
}
