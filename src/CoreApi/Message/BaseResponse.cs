/*
 * Generic envelope that pairs a request and a response with a success flag.
 */
namespace CoreApi.Message
{
    public class BaseResponse<TRequest, TResponse>
    {
        public TRequest Request { get; set; }
        public TResponse Response { get; set; }
        public bool Success { get; set; }
    }
}
