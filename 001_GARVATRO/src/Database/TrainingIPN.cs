using System.Xml;

namespace GARVATRO.Database
{
    /// <summary>
    /// The results of an IPN (individual pulse) test that a training carries; TrainingID is the test's training.
    /// </summary>
    public class TrainingIPN
    {
        public int BFResult { get; set; }
        public int ChainType { get; set; }
        public int LastSlot { get; set; }
        public int PowerResult { get; set; }
        public int PulseResult { get; set; }
        public int RandomSeed { get; set; }
        public bool TestAfter12Weeks { get; set; }
        public int TrainingID { get; set; }

        internal void toXml(XmlElement element)
        {
            // The attribute names must match those read by fromXML.
            element.SetAttribute("BFResult", XmlConvert.ToString(BFResult));
            element.SetAttribute("ChainType", XmlConvert.ToString(ChainType));
            element.SetAttribute("LastSlot", XmlConvert.ToString(LastSlot));
            element.SetAttribute("PowerResult", XmlConvert.ToString(PowerResult));
            element.SetAttribute("PulseResult", XmlConvert.ToString(PulseResult));
            element.SetAttribute("RandomSeed", XmlConvert.ToString(RandomSeed));
            // This writes "true" or "false". ToBoolean also accepts "1" and "0" when reading.
            element.SetAttribute("TestAfter12Weeks", XmlConvert.ToString(TestAfter12Weeks));
            element.SetAttribute("TrainingID", XmlConvert.ToString(TrainingID));
        }

        internal void fromXML(XmlElement element)
        {
            // Every attribute is required. On a missing or malformed one, FormatException stops
            // the method, and the properties set before it keep their new values.
            BFResult = XmlConvert.ToInt32(element.GetAttribute("BFResult"));
            ChainType = XmlConvert.ToInt32(element.GetAttribute("ChainType"));
            LastSlot = XmlConvert.ToInt32(element.GetAttribute("LastSlot"));
            PowerResult = XmlConvert.ToInt32(element.GetAttribute("PowerResult"));
            PulseResult = XmlConvert.ToInt32(element.GetAttribute("PulseResult"));
            RandomSeed = XmlConvert.ToInt32(element.GetAttribute("RandomSeed"));
            TestAfter12Weeks = XmlConvert.ToBoolean(element.GetAttribute("TestAfter12Weeks"));
            // The value is taken over unchanged from the XML.
            TrainingID = XmlConvert.ToInt32(element.GetAttribute("TrainingID"));
        }
    }
}
