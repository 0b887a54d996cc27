/*
 * Stand-in for the ThoughtWorks.QRCode encoder, which no registry here serves. It keeps the
 * members the course preview calls and hands the encoding to the QRCoder package: the text is
 * encoded as bytes at the asked error-correction level and version, drawn QRCodeScale pixels a
 * module in QRCodeForegroundColor on QRCodeBackgroundColor.
 */
using System.Drawing;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { ALPHA_NUMERIC, NUMERIC, BYTE }
        public enum ERROR_CORRECTION { L, M, Q, H }

        public ENCODE_MODE QRCodeEncodeMode { get; set; } = ENCODE_MODE.BYTE;
        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; } = ERROR_CORRECTION.M;
        public int QRCodeVersion { get; set; } = 7;
        public int QRCodeScale { get; set; } = 4;
        public Color QRCodeBackgroundColor { get; set; } = Color.White;
        public Color QRCodeForegroundColor { get; set; } = Color.Black;

        public Bitmap Encode(string content)
        {
            var level = (QRCodeGenerator.ECCLevel)System.Enum.Parse(typeof(QRCodeGenerator.ECCLevel), QRCodeErrorCorrect.ToString());
            using (var generator = new QRCodeGenerator())
            {
                var data = generator.CreateQrCode(content, level, true, false, QRCodeGenerator.EciMode.Utf8, QRCodeVersion);
                var matrix = data.ModuleMatrix;
                int size = matrix.Count;
                var image = new Bitmap(size * QRCodeScale, size * QRCodeScale);
                using (var g = Graphics.FromImage(image))
                using (var dark = new SolidBrush(QRCodeForegroundColor))
                {
                    g.Clear(QRCodeBackgroundColor);
                    for (int y = 0; y < size; y++)
                        for (int x = 0; x < size; x++)
                            if (matrix[y][x])
                                g.FillRectangle(dark, x * QRCodeScale, y * QRCodeScale, QRCodeScale, QRCodeScale);
                }
                return image;
            }
        }
    }
}
