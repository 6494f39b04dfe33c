/*
 * Converts between images and Base64 text: a Bitmap or an image file becomes Base64, and Base64
 * becomes a Bitmap again.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace lanrilin.Extensions
{
    public static class BitmapExtension
    {
        public static string ToBase64(this Bitmap bitmap)
        {
            using (MemoryStream m = new MemoryStream())
            {
                // MemoryBmp marks a bitmap built in memory with no file format, and such a bitmap
                // is saved as PNG; other bitmaps keep their own format.
                bitmap.Save(m, bitmap.RawFormat.Equals(ImageFormat.MemoryBmp) ? ImageFormat.Png : bitmap.RawFormat);
                byte[] imageBytes = new byte[m.Length];
                m.Position = 0;
                m.Read(imageBytes, 0, (int)m.Length);
                m.Close();
                return Convert.ToBase64String(imageBytes);
            }
        }

        public static string FileToBase64String(string filepath)
        {
            FileStream fsForRead = new FileStream(filepath, FileMode.Open);
            string strbase64 = "";
            try
            {
                fsForRead.Seek(0, SeekOrigin.Begin);
                byte[] bs = new byte[fsForRead.Length];
                int length = Convert.ToInt32(fsForRead.Length);
                fsForRead.Read(bs, 0, length);
                strbase64 = Convert.ToBase64String(bs);
                // The data-URL prefix says PNG whatever format the file actually holds.
                return "data:image/png;base64," + strbase64;
            }
            catch (Exception ex)
            {
                // On failure the message goes to the console, which then waits for a line of
                // input. strbase64 is returned, and it is empty unless encoding had already
                // finished. The file is opened before try, so a missing file throws to the caller.
                Console.Write(ex.Message);
                Console.ReadLine();
                return strbase64;
            }
            finally
            {
                fsForRead.Close();
            }
        }

        public static Bitmap Base64StringToImage(this string strbase64)
        {
            try
            {
                byte[] arr = Convert.FromBase64String(strbase64);
                MemoryStream ms = new MemoryStream(arr);
                Bitmap bmp;
                // GDI+ needs a Bitmap's source stream to stay open for the Bitmap's lifetime, so
                // the image is copied into a new Bitmap before the stream closes. Bad Base64 or
                // image data gives null.
                using (var image = new Bitmap(ms)) bmp = new Bitmap(image);
                ms.Close();
                ms.Dispose();
                return bmp;
            }
            catch
            {
                return null;
            }
        }
    }
}
