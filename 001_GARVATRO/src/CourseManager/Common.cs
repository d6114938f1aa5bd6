namespace GARVATRO.CourseManager
{
    public static class Common
    {
        /// <summary>
        /// Values of CoursePoint.RangeType; a value above PraNone puts the point into an evaluation range.
        /// </summary>
        public static class PointRangeAllowed
        {
            public const int PraNone = 0;
        }
    }
}
