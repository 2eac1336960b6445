// Stand-in for iTextSharp 5, namespace iTextSharp.text.pdf: the members PdfUtil calls. Each class holds
// the matching object of iTextSharp.LGPLv2.Core (alias lgpl) in Inner and hands the call on to it.
extern alias lgpl;

using System.Collections.Generic;
using System.IO;
using LgplPdf = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    public class BaseFont
    {
        public const string IDENTITY_H = LgplPdf.BaseFont.IDENTITY_H;
        public const bool NOT_EMBEDDED = LgplPdf.BaseFont.NOT_EMBEDDED;

        internal readonly LgplPdf.BaseFont Inner;

        private BaseFont(LgplPdf.BaseFont inner)
        {
            Inner = inner;
        }

        public static BaseFont CreateFont()
        {
            return new BaseFont(LgplPdf.BaseFont.CreateFont());
        }

        public static BaseFont CreateFont(string name, string encoding, bool embedded)
        {
            return new BaseFont(LgplPdf.BaseFont.CreateFont(name, encoding, embedded));
        }
    }

    public class PdfReader
    {
        internal readonly LgplPdf.PdfReader Inner;

        public PdfReader(string filename)
        {
            Inner = new LgplPdf.PdfReader(filename);
        }

        public PdfReader(byte[] pdfIn)
        {
            Inner = new LgplPdf.PdfReader(pdfIn);
        }
    }

    public class PdfContentByte
    {
        internal readonly LgplPdf.PdfContentByte Inner;

        internal PdfContentByte(LgplPdf.PdfContentByte inner)
        {
            Inner = inner;
        }

        public void AddImage(Image image)
        {
            Inner.AddImage(image.Inner);
        }
    }

    public class PdfStamper
    {
        internal readonly LgplPdf.PdfStamper Inner;

        public PdfStamper(PdfReader reader, Stream os)
        {
            Inner = new LgplPdf.PdfStamper(reader.Inner, os);
            AcroFields = new AcroFields(Inner.AcroFields);
        }

        public AcroFields AcroFields { get; }

        public bool FormFlattening
        {
            set { Inner.FormFlattening = value; }
        }

        public PdfContentByte GetOverContent(int pageNum)
        {
            return new PdfContentByte(Inner.GetOverContent(pageNum));
        }

        public void Close()
        {
            Inner.Close();
        }
    }

    public class AcroFields
    {
        internal readonly LgplPdf.AcroFields Inner;

        internal AcroFields(LgplPdf.AcroFields inner)
        {
            Inner = inner;
        }

        public class FieldPosition
        {
            public int page;
            public Rectangle position;
        }

        public void AddSubstitutionFont(BaseFont font)
        {
            Inner.AddSubstitutionFont(font.Inner);
        }

        public bool SetField(string name, string value)
        {
            return Inner.SetField(name, value);
        }

        /// <summary>
        /// The port gives five floats a widget (page, llx, lly, urx, ury); null when the field is missing.
        /// </summary>
        public IList<FieldPosition> GetFieldPositions(string name)
        {
            float[] values = Inner.GetFieldPositions(name);
            if (values == null)
            {
                return null;
            }

            var positions = new List<FieldPosition>();
            for (int i = 0; i + 4 < values.Length; i += 5)
            {
                positions.Add(new FieldPosition
                {
                    page = (int)values[i],
                    position = new Rectangle(values[i + 1], values[i + 2], values[i + 3], values[i + 4])
                });
            }

            return positions;
        }
    }

    public class PdfCopy
    {
        internal readonly LgplPdf.PdfCopy Inner;

        public PdfCopy(Document document, Stream os)
        {
            Inner = new LgplPdf.PdfCopy(document.Inner, os);
        }

        /// <summary>
        /// The port has no AddDocument: every page of the reader is imported in turn. The port would name
        /// the reader's AcroForm in the merged catalog without copying it; the pages come flattened, so
        /// it is dropped from the reader first.
        /// </summary>
        public void AddDocument(PdfReader reader)
        {
            // Unlike iTextSharp 5, whose AddDocument leaves the reader's catalog as it is, this
            // changes the reader passed in: the reader has no AcroForm afterwards, so a later use
            // of the same reader sees no form.
            reader.Inner.Catalog.Remove(LgplPdf.PdfName.Acroform);
            for (int i = 1; i <= reader.Inner.NumberOfPages; i++)
            {
                Inner.AddPage(Inner.GetImportedPage(reader.Inner, i));
            }
        }
    }

    public class PdfPCell
    {
        internal readonly LgplPdf.PdfPCell Inner;

        public PdfPCell()
        {
            Inner = new LgplPdf.PdfPCell();
        }

        public PdfPCell(Paragraph phrase)
        {
            Inner = new LgplPdf.PdfPCell(phrase.Inner);
        }

        public float BorderWidth
        {
            set { Inner.BorderWidth = value; }
        }

        public int VerticalAlignment
        {
            set { Inner.VerticalAlignment = value; }
        }

        public int HorizontalAlignment
        {
            set { Inner.HorizontalAlignment = value; }
        }

        public float Padding
        {
            set { Inner.Padding = value; }
        }

        public void SetLeading(float fixedLeading, float multipliedLeading)
        {
            Inner.SetLeading(fixedLeading, multipliedLeading);
        }

        /// <summary>
        /// Only a table can be added here; iTextSharp 5's AddElement takes any element.
        /// </summary>
        public void AddElement(PdfPTable element)
        {
            Inner.AddElement(element.Inner);
        }
    }

    public class PdfPTable
    {
        internal readonly LgplPdf.PdfPTable Inner;

        public PdfPTable(int numColumns)
        {
            Inner = new LgplPdf.PdfPTable(numColumns);
        }

        public bool LockedWidth
        {
            set { Inner.LockedWidth = value; }
        }

        public bool KeepTogether
        {
            set { Inner.KeepTogether = value; }
        }

        public bool SplitLate
        {
            set { Inner.SplitLate = value; }
        }

        public bool SplitRows
        {
            set { Inner.SplitRows = value; }
        }

        public int HorizontalAlignment
        {
            set { Inner.HorizontalAlignment = value; }
        }

        public float TotalWidth
        {
            set { Inner.TotalWidth = value; }
        }

        public float SpacingBefore
        {
            set { Inner.SpacingBefore = value; }
        }

        public float SpacingAfter
        {
            set { Inner.SpacingAfter = value; }
        }

        public void SetTotalWidth(float[] columnWidth)
        {
            Inner.SetTotalWidth(columnWidth);
        }

        public void SetWidths(float[] relativeWidths)
        {
            Inner.SetWidths(relativeWidths);
        }

        public void AddCell(PdfPCell cell)
        {
            Inner.AddCell(cell.Inner);
        }

        public float WriteSelectedRows(int rowStart, int rowEnd, float xPos, float yPos, PdfContentByte canvas)
        {
            return Inner.WriteSelectedRows(rowStart, rowEnd, xPos, yPos, canvas.Inner);
        }
    }

    public class ColumnText
    {
        internal readonly LgplPdf.ColumnText Inner;

        public ColumnText(PdfContentByte canvas)
        {
            Inner = new LgplPdf.ColumnText(canvas.Inner);
        }

        /// <summary>
        /// The port takes the rectangle's corners as four floats.
        /// </summary>
        public void SetSimpleColumn(Rectangle rect)
        {
            Inner.SetSimpleColumn(rect.Left, rect.Bottom, rect.Right, rect.Top);
        }

        /// <summary>
        /// Only a Paragraph can be added here; iTextSharp 5's AddElement takes any element.
        /// </summary>
        public void AddElement(Paragraph element)
        {
            Inner.AddElement(element.Inner);
        }

        public int Go()
        {
            return Inner.Go();
        }
    }
}
