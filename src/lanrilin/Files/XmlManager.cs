/*
 * Saves objects to XML files and reads them back with XmlSerializer. The file is closed whether or
 * not the work succeeds, and any error goes on to the caller.
 */
using System;
using System.IO;
using System.Xml.Serialization;
namespace lanrilin.Files
{
    public class XmlManager
    {
        public static void SaveFile(object obj, string filename)
        {
            FileStream stream = null;
            try
            {
                // FileMode.Create replaces an existing file, and FileShare.ReadWrite lets other
                // handles open it in the meantime.
                stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                // The serializer uses the object's runtime type, so a derived object is written
                // with its own members and must be loaded with that same type.
                var x = new XmlSerializer(obj.GetType());
                x.Serialize(stream, obj);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if(stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// The caller casts the result. The type passed in must match the root element that
        /// SaveFile wrote.
        /// </summary>
        public static object Load(Type type, String filename)
        {
            FileStream stream = null;
            try
            {
                stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                return new XmlSerializer(type).Deserialize(stream);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if(stream != null)
                {
                    stream.Close();
                }
            }
        }
        /// <summary>
        /// Typed form of Load that casts the deserialized result to T.
        /// </summary>
        public static T Load<T>(string fileName) where T : new()
        {
            FileStream stream = null;
            try
            {
                stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }
    }
}
