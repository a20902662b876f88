/*
 * Client of the OCR service (feature "OCR", setting URL). Protocol: each image is sent on its own
 * as the body of an HTTP POST to the URL, Content-Type image/png (or the configured type), header
 * X-Image-Dpi with its resolution; the answer is the recognised text as text/plain in UTF-8.
 * The resolution is the service's Image.DPI unless the user chose another one (setting OcrDpi:
 * "default" or a number); the caller renders the page at GetImageDpiScaled().
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using log4net;

namespace Client.Helpers
{
    public class OcrHelper
    {
        private readonly ILog log = LogManager.GetLogger(typeof(OcrHelper));
        private readonly string url;
        private int imageDpi;
        private string imageScale;
        private string imageType;
        private bool imageScaleChanged;

        public OcrHelper(string url, int dpi, string scale, string imageType)
        {
            this.url = url;
            this.imageDpi = dpi;
            this.imageScale = scale;
            SetImageType(imageType);
        }

        /// <summary>PNG, JPEG, TIFF, BMP or GIF; anything else is sent as PNG.</summary>
        public void SetImageType(string imageType)
        {
            this.imageType = (imageType ?? "").Trim().ToUpperInvariant();
        }

        public void SetImageDpi(int dpi)
        {
            if (dpi > 0) imageDpi = dpi;
        }

        /// <summary>"default" (the service's resolution) or a resolution in dpi.</summary>
        public void SetImageScale(string scale)
        {
            int before = GetImageDpiScaled();
            imageScale = scale;
            imageScaleChanged = GetImageDpiScaled() != before;
        }

        /// <summary>True when the last SetImageScale changed the resolution (cached OCR results are then stale).</summary>
        public bool ImageScaleCanged()
        {
            return imageScaleChanged;
        }

        public int GetImageDpiScaled()
        {
            int dpi;
            if (int.TryParse((imageScale ?? "").Trim(), out dpi) && dpi > 0)
            {
                return dpi;
            }
            return imageDpi;
        }

        /// <summary>Recognises each image; the texts come back under the images' keys, lines separated by "\n". Failed images are left out.</summary>
        public Dictionary<string, string> DoOcr(Dictionary<string, Bitmap> images)
        {
            var texts = new Dictionary<string, string>();
            if (images == null) return texts;

            foreach (KeyValuePair<string, Bitmap> image in images)
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = ContentType();
                        client.Headers["X-Image-Dpi"] = GetImageDpiScaled().ToString();
                        byte[] answer = client.UploadData(url, "POST", Encode(image.Value));
                        string[] lines = Encoding.UTF8.GetString(answer).Replace("\r", "").Split('\n');
                        texts[image.Key] = string.Join("\n", lines.Select(l => l.Trim()).Where(l => l.Length > 0));
                    }
                }
                catch (Exception ex)
                {
                    log.Error(String.Format("OCR für \"{0}\" fehlgeschlagen: {1}", image.Key, ex.Message));
                }
            }
            return texts;
        }

        /// <summary>The image on white (rendered pages may be transparent), with its resolution.</summary>
        private byte[] Encode(Bitmap image)
        {
            using (var flat = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
            using (var stream = new MemoryStream())
            {
                flat.SetResolution(GetImageDpiScaled(), GetImageDpiScaled());
                using (Graphics g = Graphics.FromImage(flat))
                {
                    g.Clear(Color.White);
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                flat.Save(stream, Format());
                return stream.ToArray();
            }
        }

        private ImageFormat Format()
        {
            switch (imageType)
            {
                case "JPG":
                case "JPEG": return ImageFormat.Jpeg;
                case "TIF":
                case "TIFF": return ImageFormat.Tiff;
                case "BMP": return ImageFormat.Bmp;
                case "GIF": return ImageFormat.Gif;
                default: return ImageFormat.Png;
            }
        }

        private string ContentType()
        {
            ImageFormat format = Format();
            if (format.Equals(ImageFormat.Jpeg)) return "image/jpeg";
            if (format.Equals(ImageFormat.Tiff)) return "image/tiff";
            if (format.Equals(ImageFormat.Bmp)) return "image/bmp";
            if (format.Equals(ImageFormat.Gif)) return "image/gif";
            return "image/png";
        }
    }
}
