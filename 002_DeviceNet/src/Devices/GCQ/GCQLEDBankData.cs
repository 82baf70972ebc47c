/*
 * Holds a camera ID and a drive current for one LED bank. It moves them to and from a two-property
 * JSON object through Json.NET, with file and stream overloads of Open and Save. An unknown
 * property makes ReadJSON throw.
 */
using CommonNet.Math;
using Newtonsoft.Json;
using System.IO;

namespace DeviceNet.Devices.GCQ
{
    public class GCQLEDBankData
    {
        public string CameraID { get; set; }
        public double Current { get; set; }

        /// <summary>
        /// CameraID stays null and Current stays zero until ReadJSON or the setters fill them.
        /// </summary>
        public GCQLEDBankData()
        {
        }

        public static GCQLEDBankData Open(string filename)
        {
            return Open(File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        public static GCQLEDBankData Open(Stream stream)
        {
            GCQLEDBankData data = new GCQLEDBankData();

            using (JsonTextReader reader = new JsonTextReader(new StreamReader(stream)))
            {
                data.ReadJSON(reader);
            }

            return data;
        }

        public void ReadJSON(JsonTextReader reader)
        {
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject)
                    break;
                else if (reader.TokenType == JsonToken.PropertyName)
                {
                    switch ((string)reader.Value)
                    {
                        case "CameraID":
                            {
                                reader.Read();
                                // A JSON null leaves CameraID null; a non-string token such as a
                                // number throws on the cast.
                                CameraID = (string)reader.Value;

                                break;
                            }

                        // ReadAsDouble advances the reader itself, so no separate Read comes
                        // before it; a JSON null makes .Value throw InvalidOperationException.
                        case "Current":
                            {
                                // ReadAsDouble also takes an integer value, which Json.NET
                                // parses as long.
                                Current = reader.ReadAsDouble().Value;
                                break;
                            }

                        default:
                            throw new JsonReaderException("Invalid property name: " + reader.Value);
                    }
                }
            }
        }

        public void Save(string filename)
        {
            Save(File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.Read));
        }

        public void Save(Stream stream)
        {
            using (var writer = new JsonTextWriter(new StreamWriter(stream)) { Formatting = Formatting.Indented })
            {
                WriteJSON(writer);
            }
        }

        public void WriteJSON(JsonTextWriter writer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("CameraID");
            // A null CameraID is written as JSON null and reads back as null.
            writer.WriteValue(CameraID);

            writer.WritePropertyName("Current");
            // WriteRawValue emits the string as is, unquoted and unchecked, so it must already be
            // valid JSON number text for ReadAsDouble to read back.
            writer.WriteRawValue(Current.ToRoundTripString());

            writer.WriteEndObject();
        }
    }
}
