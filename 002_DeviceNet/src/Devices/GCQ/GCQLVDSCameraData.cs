/*
 * Holds a camera ID and a list of integer delay-tap mask values for one LVDS camera, stored as a
 * JSON object with "CameraID" and "DelayTapMask" properties. GCQAncillaryCalData reads and writes
 * these objects as array elements. Open and Save offer the same format on a file or a stream.
 */
using CommonNet.Math;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace DeviceNet.Devices.GCQ
{
    public class GCQLVDSCameraData
    {
        public string CameraID { get; set; }
        public List<int> DelayTapMask { get; private set; }

        public GCQLVDSCameraData()
        {
            DelayTapMask = new List<int>();
        }

        public static GCQLVDSCameraData Open(string filename)
        {
            return Open(File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        public static GCQLVDSCameraData Open(Stream stream)
        {
            GCQLVDSCameraData data = new GCQLVDSCameraData();

            using (JsonTextReader reader = new JsonTextReader(new StreamReader(stream)))
            {
                data.ReadJSON(reader);
            }

            return data;
        }

        public void ReadJSON(JsonTextReader reader)
        {
            // Clearing first makes a second read replace the list. An object without DelayTapMask
            // leaves the list empty, while CameraID keeps its previous value when absent.
            DelayTapMask.Clear();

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
                                CameraID = (string)reader.Value;
                            }
                            break;

                        case "DelayTapMask":
                            {
                                reader.Read();
                                if (reader.TokenType != JsonToken.StartArray)
                                    throw new JsonReaderException("DelayTapMask expected to be a JSON array!");

                                while (reader.Read())
                                {
                                    if (reader.TokenType == JsonToken.EndArray)
                                        break;

                                    // Json.NET boxes integers as long, so each value is unboxed as
                                    // long before it is narrowed to int; a fractional or string
                                    // element throws InvalidCastException. The array [1, 3, 7]
                                    // gives three entries in that order.
                                    DelayTapMask.Add((int)(long)reader.Value);
                                }
                            }
                            break;

                        default:
                            // Any property other than the two above stops the read with an
                            // exception.
                            throw new JsonReaderException("Invalid property name: " + reader.Value);
                    }
                }
            }
        }

        public void Save(string filename)
        {
            // FileMode.Create truncates an existing file before writing.
            Save(File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.Read));
        }

        public void Save(Stream stream)
        {
            using (var writer = new JsonTextWriter(new StreamWriter(stream)) { Formatting = Formatting.Indented })
            {
                WriteJSON(writer);
            }
        }

        /// <summary>
        /// The array is written even when empty, because ReadJSON throws when DelayTapMask is not
        /// an array.
        /// </summary>
        public void WriteJSON(JsonTextWriter writer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("CameraID");
            writer.WriteValue(CameraID);

            writer.WritePropertyName("DelayTapMask");
            writer.WriteStartArray();
            foreach (int value in DelayTapMask)
            {
                writer.WriteValue(value);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }
    }
}
