// Replacement for Binance.Net: the spot models that Binance BOT 2 reads.
using System;
using System.Collections.Generic;
using Binance.Net.Enums;

namespace Binance.Net.Objects.Models.Spot
{
    public class BinanceExchangeInfo
    {
        public IEnumerable<BinanceSymbol> Symbols { get; set; }
    }

    public class BinanceSymbol
    {
        public string Name { get; set; }
        public string BaseAsset { get; set; }
        public string QuoteAsset { get; set; }
        public SymbolStatus Status { get; set; }
        /// <summary>
        /// This stub has only the list, while Binance.Net's BinanceSymbol also offers properties
        /// such as PriceFilter and LotSizeFilter that pick the matching filter out of this list.
        /// </summary>
        public IEnumerable<BinanceSymbolFilter> Filters { get; set; }
    }

    public class BinanceSymbolFilter { }

    public class BinanceSymbolPriceFilter : BinanceSymbolFilter
    {
        public decimal TickSize { get; set; }
    }

    public class BinanceSymbolLotSizeFilter : BinanceSymbolFilter
    {
        public decimal StepSize { get; set; }
    }

    public class BinanceSymbolMinNotionalFilter : BinanceSymbolFilter
    {
        public decimal MinNotional { get; set; }
    }

    public class BinanceBookPrice
    {
        public decimal BestAskPrice { get; set; }
        public decimal BestBidPrice { get; set; }
    }

    public class BinanceAccountInfo
    {
        public IEnumerable<BinanceBalance> Balances { get; set; }
    }

    public class BinanceBalance
    {
        public string Asset { get; set; }
        public decimal Available { get; set; }
        public decimal Locked { get; set; }
        public decimal Total => Available + Locked;
    }

    public class BinanceOrder
    {
        public string Symbol { get; set; }
        public OrderStatus Status { get; set; }
        public DateTime? UpdateTime { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal Price { get; set; }
    }

    public class BinancePlacedOrder
    {
        public long Id { get; set; }
        public string Symbol { get; set; }
        public DateTime CreateTime { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal Price { get; set; }
    }
}
