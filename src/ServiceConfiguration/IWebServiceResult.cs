namespace rentaLix.ServiceConfiguration
{
    /// <summary>
    /// Represent the result of a web service.
    /// </summary>
    public interface IWebServiceResult<TData> : IWebServiceResult
    {
        TData Data { get; set; }
    }

    /// <summary>
    /// Represent the result of a web service.
    /// </summary>
    public interface IWebServiceResult
    {
        int ErrorCode { get; set; }

        string ErrorMessage { get; set; }

        /// <summary>
        /// Read-only, so implementations derive success rather than letting callers set it.
        /// </summary>
        bool IsSuccess { get; }
    }
}
