// Stands in for SdlDotNet.Core: a small replacement for the SdlDotNet library that hands its work on
// to Debian's Tao.Sdl binding over SDL 1.2.
using System;
using System.Diagnostics;
using System.Threading;
using Tao.Sdl;

namespace SdlDotNet.Core
{
  public class TickEventArgs : EventArgs
  {
  }

  public static class Events
  {
    const int TicksPerSecond = 60;

    static bool bolQuit;

    public static event EventHandler<TickEventArgs> Tick;

    /// <summary>
    /// Pumps SDL's events and raises Tick about 60 times a second until QuitApplication is called.
    /// </summary>
    public static void Run()
    {
      bolQuit = false;
      Stopwatch clock = Stopwatch.StartNew();
      Sdl.SDL_Event sdlEvent;
      for (long ticks = 1; !bolQuit; ticks++)
      {
        // Das Leeren der Warteschlange hält SDLs Tastenzustand aktuell.
        while (Sdl.SDL_PollEvent(out sdlEvent) != 0)
        {
        }
        if (Tick != null)
        {
          Tick(null, new TickEventArgs());
        }
        long wait = ticks * 1000 / TicksPerSecond - clock.ElapsedMilliseconds;
        if (wait > 0)
        {
          Thread.Sleep((int)wait);
        }
      }
      Sdl.SDL_Quit();
    }

    /// <summary>
    /// Ends Run after the current tick.
    /// </summary>
    public static void QuitApplication()
    {
      bolQuit = true;
    }
  }
}
