using System;
using System.Drawing;
using SdlDotNet;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;

namespace Game_1
{
  public class GameMain
  {
    #region Variables
    Surface srfBall;
    Surface srfPaddle1;
    Surface srfPaddle2;
    Surface srfBackground;
    SdlDotNet.Graphics.Font BoldFont;

    PointF pntBall;
    Point pntPlayer1, pntPlayer2;

    float fltBallDirection;
    float fltBallSpeed;

    bool bolGameRunning;
    bool bolPlayerWon;

    byte bytPlayerWonNumber;

    Random Random = new Random(DateTime.Now.GetHashCode());
    #endregion

    #region Constructor
    public GameMain()
    {
      Video.SetVideoMode(600, 400);

      // Blank surface the same size as the screen, used as the erase fill for every frame and as
      // the pixel format the images are converted to.
      srfBackground = new Surface(Video.Screen.Size.Width, Video.Screen.Size.Height, 32, true);

      srfBall = new Surface("./media/ball.png").Convert(srfBackground, true, true);

      srfPaddle2 = new Surface("./media/paddle.png").Convert(srfBackground, true, true);
      // The paddle for player 1 is the same image turned 180°, so srfPaddle2's size stands for
      // both paddles everywhere below.
      srfPaddle1 = srfPaddle2.CreateRotatedSurface(180);

      BoldFont = new SdlDotNet.Graphics.Font("./media/CONSOLAB.TTF", 16);

      resetGame();
    }
    #endregion

    #region Custom Methods
    #region resetGame
    /// <summary>
    /// Resets the game.
    /// </summary>
    public void resetGame()
    {
      //Positionen der Spielobjekte
      pntBall.X = Video.Screen.Width / 2;
      pntBall.Y = Video.Screen.Height / 2;

      pntPlayer1.X = Video.Screen.Width / 2;
      pntPlayer1.Y = srfPaddle2.Size.Height / 2;

      pntPlayer2.X = Video.Screen.Width / 2;
      pntPlayer2.Y = Video.Screen.Height - srfPaddle2.Size.Height / 2;

      //Richtung und Geschwindigkeit des Balles
      fltBallDirection = Convert.ToSingle(degToRad(-90 + Random.Next(-30, 30))) * (Random.Next(0, 500) >= 250 ? 1 : -1);
      fltBallSpeed = 1;

      bolGameRunning = false;
      bolPlayerWon = false;

      bytPlayerWonNumber = 0;

      Console.WriteLine(this.pntBall);
    }
    #endregion

    #region Go
    /// <summary>
    /// Starts the game timer.
    /// </summary>
    public void Go()
    {
      // All game logic and drawing happen in this tick handler. Events.Run blocks until
      // QuitApplication is called.
      Events.Tick += new EventHandler<TickEventArgs>(Events_Tick);
      Events.Run();
    }
    #endregion
    #endregion

    #region Entry Point
    [STAThread]
    public static void Main()
    {
      //Erstelle neue Instanz der Klasse
      GameMain clsGameMain = new GameMain();

      //Starte den Game-Loop
      clsGameMain.Go();
    }
    #endregion

