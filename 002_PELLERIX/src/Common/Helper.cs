using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace PELLERIX.Common
{
    public static class Helper
    {
        /// <summary>
        /// Attaches the process to the console of another process (-1: the parent's).
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool AttachConsole(int processId);

        [DllImport("kernel32.dll")]
        public static extern bool FreeConsole();

        /// <summary>
        /// A new document holding only the XML declaration.
        /// </summary>
        public static XmlDocument createEmptyDocument()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            return doc;
        }

        /// <summary>
        /// The direct child elements of parent with the given name, in document order.
        /// </summary>
        public static List<XmlElement> getElements(XmlElement parent, string name)
        {
            return parent.ChildNodes.OfType<XmlElement>().Where(e => e.Name == name).ToList();
        }
    }
}
