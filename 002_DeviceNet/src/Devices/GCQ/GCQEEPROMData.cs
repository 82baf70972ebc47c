/*
 * Models a device's identity record: product, serial and model strings, a manufacture date, two
 * integer fields, a six-byte EMAC and a tree of parts rooted at RootPart. Open and Save move the
 * record through Json.NET, and ReadJSON and WriteJSON hand the part tree to GCQEEPROMPart. The
 * four board properties look up parts by fixed ID and, through FindOrCreatePart, add any that are
 * missing. Reading one of them can therefore change the tree that a later Save writes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DeviceNet.Devices.GCQ
{
    public class GCQEEPROMData
    {
        public string ProductName { get; set; }
        public string SerialNumber { get; set; }
        public string ModelNumber { get; set; }
        public string DateOfManufacture { get; set; }
        public int Segment { get; set; }
        public int Compat { get; set; }
        /// <summary>
        /// Always six bytes: the constructor allocates the array, the setter is private, and
        /// EMACTryParse and ReadJSON write into the existing array rather than replacing it.
        /// </summary>
        public byte[] EMAC { get; private set; }

        public GCQEEPROMPart RootPart { get; private set; }
        /// <summary>
        /// This getter may create and attach the part: asking for it on a tree loaded without that
        /// ID adds a new part with revision A.
        /// </summary>
        public GCQEEPROMPart FrontAssembly { get { return FindOrCreatePart("B5070403", "A"); } }
        public GCQEEPROMPart LeftDisplayBoard { get { return FindOrCreatePart("B4092006", "A"); } }
        public GCQEEPROMPart RightDisplayBoard { get { return FindOrCreatePart("B4092009", "A"); } }
        public GCQEEPROMPart DisplayBoard { get { return FindOrCreatePart("B5070417", "A"); } }

        public GCQEEPROMData()
        {
            this.ProductName = "GC-Quad";
            this.SerialNumber = "00100";
            this.ModelNumber = "GCQ100";
            // Defaults to today as a two-digit day, an upper-case three-letter English month and a
            // four-digit year, whatever the current culture.
            this.DateOfManufacture = DateTime.Now.ToString("ddMMMyyyy", CultureInfo.InvariantCulture).ToUpperInvariant();
            this.Segment = 0;
            this.Compat = 2;
            this.EMAC = new byte[] { 0x38, 0x3A, 0x21, 0xA1, 0x00, 0x00 };

            this.RootPart = new GCQEEPROMPart("B5070402", "A1");
        }

        /// <summary>
        /// Writes each byte as two upper-case hex digits plus a dash, then drops the last dash.
        /// Bytes 0A, FF, 01, 02, 03, 04 give "0A-FF-01-02-03-04", which is 17 characters.
        /// </summary>
        public string EMACToString()
        {
            StringBuilder sb = new StringBuilder(32);
            for (int i = 0; i < EMAC.Length; i++)
            {
                sb.Append(String.Format("{0:X2}-", EMAC[i]));
            }
            sb.Remove(sb.Length-1, 1);

            return sb.ToString();
        }

        /// <summary>
        /// Needs exactly six dash-separated parts, each a hex byte with no 0x prefix, in either
        /// letter case: "0a-FF-1-2-3-4" passes, while "0A-FF-100-2-3-4" fails on overflow. Bytes go
        /// into a scratch buffer and are copied only after all six parse, so a failure leaves EMAC
        /// unchanged.
        /// </summary>
        public bool EMACTryParse(string emac)
        {
            string[] parts = emac.Split(new char[] { '-' });
            if(parts.Length != 6)
                return false;

            byte temp;
            byte[] buffer = new byte[6];
            for (int i = 0; i < EMAC.Length; i++)
            {
                if (!byte.TryParse(parts[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out temp))
                    return false;

                buffer[i] = temp;
            }

            buffer.CopyTo(EMAC, 0);
            return true;
        }

        public static GCQEEPROMData Open(string filename)
        {
            return Open(File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        public static GCQEEPROMData Open(Stream stream)
        {
            GCQEEPROMData data = new GCQEEPROMData();

            using (JsonTextReader reader = new JsonTextReader(new StreamReader(stream)))
            {
                data.ReadJSON(reader);
            }

            return data;
        }

        /// <summary>
        /// The root's SubParts are cleared first because GCQEEPROMPart.ReadJSON appends. Scalar
        /// fields are overwritten only when present, so absent ones keep their current values,
        /// which are the constructor defaults when called from Open.
        /// </summary>
        public void ReadJSON(JsonTextReader reader)
        {
            RootPart.SubParts.Clear();

            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject)
                    break;
                else if (reader.TokenType == JsonToken.PropertyName)
                {
                    switch ((string)reader.Value)
                    {
                        case "ProductName":
                            {
                                reader.Read();
                                ProductName = (string)reader.Value;
                            }
                            break;

                        case "SerialNumber":
                            {
                                reader.Read();
                                SerialNumber = (string)reader.Value;
                            }
                            break;

                        case "ModelNumber":
                            {
                                reader.Read();
                                ModelNumber = (string)reader.Value;
                            }
                            break;

                        case "DOM":
                            {
                                reader.Read();
                                DateOfManufacture = (string)reader.Value;
                            }
                            break;

                        case "Segment":
                            {
                                reader.Read();
                                // Json.NET boxes integers as long, so unboxing straight to int
                                // would throw; a non-integer value still throws
                                // InvalidCastException here.
                                Segment = (int)(long)reader.Value;
                            }
                            break;

                        case "Compat":
                            {
                                reader.Read();
                                Compat = (int)(long)reader.Value;
                            }
                            break;

                        case "EMAC":
                            {
                                reader.Read();
                                if (reader.TokenType != JsonToken.StartArray)
                                    throw new JsonReaderException("EMAC expected to be a JSON array!");

                                int index = 0;

                                while (reader.Read())
                                {
                                    if (reader.TokenType == JsonToken.EndArray)
                                        break;

                                    EMAC[index] = (byte)(long)reader.Value;
                                    index++;
                                }
                            }
                            break;

                        case "RootPart":
                            {
                                RootPart.ReadJSON(reader);
                            }
                            break;

                        default:
                            // Skip on a property name also passes over its value, so unknown
                            // properties are tolerated rather than rejected.
                            reader.Skip();
                            break;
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

                // Flushing pushes the buffered JSON into the stream, so Length counts it before
                // the padding check.
                writer.Flush();

                // Appends one zero byte when the length plus 12 is a multiple of 64. At 116 bytes,
                // 128 divides evenly and the file becomes 117 bytes; at 117, nothing is added.
                // Reading Length requires a seekable stream.
                if( (stream.Length + 12) % 64 == 0 )
                    stream.WriteByte(0);
            }
        }

        public void WriteJSON(JsonTextWriter writer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("ProductName");
            writer.WriteValue(ProductName);

            writer.WritePropertyName("SerialNumber");
            writer.WriteValue(SerialNumber);

            writer.WritePropertyName("ModelNumber");
            writer.WriteValue(ModelNumber);

            writer.WritePropertyName("DOM");
            writer.WriteValue(DateOfManufacture);

            writer.WritePropertyName("Segment");
            writer.WriteValue(Segment);

            writer.WritePropertyName("Compat");
            writer.WriteValue(Compat);

            writer.WritePropertyName("EMAC");
            writer.WriteStartArray();
            for (int i = 0; i < EMAC.Length; ++i)
            {
                writer.WriteValue(EMAC[i]);
            }
            writer.WriteEndArray();
            
            writer.WritePropertyName("RootPart");
            RootPart.WriteJSON(writer);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Searches the whole tree first, so any ID already present is returned whatever the switch
        /// below says. Only a missing ID is created with hwVer and attached according to its ID.
        /// Board IDs attach under FrontAssembly, whose getter first creates that assembly if
        /// needed; unlisted IDs throw.
        /// </summary>
        GCQEEPROMPart FindOrCreatePart(string partID, string hwVer)
        {
            GCQEEPROMPart part = RootPart.FindPartByID(partID);

            if( part == null )
            {
                part = new GCQEEPROMPart(partID, hwVer);

                switch (partID)
                {
                    // This matches the root's constructor ID, so the search normally finds the
                    // root; if the root's ID has changed, the new part is returned without being
                    // attached.
                    case "B5070402":
                        break;

                    case "B5070403":
                        RootPart.SubParts.Add(part);
                        break;

                    case "B4092006":
                    case "B4092009":
                    case "B5070417":
                        FrontAssembly.SubParts.Add(part);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("partID", "The specified board is not currently supported!");
                }
            }

            return part;
        }
    }
}
