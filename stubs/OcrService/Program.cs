/*
 * Stands in for the outside OCR server that the client's feature "OCR" points to (feature setting
 * URL), speaking the protocol of Client.Helpers.OcrHelper: POST an image (PNG, JPEG, TIFF, BMP or
 * GIF) as the request body, optional header X-Image-Dpi with its resolution; the answer is the
 * recognised text as text/plain in UTF-8 (status 500 with the error text when recognition fails).
 * Text is recognised by Debian's tesseract command
 * (packages tesseract-ocr, tesseract-ocr-deu, tesseract-ocr-eng).
 *
 *   mono OcrService.exe [prefix] [languages]     defaults: http://localhost:8089/ocr/ deu+eng
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace OcrService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8089/ocr/";
            string languages = args.Length > 1 ? args[1] : "deu+eng";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("OCR service listening on " + prefix + " (tesseract -l " + languages + ")");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Answer(context, languages));
            }
        }

        private static void Answer(HttpListenerContext context, string languages)
        {
            int status = 200;
            string text;
            try
            {
                int dpi;
                int.TryParse(context.Request.Headers["X-Image-Dpi"], out dpi);
                text = Recognise(context.Request.InputStream, dpi, languages, out bool ok);
                if (!ok) status = 500;
            }
            catch (Exception ex)
            {
                status = 500;
                text = ex.Message;
            }
            Console.WriteLine("{0:HH:mm:ss} {1} {2}: {3} characters", DateTime.Now, context.Request.HttpMethod, status, text.Length);
            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string Recognise(Stream image, int dpi, string languages, out bool ok)
        {
            string file = Path.GetTempFileName();
            try
            {
                using (FileStream stream = File.Create(file))
                {
                    image.CopyTo(stream);
                }
                var start = new ProcessStartInfo("tesseract", "\"" + file + "\" stdout -l " + languages + (dpi > 0 ? " --dpi " + dpi : ""))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8
                };
                using (Process process = Process.Start(start))
                {
                    string text = process.StandardOutput.ReadToEnd();
                    string errors = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    ok = process.ExitCode == 0;
                    return ok ? text : errors;
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
