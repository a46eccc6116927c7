namespace zenvaRex
{
    /// <summary>
    /// One point of the thumbnail chart: sound velocity on X, depth on Y.
    /// </summary>
    public class TvpChartPoint
    {
        public double xVal { get; set; }
        public double yVal { get; set; }

        public TvpChartPoint(double xVal, double yVal)
        {
            this.xVal = xVal;
            this.yVal = yVal;
        }
    }
}
