/*
 * Holds the capture settings for a camera window, exposure, strobe and image-processing flags, and
 * moves them to and from a fixed JSON layout. Open creates a default instance and lets ReadJSON
 * fill it from a stream, walking the nested Window, TopLeft and Strobe objects and throwing on any
 * property name it doesn't handle. Save hands a stream to WriteJSON, which emits the same names in
 * the same nesting, so a saved file can be opened again. The two strobe rail lists are created
 * once in the constructor and never replaced; the reader and callers of their getters change only
 * their contents. TrueSize derives the output image size from the window and the decimate flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using Newtonsoft.Json;

namespace DeviceNet.Devices.GCQ
{
    public class GCQPictureParameters
    {
        private String cameraID;
        private Point windowTopLeft;
        private Int32 windowWidth;
        private Int32 windowHeight;
        private Int32 exposure;

        private Int32 strobeTime;

        /// <summary>
        /// Readonly and exposed without a setter, so the list object stays the same for the
        /// instance's life. ReadJSON appends to it without clearing it, so reading into an instance
        /// that already holds pins adds to them.
        /// </summary>
        private readonly List<String> strobeLowRail;
        private readonly List<String> strobeHighRail;

        private Boolean fullFrame;
        private Boolean decimate;
        private Boolean blackSubtract;
        private Boolean subSample;

        private Byte modulatedPairs;

        private Single gain;

        public String CameraID
        {
            get { return cameraID; }
            set { cameraID = value; }
        }

        public Point WindowTopLeft
        {
            get { return windowTopLeft; }
            set { windowTopLeft = value; }
        }

        public Int32 WindowWidth
        {
            get { return windowWidth; }
            set { windowWidth = value; }
        }

        public Int32 WindowHeight
        {
            get { return windowHeight; }
            set { windowHeight = value; }
        }

        public Int32 Exposure
        {
            get { return exposure; }
            set { exposure = value; }
        }

        public Int32 StrobeTime
        {
            get { return strobeTime; }
            set { strobeTime = value; }
        }

        public List<String> StrobeLowRail
        {
            get { return strobeLowRail; }
        }

        public List<String> StrobeHighRail
        {
            get { return strobeHighRail; }
        }

        public Boolean FullFrame
        {
            get { return fullFrame; }
            set { fullFrame = value; }
        }

        public Boolean Decimate
        {
            get { return decimate; }
            set { decimate = value; }
        }

        public Boolean BlackSubtract
        {
            get { return blackSubtract; }
            set { blackSubtract = value; }
        }

        public Boolean SubSample
        {
            get { return subSample; }
            set { subSample = value; }
        }

        public Byte ModulatedPairs
        {
            get { return modulatedPairs; }
            set { modulatedPairs = value; }
        }

        public Single Gain
        {
            get { return gain; }
            set { gain = value; }
        }

        /// <summary>
        /// Window size after decimation: when decimate is set, both sides are halved by a right
        /// shift. For example, a 641 x 480 window gives 320 x 240, because the shift drops the odd
        /// bit. Without decimate it is the window size unchanged.
        /// </summary>
        public Size TrueSize
        {
            get
            {
                Size result = new Size(windowWidth, windowHeight);
                if (decimate)
                {
                    result.Width >>= 1;
                    result.Height >>= 1;
                }

                return result;
            }
        }

        /// <summary>
        /// These are the values a property keeps when it is missing from the JSON: all flags false,
        /// no modulated pairs, gain 1, empty rail lists, and zero or null for the rest.
        /// </summary>
        public GCQPictureParameters()
        {
            strobeLowRail = new List<string>();
            strobeHighRail = new List<string>();

            fullFrame = false;
            decimate = false;
            blackSubtract = false;
            subSample = false;
            modulatedPairs = 0;

            gain = 1;
        }

        /// <summary>
        /// The file opened here is closed when Open(Stream) disposes its JSON reader, because
        /// JsonTextReader closes its input by default. FileShare.Read lets other readers open the
        /// file meanwhile.
        /// </summary>
        public static GCQPictureParameters Open(String filename)
            => Open(File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read));

        /// <summary>
        /// Takes ownership of the stream: disposing the reader closes the StreamReader and the
        /// stream with it, so the caller can't reuse the stream afterwards.
        /// </summary>
        public static GCQPictureParameters Open(Stream stream)
        {
            GCQPictureParameters resp = new GCQPictureParameters();
            using (JsonTextReader reader = new JsonTextReader(new StreamReader(stream)))
                resp.ReadJSON(reader);

            return resp;
        }

        /// <summary>
        /// Reads property by property until the EndObject that closes the current object. Tokens
        /// that aren't property names, such as the opening StartObject on a fresh reader, are
        /// skipped. Nested objects and arrays are consumed by their own inner loops, so their
        /// closing tokens never reach this loop's break. Any name not handled here throws. A null
        /// value where a number or boolean is read throws InvalidOperationException from .Value.
        /// Fields that don't appear keep their current values.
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
                    case "CameraID":
                        // Advances from the property name to its value. The value is cast straight
                        // to String, so a non-string token such as a number throws
                        // InvalidCastException.
                        reader.Read();
                        cameraID = (String)reader.Value;
                        break;
                    case "Window":
                        // The value must open an object; a missing or non-object value stops the
                        // read with an exception instead of being misparsed.
                        if (!reader.Read() || reader.TokenType != JsonToken.StartObject)
                            throw new JsonReaderException("Window expected to be a JSON object!");

                        // The same read-until-EndObject pattern one level down. Its break ends
                        // only the Window object, and the outer switch then returns to the
                        // top-level loop.
                        while (reader.Read())
                        {
                            if (reader.TokenType == JsonToken.EndObject)
                                break;

                            if (reader.TokenType != JsonToken.PropertyName)
                                continue;

                            switch ((String)reader.Value)
                            {
                                case "TopLeft":
                                    if (!reader.Read() || reader.TokenType != JsonToken.StartObject)
                                        throw new JsonReaderException("TopLeft expected to be a JSON object!");

                                    while (reader.Read())
                                    {
                                        if (reader.TokenType == JsonToken.EndObject)
                                            break;

                                        if (reader.TokenType != JsonToken.PropertyName)
                                            continue;

                                        switch ((String)reader.Value)
                                        {
                                            case "X":
                                                windowTopLeft.X = reader.ReadAsInt32().Value;
                                                break;
                                            case "Y":
                                                windowTopLeft.Y = reader.ReadAsInt32().Value;
                                                break;
                                            default:
                                                throw new JsonReaderException("Invalid property name: " + reader.Value);
                                        }
                                    }

                                    break;
                                case "Width":
                                    windowWidth = reader.ReadAsInt32().Value;

                                    break;
                                case "Height":
                                    windowHeight = reader.ReadAsInt32().Value;

                                    break;
                                default:
                                    throw new JsonReaderException("Invalid property name: " + reader.Value);
                            }
                        }

                        break;
                    case "Exposure":
                        exposure = reader.ReadAsInt32().Value;
                        break;
                    // Strobe holds the pulse time and the two pin lists. Both lists go through
                    // ReadJSONStrobeRail, which requires an array.
                    case "Strobe":
                        if (!reader.Read() || reader.TokenType != JsonToken.StartObject)
                            throw new JsonReaderException("Strobe expected to be a JSON object!");

                        while (reader.Read())
                        {
                            if (reader.TokenType == JsonToken.EndObject)
                                break;

                            if (reader.TokenType != JsonToken.PropertyName)
                                continue;

                            switch ((String)reader.Value)
                            {
                                case "Time":
                                    strobeTime = reader.ReadAsInt32().Value;
                                    break;
                                case "LowRail":
                                    ReadJSONStrobeRail(reader, strobeLowRail);
                                    break;
                                case "HighRail":
                                    ReadJSONStrobeRail(reader, strobeHighRail);
                                    break;
                                default:
                                    throw new JsonReaderException("Invalid property name: " + reader.Value);
                            }
                        }

                        break;
                    case "FullFrame":
                        fullFrame = reader.ReadAsBoolean().Value;
                        break;
                    case "Decimate":
                        decimate = reader.ReadAsBoolean().Value;
                        break;
                    case "BlackSubtract":
                        blackSubtract = reader.ReadAsBoolean().Value;
                        break;
                    case "SubSample":
                        subSample = reader.ReadAsBoolean().Value;
                        break;
                    case "ModulatedPairs":
                        // The cast narrows the Int32 to a Byte, so values outside 0 to 255 do not
                        // keep their value.
                        modulatedPairs = (Byte)reader.ReadAsInt32().Value;
                        break;
                    case "Gain":
                        // Read as Double and narrowed to Single, so a value such as 1.1 is stored
                        // as the nearest float.
                        gain = (Single)reader.ReadAsDouble().Value;
                        break;
                    default:
                        throw new JsonReaderException("Invalid property name: " + reader.Value);
                }
            }
        }

        /// <summary>
        /// Reads one JSON array of pin names into the given list, appending each element after the
        /// StartArray until the EndArray. Elements are cast to String, so a number throws
        /// InvalidCastException and a JSON null adds a null entry.
        /// </summary>
        private void ReadJSONStrobeRail(JsonTextReader reader, List<String> strobeRail)
        {
            if (!reader.Read() || reader.TokenType != JsonToken.StartArray)
                throw new JsonReaderException("Strobe LowRail expected to be a JSON array!");

            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndArray)
                    break;

                strobeRail.Add((String)reader.Value);
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, so a shorter save leaves no trailing text
        /// from the old one. The file is closed when Save(Stream) disposes its writer.
        /// </summary>
        public void Save(String filename)
            => Save(File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.Read));

        /// <summary>
        /// Disposing the JsonTextWriter flushes the text and closes the StreamWriter and the
        /// stream, so the stream is unusable afterwards.
        /// </summary>
        public void Save(Stream stream)
        {
            using (JsonTextWriter writer = new JsonTextWriter(new StreamWriter(stream)))
                WriteJSON(writer);
        }

        /// <summary>
        /// Emits every field, including those still at their defaults, in the nesting ReadJSON
        /// expects. Property names must stay in step with the reader's case labels, or saved files
        /// will fail to open. Indented formatting is set here rather than in Save.
        /// </summary>
        private void WriteJSON(JsonTextWriter writer)
        {
            writer.Formatting = Formatting.Indented;
            writer.WriteStartObject();

            writer.WritePropertyName("CameraID");
            writer.WriteValue(cameraID);

            writer.WritePropertyName("Window");
            writer.WriteStartObject();

            writer.WritePropertyName("TopLeft");
            writer.WriteStartObject();

            writer.WritePropertyName("X");
            writer.WriteValue(windowTopLeft.X);

            writer.WritePropertyName("Y");
            writer.WriteValue(windowTopLeft.Y);

            writer.WriteEndObject();

            writer.WritePropertyName("Width");
            writer.WriteValue(windowWidth);

            writer.WritePropertyName("Height");
            writer.WriteValue(windowHeight);

            writer.WriteEndObject();

            writer.WritePropertyName("Exposure");
            writer.WriteValue(exposure);

            // Rail pins are written in list order, and reading them back appends them in the same
            // order.
            writer.WritePropertyName("Strobe");
            writer.WriteStartObject();

            writer.WritePropertyName("Time");
            writer.WriteValue(strobeTime);

            writer.WritePropertyName("LowRail");
            writer.WriteStartArray();
            foreach (String strobePin in strobeLowRail)
                writer.WriteValue(strobePin);
            writer.WriteEndArray();

            writer.WritePropertyName("HighRail");
            writer.WriteStartArray();
            foreach (String strobePin in strobeHighRail)
                writer.WriteValue(strobePin);
            writer.WriteEndArray();

            writer.WriteEndObject();

            writer.WritePropertyName("FullFrame");
            writer.WriteValue(fullFrame);

            writer.WritePropertyName("Decimate");
            writer.WriteValue(decimate);

            writer.WritePropertyName("BlackSubtract");
            writer.WriteValue(blackSubtract);

            writer.WritePropertyName("SubSample");
            writer.WriteValue(subSample);

            writer.WritePropertyName("ModulatedPairs");
            writer.WriteValue(modulatedPairs);

            writer.WritePropertyName("Gain");
            writer.WriteValue(gain);

            writer.WriteEndObject();
        }
    }
}
