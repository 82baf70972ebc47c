/*
 * Holds temperature readings for the board, altimeter, gas gauge, FPGA and four image sensors,
 * filled only by parsing a JSON object with a single Temperatures property. ReadJSON walks that
 * object and its FPGA and Sensor sub-objects with the same read-until-EndObject loop at each
 * level, throwing on any unknown name, and WriteJSON writes the same layout back. The properties
 * are read-only, so a new instance reads zero everywhere until ReadJSON runs. The FPGA max and min
 * are kept and saved but not exposed.
 */
using System;
using System.IO;

using Newtonsoft.Json;

namespace DeviceNet.Devices.GCQ
{
    public class GCQTemperatures
    {
        #region Member Variables

        private Single board;

        private Single altimeter;

        private Single gasGauge;

        private Single fpgaCurrent;
        /// <summary>
        /// Read and written with the rest, but no property returns them, so they only pass from a
        /// loaded file to a saved one.
        /// </summary>
        private Single fpgaMax;
        private Single fpgaMin;

        private Single topLeftSensor;
        private Single topRightSensor;
        private Single botLeftSensor;
        private Single botRightSensor;

        #endregion //Member Variables

        #region Properties

        public Single Board
        {
            get { return board; }
        }

        public Single Altimeter
        {
            get { return altimeter; }
        }

        public Single GasGauge
        {
            get { return gasGauge; }
        }

        /// <summary>
        /// Returns only the current FPGA reading, not the max or min.
        /// </summary>
        public Single FPGA
        {
            get { return fpgaCurrent; }
        }

        public Single TopLeftSensor
        {
            get { return topLeftSensor; }
        }

        public Single TopRightSensor
        {
            get { return topRightSensor; }
        }

        public Single BottomLeftSensor
        {
            get { return botLeftSensor; }
        }

        public Single BottomRightSensor
        {
            get { return botRightSensor; }
        }

        #endregion //Properties

        /// <summary>
        /// Every reading starts at zero; only ReadJSON changes them.
        /// </summary>
        public GCQTemperatures()
        {
        }

        public static GCQTemperatures Open(String filename)
            => Open(File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read));

        /// <summary>
        /// Disposing the reader also closes the stream, so the caller gives it up; Open(String)
        /// relies on this to close the file.
        /// </summary>
        public static GCQTemperatures Open(Stream stream)
        {
            GCQTemperatures resp = new GCQTemperatures();
            using (JsonTextReader reader = new JsonTextReader(new StreamReader(stream)))
                resp.ReadJSON(reader);

            return resp;
        }

        /// <summary>
        /// Fields whose names are absent keep their previous values, so reading into a used
        /// instance mixes old and new readings. Each value is read as Double and narrowed to
        /// Single, keeping roughly seven significant digits. A null value throws
        /// InvalidOperationException from .Value.
        /// </summary>
        public void ReadJSON(JsonTextReader reader)
        {
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject)
                    break;

                if (reader.TokenType != JsonToken.PropertyName)
                    continue;

