/*
 * Thin wrappers over LitJson's JsonMapper that turn objects and lists into JSON text and read them
 * back into typed objects or lists.
 */
using LitJson;
using System.Text;

namespace MMLib
{
    public class JsonHelper
    {

        public static string Serialize(object obj)
        {
            return JsonMapper.ToJson(obj);
        }

        /// <summary>
        /// Builds the array text by hand so that every element goes through the prettyPrint
        /// overload. Commas go between elements only, and an empty list gives "[]".
        /// </summary>
        public static string ClassesToJson<T>(System.Collections.Generic.List<T> objList, bool prettyPrint) where T : class
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < objList.Count; i++)
            {
                sb.Append(Serialize(objList[i], prettyPrint));
                if (i != objList.Count - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append("]");
            return sb.ToString();
        }

        public static T Deserialize<T>(string json) where T : class
        {
            return JsonMapper.ToObject<T>(json);
        }

        public static System.Collections.Generic.List<T> LocalJsonToClasses<T>(string json) where T : class
        {
            return JsonMapper.ToObject<System.Collections.Generic.List<T>>(json);
        }

        /// <summary>
        /// A JsonWriter is used here instead of plain ToJson so that PrettyPrint can be set; the
        /// text is read back with ToString.
        /// </summary>
        public static string Serialize(object obj, bool prettyPrint)
        {
            JsonWriter jw = new JsonWriter();
            jw.PrettyPrint = prettyPrint;
            JsonMapper.ToJson(obj, jw);

            return jw.ToString();
        }
    }
}
