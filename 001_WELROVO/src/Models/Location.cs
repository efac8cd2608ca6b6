using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELROVO.Data;

namespace WELROVO.Models
{
    /// <summary>
    /// A place on the car body that a session measures, with one cycle per measuring round.
    /// </summary>
    public class Location : IXmlSerializable
    {
        public static string DefaultName = "Default";

        public string Name { get; set; }
        public Session Session { get; set; }
        public List<Cycle> Cycles { get; set; }

        /// <summary>
        /// Adds this location, and its name, to the session, as a cycle adds itself to its
        /// location.
        /// </summary>
        public Location(Session session, string name)
        {
            Session = session;
            Name = name;
            Cycles = new List<Cycle>();
            Session.Locations.Add(this);
            if (!Session.LocationNames.Contains(name))
            {
                Session.LocationNames.Add(name);
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the next Location element with its cycles; a cycle read from the verification
        /// location is the verification cycle.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.ReadToFollowing("Location");
            Name = FileStructure.GetAttributeSafe(reader, "Name", typeof(string)) as string;

            reader.ReadToFollowing("Cycles");
            int cycleCount = (int)FileStructure.GetAttributeSafe(reader, "count", typeof(int));
            for (int i = 0; i < cycleCount; i++)
            {
                Cycle cycle = new Cycle(this, string.Empty, string.Empty, DateTime.Now, false);
                cycle.ReadXml(reader);
                cycle.IsVerification = Name == Session.VerifLocName;
                // The cycle's constructor recorded an empty placeholder name.
                Session.CycleNames.Remove(string.Empty);
                if (!Session.CycleNames.Contains(cycle.Name))
                {
                    Session.CycleNames.Add(cycle.Name);
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Name);
            writer.WriteStartElement("Cycles");
            writer.WriteAttributeString("count", Cycles.Count.ToString());
            foreach (Cycle cycle in Cycles)
            {
                writer.WriteStartElement("Cycle");
                cycle.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
