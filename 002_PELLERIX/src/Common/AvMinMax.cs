namespace PELLERIX.Common
{
    /// <summary>
    /// Running average, minimum and maximum of a series of values. A value equal to
    /// ExcludeValue is not counted. Without any counted value all three are 0.
    /// </summary>
    public class AvMinMax
    {
        private double sum;
        private int count;

        public double? ExcludeValue { get; set; }

        public double Average { get { return count == 0 ? 0.0 : sum / count; } }
        public double Minimum { get; private set; }
        public double Maximum { get; private set; }

        public void addValue(double value)
        {
            if (ExcludeValue.HasValue && value == ExcludeValue.Value)
            {
                return;
            }
            if (count == 0 || value < Minimum)
            {
                Minimum = value;
            }
            if (count == 0 || value > Maximum)
            {
                Maximum = value;
            }
            sum += value;
            count++;
        }
    }
}
