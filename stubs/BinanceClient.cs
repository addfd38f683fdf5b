// Replacement for Binance.Net: a client of Binance's public REST API with only the calls Binance BOT 2 makes.
// A call never throws and its task never faults: an error answer or a failed connection gives Data default and Error set.
// Every await uses ConfigureAwait(false), as the program waits for the tasks on its UI thread.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Binance.Net.Enums;
using Binance.Net.Objects;
using Binance.Net.Objects.Models.Spot;
using CryptoExchange.Net.Objects;
using Newtonsoft.Json.Linq;

namespace Binance.Net.Clients
{
    public class BinanceClient : IDisposable
    {
        readonly HttpClient http = new() { BaseAddress = new Uri("https://api.binance.com") };
        BinanceApiCredentials credentials;

        public BinanceClientSpotApi SpotApi { get; }

        public BinanceClient()
        {
            SpotApi = new BinanceClientSpotApi(this);
        }

        public void SetApiCredentials(BinanceApiCredentials credentials) => this.credentials = credentials;

        public void Dispose() => http.Dispose();

        internal async Task<WebCallResult<T>> SendAsync<T>(HttpMethod method, string path, string query, Func<JToken, T> map, bool signed = false, long? receiveWindow = null)
        {
            try
            {
                if (signed)
                {
                    query += (query == "" ? "" : "&") + "timestamp=" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + (receiveWindow == null ? "" : "&recvWindow=" + receiveWindow);
                    using HMACSHA256 hmac = new(Encoding.UTF8.GetBytes(credentials.Secret));
                    query += "&signature=" + string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(query)).Select(b => b.ToString("x2")));
                }
                using HttpRequestMessage request = new(method, path + (query == "" ? "" : "?" + query));
                if (signed) request.Headers.Add("X-MBX-APIKEY", credentials.Key);
                using HttpResponseMessage response = await http.SendAsync(request).ConfigureAwait(false);
                JToken json = JToken.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                if (!response.IsSuccessStatusCode) return new WebCallResult<T>(default, new Error((string)json["msg"]));
                return new WebCallResult<T>(map(json), null);
            }
            catch (Exception ex) { return new WebCallResult<T>(default, new Error(ex.Message)); }
        }

        internal static decimal Number(JToken token) => decimal.Parse((string)token, NumberStyles.Float, CultureInfo.InvariantCulture);

        internal static string Text(decimal number) => number.ToString(CultureInfo.InvariantCulture);

        internal static DateTime Time(JToken token) => DateTimeOffset.FromUnixTimeMilliseconds((long)token).UtcDateTime;

        internal static TEnum Status<TEnum>(JToken token) where TEnum : struct => (TEnum)Enum.Parse(typeof(TEnum), ((string)token).Replace("_", ""), true);
    }

    public class BinanceClientSpotApi
    {
        public BinanceClientSpotApiExchangeData ExchangeData { get; }
        public BinanceClientSpotApiAccount Account { get; }
        public BinanceClientSpotApiTrading Trading { get; }

        internal BinanceClientSpotApi(BinanceClient client)
        {
            ExchangeData = new BinanceClientSpotApiExchangeData(client);
            Account = new BinanceClientSpotApiAccount(client);
            Trading = new BinanceClientSpotApiTrading(client);
        }
    }

    public class BinanceClientSpotApiExchangeData
    {
        readonly BinanceClient client;

        internal BinanceClientSpotApiExchangeData(BinanceClient client) => this.client = client;

        /// <summary>Data is the round trip in ms.</summary>
        public Task<WebCallResult<long>> PingAsync()
        {
            Stopwatch watch = Stopwatch.StartNew();
            return client.SendAsync(HttpMethod.Get, "/api/v3/ping", "", json => watch.ElapsedMilliseconds);
        }

        public Task<WebCallResult<DateTime>> GetServerTimeAsync() =>
            client.SendAsync(HttpMethod.Get, "/api/v3/time", "", json => BinanceClient.Time(json["serverTime"]));

        public Task<WebCallResult<BinanceExchangeInfo>> GetExchangeInfoAsync() =>
            client.SendAsync(HttpMethod.Get, "/api/v3/exchangeInfo", "", json => new BinanceExchangeInfo
            {
                Symbols = json["symbols"].Select(symbol => new BinanceSymbol
                {
                    Name = (string)symbol["symbol"],
                    BaseAsset = (string)symbol["baseAsset"],
                    QuoteAsset = (string)symbol["quoteAsset"],
                    Status = BinanceClient.Status<SymbolStatus>(symbol["status"]),
                    Filters = symbol["filters"].Select(Filter).ToList()
                }).ToList()
            });

        /// <summary>
        /// This stub keeps only the tick size, step size and minimum notional; Binance.Net also
        /// fills the other limits, such as the minimum and maximum price, and maps more filter
        /// kinds to their own classes, where any other type here comes back as the bare base
        /// filter.
        /// </summary>
        static BinanceSymbolFilter Filter(JToken filter) => (string)filter["filterType"] switch
        {
            "PRICE_FILTER" => new BinanceSymbolPriceFilter { TickSize = BinanceClient.Number(filter["tickSize"]) },
            "LOT_SIZE" => new BinanceSymbolLotSizeFilter { StepSize = BinanceClient.Number(filter["stepSize"]) },
            "NOTIONAL" or "MIN_NOTIONAL" => new BinanceSymbolMinNotionalFilter { MinNotional = BinanceClient.Number(filter["minNotional"]) },
            _ => new BinanceSymbolFilter()
        };

        /// <summary>
        /// Only the two best prices are set in this stub; Binance.Net's BinanceBookPrice also
        /// carries the symbol and the quantities at those prices.
        /// </summary>
        public Task<WebCallResult<BinanceBookPrice>> GetBookPriceAsync(string symbol) =>
            client.SendAsync(HttpMethod.Get, "/api/v3/ticker/bookTicker", "symbol=" + symbol, json => new BinanceBookPrice
            {
                BestAskPrice = BinanceClient.Number(json["askPrice"]),
                BestBidPrice = BinanceClient.Number(json["bidPrice"])
            });
    }

    public class BinanceClientSpotApiAccount
    {
        readonly BinanceClient client;

        internal BinanceClientSpotApiAccount(BinanceClient client) => this.client = client;

        public Task<WebCallResult<BinanceAccountInfo>> GetAccountInfoAsync(long? receiveWindow = null) =>
            client.SendAsync(HttpMethod.Get, "/api/v3/account", "", json => new BinanceAccountInfo
            {
                Balances = json["balances"].Select(balance => new BinanceBalance
                {
                    Asset = (string)balance["asset"],
                    Available = BinanceClient.Number(balance["free"]),
                    Locked = BinanceClient.Number(balance["locked"])
                }).ToList()
            }, true, receiveWindow);
    }

    public class BinanceClientSpotApiTrading
    {
        readonly BinanceClient client;

        internal BinanceClientSpotApiTrading(BinanceClient client) => this.client = client;

        /// <summary>For a market order Price is the average price it filled at.</summary>
        public Task<WebCallResult<BinancePlacedOrder>> PlaceOrderAsync(string symbol, OrderSide side, SpotOrderType type, decimal? quantity = null, decimal? price = null, TimeInForce? timeInForce = null, OrderResponseType? orderResponseType = null)
        {
            string query = "symbol=" + symbol + "&side=" + side.ToString().ToUpperInvariant() + "&type=" + type.ToString().ToUpperInvariant()
                + (quantity == null ? "" : "&quantity=" + BinanceClient.Text(quantity.Value))
                + (price == null ? "" : "&price=" + BinanceClient.Text(price.Value))
                + (timeInForce == null ? "" : "&timeInForce=GTC")
                + (orderResponseType == null ? "" : "&newOrderRespType=" + orderResponseType.ToString().ToUpperInvariant());
            return client.SendAsync(HttpMethod.Post, "/api/v3/order", query, json =>
            {
                decimal filled = BinanceClient.Number(json["executedQty"]);
                return new BinancePlacedOrder
                {
                    Id = (long)json["orderId"],
                    Symbol = (string)json["symbol"],
                    CreateTime = BinanceClient.Time(json["transactTime"]),
                    QuantityFilled = filled,
                    Price = type == SpotOrderType.Market && filled != 0 ? BinanceClient.Number(json["cummulativeQuoteQty"]) / filled : BinanceClient.Number(json["price"])
                };
            }, true);
        }

        public Task<WebCallResult<BinanceOrder>> GetOrderAsync(string symbol, long orderId) =>
            client.SendAsync(HttpMethod.Get, "/api/v3/order", "symbol=" + symbol + "&orderId=" + orderId, json => new BinanceOrder
            {
                Symbol = (string)json["symbol"],
                Status = BinanceClient.Status<OrderStatus>(json["status"]),
                UpdateTime = BinanceClient.Time(json["updateTime"]),
                QuantityFilled = BinanceClient.Number(json["executedQty"]),
                Price = BinanceClient.Number(json["price"])
            }, true);

        /// <summary>Data is the status of the canceled order.</summary>
        public Task<WebCallResult<OrderStatus>> CancelOrderAsync(string symbol, long orderId) =>
            client.SendAsync(HttpMethod.Delete, "/api/v3/order", "symbol=" + symbol + "&orderId=" + orderId, json => BinanceClient.Status<OrderStatus>(json["status"]), true);
    }
}
