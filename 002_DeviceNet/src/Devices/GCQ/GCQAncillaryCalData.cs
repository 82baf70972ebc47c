/*
 * Holds two lists of calibration records, rails and LVDS cameras, and moves them to and from a
 * JSON object with "Rail" and "LVDSCamera" array properties. Open and Save wrap a file or stream
 * in a Json.NET reader or writer. ReadJSON walks the tokens and hands each array element to that
 * element type's own ReadJSON, and WriteJSON gives each element to its own WriteJSON. Reading
 * again replaces both lists.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace DeviceNet.Devices.GCQ
{
    public class GCQAncillaryCalData
    {
        public List<GCQRailData> Rails { get; private set; }
        public List<GCQLVDSCameraData> LVDSCameras { get; private set; }

        public GCQAncillaryCalData()
        {
            Rails = new List<GCQRailData>();
            LVDSCameras = new List<GCQLVDSCameraData>();
        }

        public static GCQAncillaryCalData Open(string filename)
        {
            // The file stream is handed to the reader, and by Json.NET's default, disposing the
            // reader closes it.
            return Open(File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        public static GCQAncillaryCalData Open(Stream stream)
        {
            GCQAncillaryCalData data = new GCQAncillaryCalData();

            using (JsonTextReader reader = new JsonTextReader(new StreamReader(stream)))
            {
                data.ReadJSON(reader);
            }

            return data;
        }

        /// <summary>
        /// Expects the reader to be before or on the object's StartObject, which the loop ignores.
        /// It stops at the first EndObject it sees, which is this object's own because nested
        /// objects are consumed by the element readers. A missing property leaves its list empty,
        /// and an empty array adds nothing.
        /// </summary>
        public void ReadJSON(JsonTextReader reader)
        {
            Rails.Clear();
            LVDSCameras.Clear();

            while (reader.Read())
            {
                if(reader.TokenType == JsonToken.EndObject)
                    break;
                else if (reader.TokenType == JsonToken.PropertyName)
                {
                    switch ((string)reader.Value)
                    {
                        case "Rail":
                            {
                                // Moves from the property name to its value, which must open an
                                // array.
                                reader.Read();
                                if (reader.TokenType != JsonToken.StartArray)
                                    throw new JsonReaderException("Rail expected to be a JSON array!");

                                while (reader.Read())
                                {
                                    if (reader.TokenType == JsonToken.EndArray)
                                        break;

                                    // Each element's ReadJSON gets the reader on the element's
                                    // first token and must consume the whole element, or this loop
                                    // would misread the tokens that follow.
                                    GCQRailData item = new GCQRailData();
                                    item.ReadJSON(reader);
                                    Rails.Add(item);
                                }
                            }
                            break;

                        case "LVDSCamera":
                            {
                                reader.Read();
                                if (reader.TokenType != JsonToken.StartArray)
                                    throw new JsonReaderException("LVDSCamera expected to be a JSON array!");

                                while (reader.Read())
                                {
                                    if (reader.TokenType == JsonToken.EndArray)
                                        break;

                                    GCQLVDSCameraData item = new GCQLVDSCameraData();
                                    item.ReadJSON(reader);
                                    LVDSCameras.Add(item);
                                }
                            }
                            break;

                        default:
                            // Unlike GCQEEPROMData, an unknown property here is fatal rather than
                            // skipped.
                            throw new JsonReaderException("Invalid property name: " + reader.Value);
                    }
                }
            }
        }

        public void Save(string filename)
        {
            // FileMode.Create truncates an existing file, so a shorter save leaves no stale bytes
            // behind.
            Save(File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.Read));
        }

        public void Save(Stream stream)
        {
            using (var writer = new JsonTextWriter(new StreamWriter(stream)) { Formatting = Formatting.Indented })
            {
                WriteJSON(writer);
            }
        }

        void WriteJSON(JsonTextWriter writer)
        {
            // Both arrays are written even when empty, so the StartArray checks in ReadJSON hold
            // on a round trip.
            writer.WriteStartObject();

            writer.WritePropertyName("Rail");
            {
                writer.WriteStartArray();
                foreach (var item in Rails)
                {
                    item.WriteJSON(writer);
                }
                writer.WriteEndArray();
            }

            writer.WritePropertyName("LVDSCamera");
            {
                writer.WriteStartArray();
                foreach (var item in LVDSCameras)
                {
                    item.WriteJSON(writer);
                }
                writer.WriteEndArray();
            }

            writer.WriteEndObject();
        }
    }
}
