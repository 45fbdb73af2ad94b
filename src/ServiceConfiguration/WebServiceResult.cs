namespace rentaLix.ServiceConfiguration
{
    /// <summary>
    /// The answer of a web service call: ErrorCode 0 is success, otherwise ErrorMessage says why.
    /// </summary>
    public class WebServiceResult<TData> : IWebServiceResult<TData>
    {
        public int ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public bool IsSuccess => ErrorCode == 0;

        public TData Data { get; set; }
    }
}
