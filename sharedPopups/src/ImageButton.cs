/*
 * A small owner-drawn button showing a centred image with a border that reacts to the mouse.
 * SetImage builds three bitmaps once from the image: a copy, a half-transparent black silhouette
 * and a greyed disabled version, and OnPaint picks one of them by the Enabled state and the hover
 * state. The mouse overrides only store flags and repaint. The button disposes the bitmaps it
 * built but never the image it was given.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed partial class ImageButton : Control
{
    private Image image;
    private Bitmap imageNormal;
    private Bitmap imageShadow;
    private Bitmap imageDisabled;
    private Color borderColor=ControlPaint.Dark(SystemColors.Control);
    private bool mouseHover;
    private bool mouseDown;

    public ImageButton()
    {
    }

    /// <summary>
    /// Sets the image, null clearing it, and makes the normal, shadow and disabled bitmaps from it.
    /// </summary>
    internal void SetImage(Image value)
    {
        DisposeBitmaps();
        image = value;
        if (image != null)
        {
            // Building the variants here keeps the per-pixel work out of painting.
            imageNormal = new Bitmap(image);
            // A dark silhouette of the image, drawn under it while the mouse hovers.
            imageShadow = new Bitmap(image.Width, image.Height);
            // Each silhouette pixel is black with half the source pixel's alpha, so fully opaque
            // pixels become 50% black and transparent ones stay transparent.
            for (int x = 0; x < image.Width; x++)
                for (int y = 0; y < image.Height; y++)
                    imageShadow.SetPixel(x, y, Color.FromArgb(imageNormal.GetPixel(x, y).A / 2, Color.Black));
            imageDisabled = new Bitmap(image.Width, image.Height);
            using (Graphics g = Graphics.FromImage(imageDisabled))
                ControlPaint.DrawImageDisabled(g, image, 0, 0, Color.Empty);
        }
        // Repaints even when the image is cleared, so the old picture disappears.
        Invalidate();
    }

    internal Image GetImage()
    {
        return image;
    }

    internal void SetBorderColor(Color value)
    {
        borderColor = value;
        Invalidate();
    }

    internal Color GetBorderColor()
    {
        return borderColor;
    }

    /// <summary>
    /// Disposes the bitmaps made from the image.
    /// </summary>
    internal void DisposeBitmaps()
    {
        if (imageNormal != null) imageNormal.Dispose();
        if (imageShadow != null) imageShadow.Dispose();
        if (imageDisabled != null) imageDisabled.Dispose();
        // The fields are cleared so a second call does not dispose the same bitmaps twice.
        imageNormal = imageShadow = imageDisabled = null;
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        mouseHover = true;
        base.OnMouseEnter(e);
        Invalidate();
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        mouseHover = false;
        base.OnMouseLeave(e);
        Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        mouseDown = true;
        base.OnMouseDown(e);
        Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        mouseDown = false;
        base.OnMouseUp(e);
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        if (GetImage() != null)
        {
            // Centres the image with integer maths: a 23-pixel button and a 16-pixel image give an
            // offset of 3.
            int imageX = (Width - GetImage().Width)/2;
            int imageY = (Height - GetImage().Height)/2;

            if (!Enabled)
            {
                e.Graphics.DrawImage(imageDisabled, imageX, imageY);
                // A disabled button shows only the greyed image, with no border, because of this
                // early return.
                return;
            }
            else
            {
                if (!mouseHover)
                    e.Graphics.DrawImage(imageNormal, imageX, imageY);
                else
                {
                    // While hovered, the silhouette one pixel down and right and the image one
                    // pixel up and left make the image look raised.
                    e.Graphics.DrawImage(imageShadow, imageX + 1, imageY + 1);
                    e.Graphics.DrawImage(GetImage(), imageX - 1, imageY - 1);
                }
            }
        }

        // The flat border in borderColor shows only when idle; pressing draws a sunken 3D edge,
        // which wins over hovering, and hovering draws a raised one.
        if (!mouseDown && !mouseHover)
        {
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, GetBorderColor(), ButtonBorderStyle.Solid);
        }
        else
        {
            if (mouseDown)
            {
                ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.SunkenInner);
            }
            else if (mouseHover)
            {
                ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.RaisedInner);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeBitmaps();
        }

        base.Dispose(disposing);
    }
}
