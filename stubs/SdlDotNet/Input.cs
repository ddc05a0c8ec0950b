// Stands in for SdlDotNet.Input: a small replacement for the SdlDotNet library that hands its work on
// to Debian's Tao.Sdl binding over SDL 1.2.
using Tao.Sdl;

namespace SdlDotNet.Input
{
  public enum Key
  {
    Escape = Sdl.SDLK_ESCAPE,
    Space = Sdl.SDLK_SPACE,
    A = Sdl.SDLK_a,
    D = Sdl.SDLK_d,
    LeftArrow = Sdl.SDLK_LEFT,
    RightArrow = Sdl.SDLK_RIGHT
  }

  public static class Keyboard
  {
    /// <summary>
    /// True while SDL reports the key held.
    /// </summary>
    public static bool IsKeyPressed(Key key)
    {
      int numKeys;
      return Sdl.SDL_GetKeyState(out numKeys)[(int)key] != 0;
    }
  }
}
