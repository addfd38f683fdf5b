// Replacement for Binance.Net: the enums Binance BOT 2 uses, with every status Binance sends.
namespace Binance.Net.Enums
{
    public enum OrderSide { Buy, Sell }

    public enum SpotOrderType { Limit, Market }

    public enum TimeInForce { GoodTillCanceled }

    public enum OrderResponseType { Full }

    public enum OrderStatus { New, PartiallyFilled, Filled, Canceled, PendingCancel, Rejected, Expired, ExpiredInMatch }

    public enum SymbolStatus { PreTrading, Trading, PostTrading, EndOfDay, Halt, AuctionMatch, Break }
}
