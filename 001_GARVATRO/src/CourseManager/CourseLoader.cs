using System;
using System.IO;
using System.Xml;

namespace GARVATRO.CourseManager
{
    /// <summary>
    /// Reads and writes .krs course files (the format is described at Course.toXml).
    /// </summary>
    public static class CourseLoader
    {
        /// <summary>
        /// The course ID, read from the start of the file alone; 0 when it is no course file.
        /// </summary>
        public static long LoadPathID(string path)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(path))
                {
                    if (reader.MoveToContent() == XmlNodeType.Element && reader.Name == "Course")
                    {
                        return XmlConvert.ToInt64(reader.GetAttribute("ID"));
                    }
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// The course in the file with its distances calculated and Filename set; null when the
        /// file holds no course. A file that can't be read throws.
        /// </summary>
        public static Course loadPathFromFile(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(path);
            }
            catch (XmlException)
            {
                return null;
            }
            if (doc.DocumentElement.Name != "Course")
            {
                return null;
            }
            Course course = new Course();
            course.fromXml(doc.DocumentElement);
            course.calculateDistances();
            course.Filename = path;
            return course;
        }

        /// <summary>
        /// Writes the course; an existing file is replaced only when overwrite is set.
        /// </summary>
        public static bool savePathToFile(string path, Course course, bool overwrite)
        {
            if (!overwrite && File.Exists(path))
            {
                return false;
            }
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            course.toXml(doc);
            doc.Save(path);
            return true;
        }
    }
}
