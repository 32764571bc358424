namespace SelsaRen.Monitor.Shared.Crd.Types.Entities
{
    /// <summary>
    /// Last measured value of a measurement for a server or database.
    /// </summary>
    public class MeasuredValue
    {
        public double Value { get; set; }
    }
}
