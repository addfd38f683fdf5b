// Replacement for Binance.Net (CryptoExchange.Net's call result): what a call to Binance answered.
namespace CryptoExchange.Net.Objects
{
    public class WebCallResult<T>
    {
        public T Data { get; }
        public Error Error { get; }
        public bool Success => Error == null;

        public WebCallResult(T data, Error error)
        {
            Data = data;
            Error = error;
        }
    }

    public class Error
    {
        public string Message { get; }

        public Error(string message)
        {
            Message = message;
        }
    }
}