    #region Event handling
    #region Events_Tick
    void Events_Tick(object sender, TickEventArgs e)
    {
      //Wenn die Escape-Taste gedrückt wird, schließe das Programm.
      if (Keyboard.IsKeyPressed(Key.Escape))
      {
        //Der Game-Loop wird verlassen.
        Events.QuitApplication();
      }

      #region non-running game
      // While no round runs, only Space is read. The ball and paddles stay frozen where the last
      // round ended until the reset.
      if (!bolGameRunning)
      {
        //Wenn Leertaste gedrückt -> neue Runde
        if (Keyboard.IsKeyPressed(Key.Space))
        {
          //Spiel zurücksetzten
          this.resetGame();
          Console.WriteLine(this.pntBall);

          //Spiel beginnt
          bolGameRunning = true;
        }
      }
      #endregion

      #region running game
      else
      {
        //Bewege den Ball
        PointF pntNewBallPos = new PointF(pntBall.X + Convert.ToSingle(Math.Cos(fltBallDirection) * fltBallSpeed),
                                          pntBall.Y + Convert.ToSingle(Math.Sin(fltBallDirection) * fltBallSpeed));

        //Prüfe, ob der Ball an den Rändern ist.

        //Wenn am linken oder rechten Rand: Spiegele die X-Richtung.
        if (pntBall.X < srfBall.Width / 2)
        {
          double dblXRichtung = Math.Cos(fltBallDirection);
          double dblYRichtung = Math.Sin(fltBallDirection);

          dblXRichtung = Math.Abs(dblXRichtung);

          fltBallDirection = Convert.ToSingle(Math.Atan2(dblYRichtung, dblXRichtung));
        }

        if (pntBall.X > Video.Screen.Width - srfBall.Width / 2)
        {
          double dblXRichtung = Math.Cos(fltBallDirection);
          double dblYRichtung = Math.Sin(fltBallDirection);
          dblXRichtung = -Math.Abs(dblXRichtung);
          fltBallDirection = Convert.ToSingle(Math.Atan2(dblYRichtung, dblXRichtung));
        }

        //Wenn am oberen oder unteren Rand: Spiel zu Ende.
        if (pntBall.Y < srfBall.Height / 2)
        {
          bolGameRunning = false;
          bolPlayerWon = true;

          bytPlayerWonNumber = 2;
        }

        if (pntBall.Y > Video.Screen.Height - srfBall.Height / 2)
        {
          bolGameRunning = false;
          bolPlayerWon = true;

          bytPlayerWonNumber = 1;
        }

        //Definiere die Eckpunkte der Schläger
        //Die Ecken des Schlägers:
        PointF pntPlayer1SW = new PointF(pntPlayer1.X - srfPaddle2.Size.Width / 2, pntPlayer1.Y + srfPaddle2.Size.Height / 2);
        PointF pntPlayer1SE = new PointF(pntPlayer1.X + srfPaddle2.Size.Width / 2, pntPlayer1.Y + srfPaddle2.Size.Height / 2);

        // Player 2's paddle is at the bottom, so its top (NW/NE) edge is the one facing the ball.
        PointF pntPlayer2NW = new PointF(pntPlayer2.X - srfPaddle2.Size.Width / 2, pntPlayer2.Y - srfPaddle2.Size.Height / 2);
        PointF pntPlayer2NE = new PointF(pntPlayer2.X + srfPaddle2.Size.Width / 2, pntPlayer2.Y - srfPaddle2.Size.Height / 2);

        //Prüfe, ob der Ball die Schläger berührt
        PointF pntIntersect1 = lineIntersect(pntBall, pntNewBallPos, pntPlayer1SW, pntPlayer1SE);

        // PointF.Empty means (0,0), so a real hit exactly at the origin would be treated as no
        // hit.
        if (!pntIntersect1.IsEmpty)
        {
          double dblXRichtung = Math.Cos(fltBallDirection);
          double dblYRichtung = Math.Sin(fltBallDirection);

          dblYRichtung = Math.Abs(dblYRichtung);

          // Bounce angle: half of an angle set by where the ball hit the paddle, half of the
          // reflected direction. Hitting the paddle centre gives +90° (pointing down), and an
          // offset from the centre tilts it sideways.
          fltBallDirection = Convert.ToSingle(Math.Atan2(srfPaddle2.Height, (pntBall.X - pntPlayer1.X) * 0.4) * 0.5 + Math.Atan2(dblYRichtung, dblXRichtung) * 0.5);
          // Each return speeds the ball up by 10% per tick step, up to 8 pixels. Starting from 1,
          // the cap is reached after 22 returns (1.1^22 ≈ 8.1).
          fltBallSpeed = Math.Min(fltBallSpeed * 1.1f, 8);
        }

        PointF pntIntersect2 = lineIntersect(pntBall, pntNewBallPos, pntPlayer2NW, pntPlayer2NE);
        if (!pntIntersect2.IsEmpty)
        {
          double dblXRichtung = Math.Cos(fltBallDirection);
          double dblYRichtung = Math.Sin(fltBallDirection);
          dblYRichtung = -Math.Abs(dblYRichtung);
          // Same blend as the upper paddle, with -Height so the hit-position angle points upward
          // toward the other player.
          fltBallDirection = Convert.ToSingle(Math.Atan2(-srfPaddle2.Height, (pntBall.X - pntPlayer2.X) * 0.4) * 0.5 + Math.Atan2(dblYRichtung, dblXRichtung) * 0.5);
          fltBallSpeed = Math.Min(fltBallSpeed * 1.1f, 8);
        }

        //Setze die neue Balleposition.
        pntBall.X = pntNewBallPos.X;
        pntBall.Y = pntNewBallPos.Y;

        //Bewege einen Schläger.
        if (Keyboard.IsKeyPressed(Key.A))
        {
          // Paddle step is 1% of the screen width per tick: 6 pixels at 600 wide.
          pntPlayer1.X -= Video.Screen.Width / 100;
        }
        if (Keyboard.IsKeyPressed(Key.D))
        {
          pntPlayer1.X += Video.Screen.Width / 100;
        }

        //Bewege den anderen Schläger.
        if (Keyboard.IsKeyPressed(Key.LeftArrow))
        {
          pntPlayer2.X -= Video.Screen.Width / 100;
        }
        if (Keyboard.IsKeyPressed(Key.RightArrow))
        {
          pntPlayer2.X += Video.Screen.Width / 100;
        }

        //Wenn die Schläger den Rand berühren, dann schiebe sie zurück ins Spielfeld.
        if (pntPlayer1.X < srfPaddle2.Size.Width / 2)
        {
          pntPlayer1.X = srfPaddle2.Size.Width / 2;
        }
        if (pntPlayer1.X > Video.Screen.Width - srfPaddle2.Size.Width / 2)
        {
          pntPlayer1.X = Video.Screen.Width - srfPaddle2.Size.Width / 2;
        }
        if (pntPlayer2.X < srfPaddle2.Size.Width / 2)
        {
          pntPlayer2.X = srfPaddle2.Size.Width / 2;
        }
        if (pntPlayer2.X > Video.Screen.Width - srfPaddle2.Size.Width / 2)
        {
          pntPlayer2.X = Video.Screen.Width - srfPaddle2.Size.Width / 2;
        }
      }
      #endregion

      //Zeichne das Spielfeld.
      Video.Screen.Erase(new Rectangle(0, 0, Video.Screen.Width, Video.Screen.Height), srfBackground);
      Video.Screen.Blit(srfPaddle1, new Point(pntPlayer1.X - srfPaddle2.Size.Width / 2, pntPlayer1.Y - srfPaddle2.Size.Height / 2));
      Video.Screen.Blit(srfPaddle2, new Point(pntPlayer2.X - srfPaddle2.Size.Width / 2, pntPlayer2.Y - srfPaddle2.Size.Height / 2));

      srfBall.AlphaBlending = true;

      //Fußabdrücke des Balles wenn dieser schnell ist
      for (int i = 1; i < this.fltBallSpeed; i++)
      {
        srfBall.Alpha = Convert.ToByte(i / this.fltBallSpeed * byte.MaxValue);

        Video.Screen.Blit(srfBall,
          new Point(Convert.ToInt32(pntBall.X - srfBall.Width / 2 - (Math.Cos(fltBallDirection) * (fltBallSpeed - i) * 3)),
                    Convert.ToInt32(pntBall.Y - srfBall.Height / 2 - (Math.Sin(fltBallDirection) * (fltBallSpeed - i) * 3))));
      }
      Console.WriteLine();
      // Opacity is restored so that the ball itself is drawn fully opaque.
      srfBall.Alpha = byte.MaxValue;

      //Ball zeichnen
      Video.Screen.Blit(srfBall, new Point(Convert.ToInt32(pntBall.X - srfBall.Width / 2), Convert.ToInt32(pntBall.Y - srfBall.Height / 2)));

      // The help text and winner message are shown only between rounds.
      if (!bolGameRunning)
      {
        //Zeige die Befehle an
        string strText = "Press Space to start a new Round.";
        Surface srfText = BoldFont.Render(strText, Color.Green);
        Video.Screen.Blit(srfText, 
          new Point(Video.Screen.Width / 2 - BoldFont.SizeText(strText).Width / 2, 
          Video.Screen.Height / 2 - BoldFont.SizeText(strText).Height / 2));
        srfText.Dispose();

        //Wie man steuert
        strText = "Player1: A/D | Player2: Left/Right";
        srfText = BoldFont.Render(strText, Color.ForestGreen);
        Video.Screen.Blit(srfText, 
          new Point(Video.Screen.Width / 2 - BoldFont.SizeText(strText).Width / 2, 
          Video.Screen.Height / 2 - BoldFont.SizeText(strText).Height / 2 + BoldFont.LineSize));
        srfText.Dispose();

        //Wenn es ein Gewinner gab, zeige die Siegermeldung an.
        if (bolPlayerWon)
        {
          // 0 means no winner yet, which is the state after a reset, so no message is shown.
          switch (bytPlayerWonNumber)
          {
            case 1:
              strText = "Player 1 won the match.";
              srfText = BoldFont.Render(strText, Color.IndianRed);
              Video.Screen.Blit(srfText,
                new Point(Video.Screen.Width / 2 - BoldFont.SizeText(strText).Width / 2,
                Video.Screen.Height / 2 - BoldFont.SizeText(strText).Height / 2 + BoldFont.LineSize * 2));
              srfText.Dispose();
              break;
            case 2:
              strText = "Player 2 won the match.";
              srfText = BoldFont.Render(strText, Color.SkyBlue);
              Video.Screen.Blit(srfText,
                new Point(Video.Screen.Width / 2 - BoldFont.SizeText(strText).Width / 2,
                Video.Screen.Height / 2 - BoldFont.SizeText(strText).Height / 2 + BoldFont.LineSize * 2));
              srfText.Dispose();
              break;
          }
        }
      }

      //Ende der Zeichenoperation, Screen aktualisieren
      Video.Screen.Update();
    }
    #endregion
    #endregion

