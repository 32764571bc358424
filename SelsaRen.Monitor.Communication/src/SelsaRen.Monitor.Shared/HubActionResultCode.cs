namespace SelsaRen.Monitor.Shared
{
    /// <summary>
    /// Outcome of a service operation. Callers test either Ok or Success for a good outcome; both
    /// names have the same value, so either test accepts it.
    /// </summary>
    public enum HubActionResultCode
    {
        Ok = 0,
        Success = Ok,
        UnknownError = 1,
        Exception = 2
    }
}
