using System;
using System.Windows.Forms;


namespace SeldaVik.Graphics.Direct3D11.Desktop
{
  /// <summary>
  /// A <see cref="Form"/> that hosts an SeldaVik <see cref="RenderWindow"/>.
  /// </summary>
  /// <see cref="RenderWindow"/>
  /// <see cref="RenderOutput"/>
  public class RenderWindowForm : Form
  {
    private const int NoRedirect = 0x00200000;


    private SeldaVik.Core.INamed source;


    /// <summary>
    /// Automatically hide the window when focus lost
    /// </summary>
    public bool HideWhenFocusLost;


    /// <summary>
    /// Should the window exit application when closed
    /// </summary>
    public bool ExitOnClose { get; set; }


    /// <summary>
    /// The windows is not destroyed but hidden when 
    /// closed
    /// </summary>
    public bool HideOnClose = true;


    /// <summary>
    /// The composition mode of the window 
    /// </summary>
    public readonly WindowCompositionMode CompositionMode;



    public RenderWindowForm
      (
        SeldaVik.Core.INamed source,
        WindowCompositionMode compositionMode
      )
    {
      this.source = source;
      CompositionMode = compositionMode;
    }





    /// <summary>
    /// ExitOnClose takes precedence over HideOnClose.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
      base.OnFormClosing(e);


      if (ExitOnClose)
      {
        Application.Exit();
        return;
      }


      // Only user closes are turned into a hide; closes from the system or the application still
      // destroy the form.
      if (e.CloseReason == CloseReason.UserClosing && HideOnClose)
      {
        e.Cancel = true;
        Hide();
      }
    }



    protected override void OnLostFocus(EventArgs e)
    {
      base.OnLostFocus(e);

      if (HideWhenFocusLost)
      {
        Hide();
      }
    }



    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }



    protected override CreateParams CreateParams
    {
      get
      {
        var cp = base.CreateParams;

        if (CompositionMode != WindowCompositionMode.Disabled)
        {
          // Replaces, rather than adds to, the base extended styles, leaving NoRedirect as the
          // only one.
          cp.ExStyle = NoRedirect;
        }

        return cp;
      }
    }
  }
}
