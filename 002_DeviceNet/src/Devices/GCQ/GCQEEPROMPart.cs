/*
 * A node in a tree of parts, each with an ID, a revision and child parts. ReadJSON and WriteJSON
 * recurse through SubParts to read and write the nested object, and FindPartByID searches the same
 * tree. GCQEEPROMData owns the root and grows the tree through these lists.
 */
using CommonNet.Math;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DeviceNet.Devices.GCQ
{
    public class GCQEEPROMPart
    {
        public string ID { get; set; }
        public string Rev { get; set; }

        public List<GCQEEPROMPart> SubParts { get; private set; }

        /// <summary>
        /// Used for parts parsed from JSON; these placeholder values remain when the object lacks
        /// Id or Rev.
        /// </summary>
        public GCQEEPROMPart()
        {
            this.ID = "B0000000";
            this.Rev = "A";
            this.SubParts = new List<GCQEEPROMPart>();
        }

        public GCQEEPROMPart(string id, string rev)
        {
            this.ID = id;
            this.Rev = rev;
            this.SubParts = new List<GCQEEPROMPart>();
        }

        /// <summary>
        /// Appends to SubParts without clearing, so a caller that reads again must clear the list
        /// first. It reads until the first EndObject not consumed by a nested part, and it rejects
        /// unknown property names.
        /// </summary>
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
                        case "Id":
                            {
                                reader.Read();
                                ID = (string)reader.Value;
                            }
                            break;

                        case "Rev":
                            {
                                reader.Read();
                                Rev = (string)reader.Value;
                            }
                            break;

                        case "SubParts":
                            {
                                reader.Read();
                                // A null value is valid because WriteJSON writes null for an empty
                                // list, so an empty list round-trips as null and back to empty.
                                if(reader.TokenType == JsonToken.Null)
                                    break;

                                if (reader.TokenType != JsonToken.StartArray)
                                    throw new JsonReaderException("SubParts expected to be a JSON array or null!");

                                while (reader.Read())
                                {
                                    if (reader.TokenType == JsonToken.EndArray)
                                        break;

                                    // Each object element is read by a new part that consumes up
                                    // to its own EndObject; scalar elements such as numbers or
                                    // strings are passed over.
                                    if (reader.TokenType == JsonToken.StartObject)
                                    {
                                        GCQEEPROMPart subPart = new GCQEEPROMPart();
                                        subPart.ReadJSON(reader);
                                        this.SubParts.Add(subPart);
                                    }
                                }
                            }
                            break;

                        default:
                            throw new JsonReaderException("Invalid property name: " + reader.Value);
                    }
                }
            }
        }

        public void WriteJSON(JsonTextWriter writer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("Id");
            writer.WriteValue(ID);

            writer.WritePropertyName("Rev");
            writer.WriteValue(Rev);

            writer.WritePropertyName("SubParts");
            // An empty list becomes JSON null rather than [], matching the null case in ReadJSON.
            if (SubParts.Count == 0)
                writer.WriteNull();
            else
            {
                writer.WriteStartArray();

                foreach (var subPart in SubParts)
                {
                    subPart.WriteJSON(writer);
                }

                writer.WriteEndArray();
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Pre-order depth-first: checks this part, then each child's whole subtree in list order,
        /// and returns the first match or null. With root children X (holding Y) and then Y, a
        /// search for Y returns the Y under X.
        /// </summary>
        public GCQEEPROMPart FindPartByID(string id)
        {
            if (this.ID == id)
                return this;

            foreach (var subPart in SubParts)
            {
                GCQEEPROMPart foundPart = subPart.FindPartByID(id);

                if (foundPart != null)
                    return foundPart;
            }

            return null;
        }
    }
}
