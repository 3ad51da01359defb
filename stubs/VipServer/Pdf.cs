// Stands in for the Sage 300 People self-service API: writes a plain one-page PDF of text lines (payslips).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace VipServer
{
    public static class Pdf
    {
        /// <summary>A one-page A4 PDF 1.4 with the lines in 10 pt Courier, with a correct cross-reference table.</summary>
        public static byte[] Build(IEnumerable<string> lines)
        {
            var text = new StringBuilder("BT /F1 10 Tf 14 TL 50 790 Td\n");
            foreach (var line in lines)
                text.Append('(').Append(Escape(line)).Append(") Tj T*\n");
            text.Append("ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>",
                $"<< /Length {text.Length} >>\nstream\n{text}\nendstream"
            };

            var output = new MemoryStream();
            void Write(string s) { var bytes = Encoding.ASCII.GetBytes(s); output.Write(bytes, 0, bytes.Length); }
            Write("%PDF-1.4\n");
            var offsets = new List<long>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(output.Position);
                Write($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = output.Position;
            Write($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                Write($"{offset:D10} 00000 n \n");
            Write($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return output.ToArray();
        }

        private static string Escape(string line) =>
            new string(line.Select(c => c < 32 || c > 126 ? '?' : c).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
    }
}
