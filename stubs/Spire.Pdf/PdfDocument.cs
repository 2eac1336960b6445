// Stand-in for Spire.PDF's PdfDocument. A printer is a device, so Print puts the loaded document, as it is,
// into a spool folder where a run can see the job: the folder named by the environment variable
// PRINTER_SPOOL, or the system temp folder + "spool" when it is not set.
using System;
using System.IO;

namespace Spire.Pdf
{
    public class PdfDocument
    {
        private string _FileName;
        private byte[] _Data;

        public void LoadFromFile(string filename)
        {
            _Data = File.ReadAllBytes(filename);
            _FileName = Path.GetFileName(filename.Replace('\\', '/'));
        }

        public void Print()
        {
            string spool = Environment.GetEnvironmentVariable("PRINTER_SPOOL");
            if (string.IsNullOrEmpty(spool))
            {
                spool = Path.Combine(Path.GetTempPath(), "spool");
            }

            Directory.CreateDirectory(spool);
            File.WriteAllBytes(Path.Combine(spool, _FileName), _Data);
        }
    }
}
