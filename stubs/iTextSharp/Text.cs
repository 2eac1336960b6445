// Stand-in for iTextSharp 5, namespace iTextSharp.text: the members PdfUtil calls. Each class holds
// the matching object of iTextSharp.LGPLv2.Core (alias lgpl) in Inner and hands the call on to it.
extern alias lgpl;

using Lgpl = lgpl::iTextSharp.text;

namespace iTextSharp.text
{
    public class Document
    {
        internal readonly Lgpl.Document Inner = new Lgpl.Document();

        public void Open()
        {
            Inner.Open();
        }

        public bool NewPage()
        {
            return Inner.NewPage();
        }

        public void Close()
        {
            Inner.Close();
        }
    }

    public class Rectangle
    {
        internal readonly Lgpl.Rectangle Inner;

        public Rectangle(float llx, float lly, float urx, float ury)
        {
            Inner = new Lgpl.Rectangle(llx, lly, urx, ury);
        }

        public float Left
        {
            get { return Inner.Left; }
        }

        public float Right
        {
            get { return Inner.Right; }
        }

        public float Top
        {
            get { return Inner.Top; }
        }

        public float Bottom
        {
            get { return Inner.Bottom; }
        }

        public float Width
        {
            get { return Inner.Width; }
        }

        public float Height
        {
            get { return Inner.Height; }
        }
    }

    public class Image
    {
        internal readonly Lgpl.Image Inner;

        private Image(Lgpl.Image inner)
        {
            Inner = inner;
        }

        public static Image GetInstance(string filename)
        {
            return new Image(Lgpl.Image.GetInstance(filename));
        }

        public void ScaleToFit(float fitWidth, float fitHeight)
        {
            Inner.ScaleToFit(fitWidth, fitHeight);
        }

        public void SetAbsolutePosition(float absoluteX, float absoluteY)
        {
            Inner.SetAbsolutePosition(absoluteX, absoluteY);
        }
    }

    /// <summary>
    /// iTextSharp 5's colour names; the port calls them Black, Red and Blue.
    /// </summary>
    public class BaseColor
    {
        public static readonly BaseColor BLACK = new BaseColor(Lgpl.BaseColor.Black);
        public static readonly BaseColor RED = new BaseColor(Lgpl.BaseColor.Red);
        public static readonly BaseColor BLUE = new BaseColor(Lgpl.BaseColor.Blue);

        internal readonly Lgpl.BaseColor Inner;

        private BaseColor(Lgpl.BaseColor inner)
        {
            Inner = inner;
        }

        public BaseColor(int red, int green, int blue)
        {
            Inner = new Lgpl.BaseColor(red, green, blue);
        }
    }

    public class Font
    {
        public const int NORMAL = Lgpl.Font.NORMAL;

        internal readonly Lgpl.Font Inner;

        public Font(pdf.BaseFont bf, float size, int style, BaseColor color)
        {
            // A null color throws a NullReferenceException here when color.Inner is read, unlike
            // iTextSharp 5, whose Font accepts a null color and keeps no color of its own.
            Inner = new Lgpl.Font(bf.Inner, size, style, color.Inner);
        }
    }

    public class Paragraph
    {
        internal readonly Lgpl.Paragraph Inner;

        public Paragraph(string str, Font font)
        {
            Inner = new Lgpl.Paragraph(str, font.Inner);
        }
    }

    public static class Element
    {
        public const int ALIGN_LEFT = Lgpl.Element.ALIGN_LEFT;
        public const int ALIGN_CENTER = Lgpl.Element.ALIGN_CENTER;
        public const int ALIGN_MIDDLE = Lgpl.Element.ALIGN_MIDDLE;
    }
}
