/*
 * Describes one power rail by ID and voltage, together with its list of LED banks, and reads and
 * writes it as JSON. ReadJSON replaces the bank list and hands each array element to a new
 * GCQLEDBankData. WriteJSON nests each bank's own output inside the LEDBank array. Both work on a
 * reader or writer they are given and set no formatting themselves, which is why Save sets
 * indentation before calling WriteJSON.
 */
using System;
using System.Collections.Generic;

using System.IO;

using CommonNet.Math;

using Newtonsoft.Json;

namespace DeviceNet.Devices.GCQ
{
    public class GCQRailData
    {
        public String ID { get; set; }

        public Double Voltage { get; set; }

        public List<GCQLEDBankData> LEDBanks { get; private set; }

        public GCQRailData()
        {
            LEDBanks = new List<GCQLEDBankData>();
        }

        public static GCQRailData Open(String filename)
            => Open(File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read));

        public static GCQRailData Open(Stream stream)
        {
            GCQRailData resp = new GCQRailData();
            using (JsonTextReader reader = new JsonTextReader(new StreamReader(stream)))
                resp.ReadJSON(reader);

            return resp;
        }

        public void ReadJSON(JsonTextReader reader)
        {
            // Clearing first means that reading into an existing instance replaces its banks
            // instead of adding to them.
            LEDBanks.Clear();

            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject)
                    break;

                if (reader.TokenType != JsonToken.PropertyName)
                    continue;

                String propertyName = (String)reader.Value;

                switch (propertyName)
                {
                    case "RailID":
                        reader.Read(); ID = (String)reader.Value;
                        break;
                    case "Voltage":
                        // ReadAsDouble also takes a whole number such as 5, which Json.NET parses
                        // as an integer.
                        Voltage = reader.ReadAsDouble().Value;
                        break;
                    case "LEDBank":
                        if (!reader.Read() || reader.TokenType != JsonToken.StartArray)
                            throw new JsonReaderException("LEDBank expected to be a JSON array!");

                        // The reader sits on each element's first token when bank.ReadJSON takes
                        // over. This loop resumes at whatever token that call leaves behind, so
                        // the bank reader decides how much of the element it consumes.
                        while (reader.Read())
                        {
                            if (reader.TokenType == JsonToken.EndArray)
                                break;

                            GCQLEDBankData bank = new GCQLEDBankData();
                            bank.ReadJSON(reader);

                            LEDBanks.Add(bank);
                        }

                        break;
                    default:
                        throw new JsonReaderException("Invalid property name: " + reader.Value);
                }
            }
        }

        public void Save(String filename)
            => Save(File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.Read));

        public void Save(Stream stream)
        {
            using (JsonTextWriter writer = new JsonTextWriter(new StreamWriter(stream)))
            {
                // Set here because WriteJSON sets no formatting; the LED banks written through the
                // same writer inherit it.
                writer.Formatting = Formatting.Indented;
                WriteJSON(writer);
            }
        }

        public void WriteJSON(JsonTextWriter writer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("RailID");
            writer.WriteValue(ID);

            writer.WritePropertyName("Voltage");
            // Written raw, so the text from ToRoundTripString goes into the JSON unquoted and
            // unescaped. It must itself be a valid JSON number for ReadAsDouble to read it back.
            writer.WriteRawValue(Voltage.ToRoundTripString());

            writer.WritePropertyName("LEDBank");
            writer.WriteStartArray();
            foreach (GCQLEDBankData bank in LEDBanks)
                bank.WriteJSON(writer);
            writer.WriteEndArray();

            writer.WriteEndObject();
        }
    }
}
