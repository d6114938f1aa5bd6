using System;
using System.Collections.Generic;
using System.Windows.Data;

using GARVATRO.Database.Common;

namespace FenvaRio
{
    /// <summary>
    /// Convert(Lang)-ValueConvert of CourseType to string(with lang. support)
    /// </summary>
    [ValueConversion(typeof(CourseType), typeof(string))]
    public sealed class CourseTypeConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Both maps are static and shared by every converter instance. addCourseType keeps them in
        /// step.
        /// </summary>
        static Dictionary<CourseType, string> CourseTypeDictionary = new Dictionary<CourseType, string>();
        static Dictionary<string, CourseType> BackCourseTypeDictionary = new Dictionary<string, CourseType>();

        /// <summary>
        /// adds new CourseType
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="name"></param>
        public static void addCourseType(CourseType ct, string name)
        {
            // Indexers overwrite existing entries. If a type is re-added under a new name, the old
            // name still maps back to that type.
            CourseTypeDictionary[ct] = name;
            BackCourseTypeDictionary[name] = ct;
        }

        /// <summary>
        /// convert course type to string
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is CourseType)
            {
                CourseType pt = (CourseType)value;
                if (CourseTypeDictionary.ContainsKey(pt))
                {
                    return CourseTypeDictionary[pt];
                }
            }

            // Unknown types and non-CourseType input give an empty string, never null.
            return "";
        }

        /// <summary>
        /// convert string vom combobox to course type
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                string ptstr = value as string;

                if (BackCourseTypeDictionary.ContainsKey(ptstr))
                {
                    return BackCourseTypeDictionary[ptstr];
                }
            }

            // Unmatched or non-string input yields CourseType -1 as a no-match marker.
            return (CourseType)(-1);
        }
    }
}
