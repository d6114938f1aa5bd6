using System.Xml;
using Microsoft.Data.Sqlite;

namespace GARVATRO.Database
{
    /// <summary>
    /// One recorded point of a training: seconds and metres from the start, and what was measured there.
    /// </summary>
    public class TrainingData
    {
        public TrainingData()
        {
        }

        /// <summary>
        /// A copy of src, to be added to a training of the database target.
        /// </summary>
        public TrainingData(TrainingData src, DB target)
        {
            Time = src.Time;
            Distance = src.Distance;
            Watt = src.Watt;
            Pulse = src.Pulse;
            RPM = src.RPM;
            Speed = src.Speed;
        }

        internal TrainingData(SqliteDataReader r)
        {
            // The indexes follow the column order of the SELECT in Training.getPoints.
            Time = r.GetDouble(0);
            Distance = r.GetDouble(1);
            Watt = r.GetInt32(2);
            Pulse = r.GetInt32(3);
            RPM = r.GetInt32(4);
            Speed = r.GetDouble(5);
        }

        internal TrainingData(XmlElement element)
        {
            // Every attribute is required. A missing one reads as "" and XmlConvert throws
            // FormatException. XmlConvert uses invariant XML formats, so the result does not
            // depend on the current culture.
            Time = XmlConvert.ToDouble(element.GetAttribute("Time"));
            Distance = XmlConvert.ToDouble(element.GetAttribute("Distance"));
            Watt = XmlConvert.ToInt32(element.GetAttribute("Watt"));
            Pulse = XmlConvert.ToInt32(element.GetAttribute("Pulse"));
            RPM = XmlConvert.ToInt32(element.GetAttribute("RPM"));
            Speed = XmlConvert.ToDouble(element.GetAttribute("Speed"));
        }

        public double Time { get; set; }
        public double Distance { get; set; }
        public int Watt { get; set; }
        public int Pulse { get; set; }
        public int RPM { get; set; }
        public double Speed { get; set; }

        internal void toXml(XmlElement element)
        {
            // Numbers are written in the same invariant XML format that the XmlElement constructor
            // parses. The attribute names must match it.
            element.SetAttribute("Time", XmlConvert.ToString(Time));
            element.SetAttribute("Distance", XmlConvert.ToString(Distance));
            element.SetAttribute("Watt", XmlConvert.ToString(Watt));
            element.SetAttribute("Pulse", XmlConvert.ToString(Pulse));
            element.SetAttribute("RPM", XmlConvert.ToString(RPM));
            element.SetAttribute("Speed", XmlConvert.ToString(Speed));
        }
    }
}
