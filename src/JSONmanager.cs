/*
 * Serializes any object to JSON and writes it to a file, replacing existing contents.
 */
using System.IO;
using Newtonsoft.Json;

namespace WRA
{
    public class JSONManager
    {
        public static bool Save(string filePath, object obj)
		{
			JsonSerializerSettings settings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

			using(FileStream fs = File.Open(filePath, FileMode.Create))
			{
                using (StreamWriter sr = new StreamWriter(fs))
                {
					sr.Write(JsonConvert.SerializeObject(obj, settings));
                }
			}

			// Reaching here means the write succeeded; errors throw instead of returning false.
			return true;
		}
    }
}