    #region Custom Methods
    #region degToRad
    /// <summary>
    /// Converts a Degree value to radiant
    /// </summary>
    /// <param name="deg">Degree value</param>
    /// <returns>Radiant value</returns>
    public double degToRad(double deg)
    {
      // For example, -90° gives -π/2.
      return Math.PI * deg / 180;
    }
    #endregion

    #region radToDeg
    /// <summary>
    /// Converts a Radiant value to degree.
    /// </summary>
    /// <param name="rad">Radiant value</param>
    /// <returns>Degree value</returns>
    public double radToDeg(double rad)
    {
      return rad * (180 / Math.PI);
    }
    #endregion

    #region Static Methods
    #region lineIntersect
    /// <summary>
    /// Calculates the point where two lines interset.
    /// </summary>
    /// <param name="start1">Start point of line 1</param>
    /// <param name="end1">End point of line 1</param>
    /// <param name="start2">Start point of line 2</param>
    /// <param name="end2">End point of line 2</param>
    /// <returns>The point where the lines interset or PointF.Empty</returns>
    public static PointF lineIntersect(PointF start1, PointF end1, PointF start2, PointF end2)
    {
      // This is the 2D cross product of the two direction vectors. Zero means the segments are
      // parallel or one of them has length zero.
      float denom = (end1.X - start1.X) * (end2.Y - start2.Y) - (end1.Y - start1.Y) * (end2.X - start2.X);

      // parallel lines
      if (denom == 0)
        return PointF.Empty;

      float numA = (start1.Y - start2.Y) * (end2.X - start2.X) - (start1.X - start2.X) * (end2.Y - start2.Y);
      // alpha is the position along segment 1 (the ball path) and beta along segment 2 (the paddle
      // edge). Both must lie in 0..1 for the segments to actually cross.
      float alpha = numA / denom;

      float numB = (start1.Y - start2.Y) * (end1.X - start1.X) - (start1.X - start2.X) * (end1.Y - start1.Y);
      float beta = numB / denom;

      // both parameters must lie on the segments
      if (alpha < 0 || alpha > 1 || beta < 0 || beta > 1)
        return PointF.Empty;

      PointF pntIntersect = new PointF();

      pntIntersect.X = start1.X + alpha * (end1.X - start1.X);
      pntIntersect.Y = start1.Y + alpha * (end1.Y - start1.Y);

      return pntIntersect;
    }
    #endregion
    #endregion
    #endregion
  }
}
