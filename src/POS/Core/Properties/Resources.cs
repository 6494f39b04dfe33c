/*
 * Reads resources embedded in this assembly under the POS.Core.Properties prefix. Every property
 * opens a fresh stream and returns a new object on each access, so callers own the Bitmaps they
 * get and should dispose them.
 */
using System.Drawing;
using System.IO;

namespace POS.Core.Properties
{
    /// <summary>
    /// 程序内嵌资源：模板数据库、广告页与错误页模板、图片
    /// </summary>
    internal class Resources
    {
        private static Stream Open(string name)
        {
            // Returns null when no resource has that name, and the callers then fail when they use
            // the stream.
            return typeof(Resources).Assembly.GetManifestResourceStream("POS.Core.Properties." + name);
        }

        private static string Text(string name)
        {
            using (var reader = new StreamReader(Open(name)))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// 模板数据库
        /// </summary>
        internal static byte[] data
        {
            get
            {
                // Copies the whole embedded database into a new array each time the property is
                // read.
                using (var stream = Open("data.db"))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }

        internal static string Advert => Text("Advert.html");

        internal static string ErrorPage => Text("ErrorPage.html");

        /// <summary>
        /// LogoImage, logo and qrcode all decode the same blank.png.
        /// </summary>
        internal static Bitmap LogoImage => new Bitmap(Open("blank.png"));

        internal static Bitmap logo => new Bitmap(Open("blank.png"));

        internal static Bitmap qrcode => new Bitmap(Open("blank.png"));
    }
}