                switch ((String)reader.Value)
                {
                    case "Temperatures":
                        // Nothing checks that Temperatures holds an object. Its StartObject is
                        // skipped as a non-property token, and this loop then runs until the
                        // Temperatures object's EndObject.
                        while (reader.Read())
                        {
                            if (reader.TokenType == JsonToken.EndObject)
                                break;

                            if (reader.TokenType != JsonToken.PropertyName)
                                continue;

                            switch ((String)reader.Value)
                            {
                                case "Board":
                                    board = (Single)reader.ReadAsDouble().Value;
                                    break;
                                case "Altimeter":
                                    altimeter = (Single)reader.ReadAsDouble().Value;
                                    break;
                                case "GasGauge":
                                    gasGauge = (Single)reader.ReadAsDouble().Value;
                                    break;
                                case "FPGA":
                                    // FPGA and Sensor must each be objects; otherwise the read
                                    // stops with an exception.
                                    if (!reader.Read() || reader.TokenType != JsonToken.StartObject)
                                        throw new JsonReaderException("FPGA expected to be a JSON object!");

                                    // Breaks at the FPGA object's own EndObject, leaving the
                                    // Temperatures loop to carry on with the next name.
                                    while (reader.Read())
                                    {
                                        if (reader.TokenType == JsonToken.EndObject)
                                            break;

                                        if (reader.TokenType != JsonToken.PropertyName)
                                            continue;

                                        switch ((String)reader.Value)
                                        {
                                            case "Current":
                                                fpgaCurrent = (Single)reader.ReadAsDouble().Value;
                                                break;
                                            case "Max":
                                                fpgaMax = (Single)reader.ReadAsDouble().Value;
                                                break;
                                            case "Min":
                                                fpgaMin = (Single)reader.ReadAsDouble().Value;
                                                break;
                                            default:
                                                throw new JsonReaderException("Invalid property name: " + reader.Value);
                                        }
                                    }

                                    break;
                                case "Sensor":
                                    if (!reader.Read() || reader.TokenType != JsonToken.StartObject)
                                        throw new JsonReaderException("ImageSensors expected to be a JSON object!");

                                    // Sensor names here are the short forms TopLeft, TopRight,
                                    // BotLeft and BotRight, the same ones WriteJSON uses.
                                    while (reader.Read())
                                    {
                                        if (reader.TokenType == JsonToken.EndObject)
                                            break;

                                        if (reader.TokenType != JsonToken.PropertyName)
                                            continue;

                                        switch ((String)reader.Value)
                                        {
                                            case "TopLeft":
                                                topLeftSensor = (Single)reader.ReadAsDouble().Value;
                                                break;
                                            case "TopRight":
                                                topRightSensor = (Single)reader.ReadAsDouble().Value;
                                                break;
                                            case "BotLeft":
                                                botLeftSensor = (Single)reader.ReadAsDouble().Value;
                                                break;
                                            case "BotRight":
                                                botRightSensor = (Single)reader.ReadAsDouble().Value;
                                                break;
                                            default:
                                                throw new JsonReaderException("Invalid property name: " + reader.Value);
                                        }
                                    }
                                    break;
                                default:
                                    throw new JsonReaderException("Invalid property name: " + reader.Value);
                            }
                        }
                        // Reached after the Temperatures EndObject. The outer loop then reads the
                        // top-level EndObject and stops.
                        break;
                    default:
                        throw new JsonReaderException("Invalid property name: " + reader.Value);
                }
            }
        }

        /// <summary>
        /// FileMode.Create truncates any existing file first. The file is closed when the writer in
        /// Save(Stream) is disposed.
        /// </summary>
        public void Save(String filename)
            => Save(File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.Read));

        /// <summary>
        /// Disposing the writer flushes the JSON and closes the stream passed in.
        /// </summary>
        public void Save(Stream stream)
        {
            using (JsonTextWriter writer = new JsonTextWriter(new StreamWriter(stream)))
                WriteJSON(writer);
        }

        /// <summary>
        /// Writes every reading, defaults included, with the same names and nesting that ReadJSON
        /// accepts, so a saved file reads back to the same values. The last three WriteEndObject
        /// calls close Sensor, Temperatures and the root, in that order.
        /// </summary>
        private void WriteJSON(JsonTextWriter writer)
        {
            writer.Formatting = Formatting.Indented;
            writer.WriteStartObject();

            writer.WritePropertyName("Temperatures");
            writer.WriteStartObject();

            writer.WritePropertyName("Board");
            writer.WriteValue(board);

            writer.WritePropertyName("Altimeter");
            writer.WriteValue(altimeter);

            writer.WritePropertyName("GasGauge");
            writer.WriteValue(gasGauge);

            writer.WritePropertyName("FPGA");
            writer.WriteStartObject();

            writer.WritePropertyName("Current");
            writer.WriteValue(fpgaCurrent);

            writer.WritePropertyName("Max");
            writer.WriteValue(fpgaMax);

            writer.WritePropertyName("Min");
            writer.WriteValue(fpgaMin);

            writer.WriteEndObject();

            writer.WritePropertyName("Sensor");
            writer.WriteStartObject();

            writer.WritePropertyName("TopLeft");
            writer.WriteValue(topLeftSensor);

            writer.WritePropertyName("TopRight");
            writer.WriteValue(topRightSensor);

            writer.WritePropertyName("BotLeft");
            writer.WriteValue(botLeftSensor);

            writer.WritePropertyName("BotRight");
            writer.WriteValue(botRightSensor);

            writer.WriteEndObject();

            writer.WriteEndObject();

            writer.WriteEndObject();
        }
    }
}
