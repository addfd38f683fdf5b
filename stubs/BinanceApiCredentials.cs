// Replacement for Binance.Net: the API key and secret that sign account and trading calls.
namespace Binance.Net.Objects
{
    public class BinanceApiCredentials
    {
        public string Key { get; }
        public string Secret { get; }

        public BinanceApiCredentials(string key, string secret)
        {
            Key = key;
            Secret = secret;
        }
    }
}
