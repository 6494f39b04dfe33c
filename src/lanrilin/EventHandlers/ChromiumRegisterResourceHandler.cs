/*
 * Builds HTML pages from resource templates with String.Format. The advert page gets a div in its
 * first slot. The error page gets the logo as Base64, a title and a message.
 */
using POS.Core.Properties;
using System;
using lanrilin.Controls;
using lanrilin.Extensions;

namespace lanrilin.EventHandlers
{
    public static class ChromiumRegisterResourceHandler
    {
        public static string GetAdvertPageHtml(string div)
        {
            try
            {
                string resourceContent = POS.Core.Properties.Resources.Advert;

                return String.Format(resourceContent, div);
            }
            catch (Exception ex)
            {
                // A failing format, such as a template whose braces don't match its slots, is
                // logged and produces an empty page.
                Log.WriterExceptionLog(ex.Message);
                return "";
            }
        }

        internal static string GetErrorPageHtml(string title, string message = "")
        {
            string baseBase64Str = POS.Core.Properties.Resources.LogoImage.ToBase64();
            return String.Format(POS.Core.Properties.Resources.ErrorPage, baseBase64Str, title, message);
        }
    }
}
