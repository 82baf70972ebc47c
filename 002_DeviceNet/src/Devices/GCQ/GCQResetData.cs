/*
 * Stores one boolean flag and saves or loads it as a one-property JSON object. Unlike the other
 * readers, ReadJSON skips unknown properties with reader.Skip instead of throwing.
 */
using System;
using System.IO;

using Newtonsoft.Json;

namespace DeviceNet.Devices.GCQ
{
    public class GCQResetData
    {
        public Boolean IsClubEnabled { get; set; }

        public GCQResetData()
        {
        }

        public static GCQResetData Open(String filename)
            => Open(File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read));

        public static GCQResetData Open(Stream stream)
        {
            GCQResetData resp = new GCQResetData();
            using (JsonTextReader reader = new JsonTextReader(new StreamReader(stream)))
                resp.ReadJSON(reader);

            return resp;
        }

        public void ReadJSON(JsonTextReader reader)
        {
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject)
                    break;

                if (reader.TokenType != JsonToken.PropertyName)
                    continue;

                String propertyName = (String)reader.Value;

                if (propertyName == "isClubEnabled")
                {
                    reader.Read();
                    // The value is unboxed as Boolean, so a string or number token throws
                    // InvalidCastException and a null throws NullReferenceException.
                    IsClubEnabled = (Boolean)reader.Value;
                }
                else
                    reader.Skip();
            }
        }

        public void Save(String filename)
            => Save(File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.Read));

        public void Save(Stream stream)
        {
            using (JsonTextWriter writer = new JsonTextWriter(new StreamWriter(stream)))
            {
                writer.Formatting = Formatting.Indented;

                WriteJSON(writer);
                // Flushing pushes the JSON into the stream so that Length counts it; Length also
                // needs a stream that supports seeking.
                writer.Flush();

                // When the length plus 12 is a multiple of 64, one zero byte is appended. For
                // example, a 52-byte output becomes 53 bytes. Any other length is left as is.
                if ((stream.Length + 12) % 64 == 0)
                    stream.WriteByte(Byte.MinValue);
            }
        }

        public void WriteJSON(JsonTextWriter writer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("isClubEnabled");
            writer.WriteValue(IsClubEnabled);

            writer.WriteEndObject();
        }
    }
}
