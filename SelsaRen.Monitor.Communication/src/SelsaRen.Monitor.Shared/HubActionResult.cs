namespace SelsaRen.Monitor.Shared
{
    /// <summary>
    /// Result code of a service operation with its message or payload.
    /// </summary>
    public class HubActionResult
    {
        public HubActionResult()
        {
        }

        public HubActionResult(HubActionResultCode resultCode, object result)
        {
            ResultCode = resultCode;
            Result = result;
        }

        public HubActionResultCode ResultCode { get; set; }

        public object Result { get; set; }
    }
}
