// Stands in for SdlDotNet.Graphics: a small replacement for the SdlDotNet library that hands its work
// on to Debian's Tao.Sdl binding over SDL 1.2, SDL_image, SDL_ttf and SDL_gfx.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Tao.Sdl;

namespace SdlDotNet.Graphics
{
  public static class Video
  {
    public static Surface Screen { get; private set; }

    /// <summary>
    /// Opens the window and makes its surface the Screen.
    /// </summary>
    public static Surface SetVideoMode(int width, int height)
    {
      Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO);
      Screen = new Surface(Sdl.SDL_SetVideoMode(width, height, 32, Sdl.SDL_SWSURFACE));
      //SDL gibt die Bildschirmfläche selbst frei.
      GC.SuppressFinalize(Screen);
      return Screen;
    }
  }

  public class Surface : IDisposable
  {
    IntPtr handle;
    bool bolAlphaBlending;
    byte bytAlpha = byte.MaxValue;

    internal Surface(IntPtr handle)
    {
      if (handle == IntPtr.Zero)
      {
        throw new InvalidOperationException(Sdl.SDL_GetError());
      }
      this.handle = handle;
    }

    /// <summary>
    /// Loads an image file.
    /// </summary>
    public Surface(string file)
      : this(SdlImage.IMG_Load(file))
    {
    }

    /// <summary>
    /// A blank (black) surface.
    /// </summary>
    public Surface(int width, int height, int bitsPerPixel, bool hardware)
      : this(Sdl.SDL_CreateRGBSurface(hardware ? Sdl.SDL_HWSURFACE : Sdl.SDL_SWSURFACE, width, height, bitsPerPixel, 0, 0, 0, 0))
    {
    }

    ~Surface()
    {
      Sdl.SDL_FreeSurface(handle);
    }

    /// <summary>
    /// Frees the native surface now instead of at finalization.
    /// </summary>
    public void Dispose()
    {
      Sdl.SDL_FreeSurface(handle);
      handle = IntPtr.Zero;
      GC.SuppressFinalize(this);
    }

    // Tao.Sdl's SDL_Surface struct is packed for 32-bit pointers, so the fields are read here at the
    // offsets of the native struct: flags, format, w, h.
    public int Width
    {
      get { return Marshal.ReadInt32(handle, 2 * IntPtr.Size); }
    }

    public int Height
    {
      get { return Marshal.ReadInt32(handle, 2 * IntPtr.Size + 4); }
    }

    public Size Size
    {
      get { return new Size(Width, Height); }
    }

    public bool AlphaBlending
    {
      get { return bolAlphaBlending; }
      set
      {
        bolAlphaBlending = value;
        Sdl.SDL_SetAlpha(handle, value ? Sdl.SDL_SRCALPHA : 0, bytAlpha);
      }
    }

    /// <summary>
    /// Opacity of the whole surface, used while AlphaBlending is on.
    /// </summary>
    public byte Alpha
    {
      get { return bytAlpha; }
      set
      {
        bytAlpha = value;
        Sdl.SDL_SetAlpha(handle, bolAlphaBlending ? Sdl.SDL_SRCALPHA : 0, value);
      }
    }

    /// <summary>
    /// Copies the surface into the pixel format of the given surface.
    /// </summary>
    public Surface Convert(Surface surface, bool hardware, bool alpha)
    {
      IntPtr format = Marshal.ReadIntPtr(surface.handle, IntPtr.Size);
      int flags = (hardware ? Sdl.SDL_HWSURFACE : Sdl.SDL_SWSURFACE) | (alpha ? Sdl.SDL_SRCALPHA : 0);
      return new Surface(Sdl.SDL_ConvertSurface(handle, format, flags));
    }

    public Surface CreateRotatedSurface(int degrees)
    {
      return new Surface(SdlGfx.rotozoomSurface(handle, degrees, 1, SdlGfx.SMOOTHING_OFF));
    }

    /// <summary>
    /// Fills the rectangle with the same rectangle of the given surface.
    /// </summary>
    public void Erase(Rectangle rectangle, Surface background)
    {
      Sdl.SDL_Rect source = new Sdl.SDL_Rect((short)rectangle.X, (short)rectangle.Y, (short)rectangle.Width, (short)rectangle.Height);
      Sdl.SDL_Rect destination = source;
      Sdl.SDL_BlitSurface(background.handle, ref source, handle, ref destination);
    }

    public void Blit(Surface source, Point destinationPosition)
    {
      Sdl.SDL_Rect sourceRectangle = new Sdl.SDL_Rect(0, 0, (short)source.Width, (short)source.Height);
      Sdl.SDL_Rect destination = new Sdl.SDL_Rect((short)destinationPosition.X, (short)destinationPosition.Y, 0, 0);
      Sdl.SDL_BlitSurface(source.handle, ref sourceRectangle, handle, ref destination);
    }

    /// <summary>
    /// Shows what was drawn on the screen.
    /// </summary>
    public void Update()
    {
      Sdl.SDL_Flip(handle);
    }
  }

  public class Font
  {
    IntPtr handle;

    public Font(string fileName, int pointSize)
    {
      if (SdlTtf.TTF_WasInit() == 0)
      {
        SdlTtf.TTF_Init();
      }
      handle = SdlTtf.TTF_OpenFont(fileName, pointSize);
      if (handle == IntPtr.Zero)
      {
        throw new InvalidOperationException(SdlTtf.TTF_GetError());
      }
    }

    public int LineSize
    {
      get { return SdlTtf.TTF_FontLineSkip(handle); }
    }

    public Surface Render(string text, Color color)
    {
      return new Surface(SdlTtf.TTF_RenderUNICODE_Blended(handle, text, new Sdl.SDL_Color(color.R, color.G, color.B)));
    }

    public Size SizeText(string text)
    {
      int width, height;
      SdlTtf.TTF_SizeUNICODE(handle, text, out width, out height);
      return new Size(width, height);
    }
  }
}
