/*
 * Wraps Newtonsoft.Json to write and read objects as indented JSON with enums stored by name, to
 * and from strings or files. It also deep-copies objects by serializing and deserializing them.
 * The string and file readers return object, so callers cast the result; they return null when the
 * file is missing or the text does not parse.
 */
using System.IO;
using Newtonsoft.Json.Converters;

namespace LORNEREX.CommonHelper
{
    public class JsonHelper
    {
        public static bool SerializeToFile(object o,  string filePath)
        {
            try
            {
                string strValue = Newtonsoft.Json.JsonConvert.SerializeObject(o,
            Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonConverter[] { new StringEnumConverter() });
                if (string.IsNullOrEmpty(strValue))
                {
                    return false;
                }
                else
                {
                    // FileMode.Create replaces any existing file, so the file holds only this
                    // serialization. Any exception, including one from serialization, returns
                    // false.
                    using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        StreamWriter sw = new StreamWriter(fs);
                        sw.Write(strValue);
                        sw.Flush();
                        sw.Close();
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string Serialize(object o)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(o,
            Newtonsoft.Json.Formatting.Indented, new Newtonsoft.Json.JsonConverter[] { new StringEnumConverter() });
        }

        public static object DeserializeFromFile<T>(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            try
            {
                string strValue = File.ReadAllText(filePath);
                var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(strValue);
                // The value is returned boxed as object. JSON text null also ends as null, so null
                // does not prove the file was missing.
                return (T)obj;
            }
            catch (Exception)
            {
                return null;
            }
        }


        public static object Deserialize<T>(string strValue)
        {
            try
            {


                var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(strValue);
                return (T)obj;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The copy uses default settings without the enum converter and copies only what the JSON
        /// library serializes, by default the public members. Two references to one object become
        /// two separate copies.
        /// </summary>
        public static T DeepCopyJson<T>(T obj)
        {
            var serializedObject = Newtonsoft.Json.JsonConvert.SerializeObject(obj);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(serializedObject);
        }
    }
}
