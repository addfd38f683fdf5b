/*
 * Runs a Binance spot grid-style trading bot for one symbol from a WPF window. LoadCCL_Click reads
 * API keys from a file and builds the shared client, loads balances and exchange info, and fills
 * the asset list. The asset and coin selections then fix the symbol, and Trade_Click checks funds
 * before Start launches a BackgroundWorker. That worker places a limit buy below and a limit sell
 * above the mid price, then calls NakupCiProdej repeatedly; when one order fills, it re-places
 * both around the fill price. Order ids, price, sizes and decimals are shared through fields.
 * Settings are saved to WSA.txt so a Windows Run entry with "/a" can resume trading when the
 * window activates.
 */
using System;
using System.Windows;
using Binance.Net.Clients;
using Binance.Net.Objects;
using System.Linq;
using System.Threading;
using Binance.Net.Enums;
using Binance.Net.Objects.Models.Spot;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Diagnostics;
using CryptoExchange.Net.Objects;
using System.Reflection;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Documents;
using System.IO;

namespace BinanceBOT
{
    public partial class MainWindow : Window, IDisposable
    {
        #region ...begin
        public static bool
            assetamountinBTC = false;
        /// <summary>
        /// Free (available) balances of asset and coin. They start from the parsed "Free: " labels,
        /// UpgradeFree refreshes them, and every order is checked against them before it is placed.
        /// </summary>
        public static decimal
            assetTradeF = new(),         ///   FREE 
            coinTradeF = new();
        /// <summary>
        /// amountP is the whole position in asset units: asset total plus coin total divided by the
        /// ask price. With asset total 2, coin total 0.5 and ask 0.25, it is 2 + 2 = 4. Each
        /// order's base quantity is a fraction of it.
        /// </summary>
        static decimal
            amountP = new(),
            amountPF = new(),            ///  AMOUNT of TOTAL in asset
            coinP = new();               ///  AMOUNT of TOTAL in coin
        public static string
            assetTrade = "",             ///  for asset    Binance asset short name
            coinTrade = "";              ///  for coin     Binance coin short name
        /// <summary>
        /// Built as asset followed by coin; it also names the CSV trade log file.
        /// </summary>
        static string
            symbolTrade = "";            ///  asset and coin in Binance nomination 1INCHBTC
        /// <summary>
        /// Replaced with the number of decimals in the symbol's lot-size step by Decimal() or Start
        /// before quantities are rounded.
        /// </summary>
        public static int
            assetDecimal = 29;           ///  number of decimals for asset
        /// <summary>
        /// Orders are placed only while quantity times price exceeds this value, which is read from
        /// the symbol's min-notional filter.
        /// </summary>
        public static decimal
            minNotional = new();         ///  minimal order value
        /// <summary>
        /// Replaced with the number of decimals in the symbol's price tick size, and used to round
        /// every order price.
        /// </summary>
        public static int
            priceDecimal = 29;           ///  number of decimals for price
        /// <summary>
        /// In NakupCiProdej, a nonzero value multiplies the quantity of a market order used to
        /// refill the side that lacks funds; 0 disables that refill. HaveYouAmount also uses it to
        /// scale its minimum.
        /// </summary>
        public static int
            reCharge = 3;                ///  number of repeat recharging after sell or buy before end this runway
        /// <summary>
        /// Raised to the power of the count of consecutive fills on one side, so values above 1
        /// grow both quantity and price step on repeated buys or sells; 1.0 keeps them constant.
        /// </summary>
        public static double
            aottt = 1.0,                 ///  1.02   or   1.02^iter  aottt for amont off trade
            pottt = 1.0;                 ///  1.06   or   1.06^iter  pottt for price off trade
        /// <summary>
        /// When true, the worker loop recomputes amountP from current totals once per new day.
        /// </summary>
        public static bool
            allowRecalculate = false;
        /// <summary>
        /// LoadAndTrade sets these according to whether pottt and aottt exceed 1.
        /// </summary>
        public static bool
            aPP = false, aAP = false;
        /// <summary>
        /// repeatTime is in seconds and becomes the worker pause in milliseconds.
        /// priceChancheToTrade is added to 1 to form the price ratio between orders.
        /// amountOfTotalToTrade is the fraction of amountP used per order.
        /// </summary>
        public static double
            repeatTime = 3.0,            ///  time between orders
            priceChancheToTrade = 0.006, ///  width between buy and sell             // Enable change also in startup "/a"
            amountOfTotalToTrade = 0.04; ///  amont off trade from TOTAL                                                                                          
        /// <summary>
        /// Maximum of the progress bar, in milliseconds, matching the pause between passes.
        /// </summary>
        public static double
            timeBarMaximum = 3000;
        /// <summary>
        /// Quantity of the latest replacement order. When either total is below it, NakupCiProdej
        /// waits only one second between passes.
        /// </summary>
        private static decimal
            amountForWait = new();
        #endregion ...end default/starting values
        #region begin
        readonly string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
        /// <summary>
        /// NakupCiProdej takes its trading branch while this is true; Start sets it to true before
        /// the loop.
        /// </summary>
        bool noAmount = true;
        public static bool
            run = false;                 ///  if Start OFF/ON  
        /// <summary>
        /// Created anew by each Start; Stop cancels it.
        /// </summary>
        private BackgroundWorker _worker = null;
        /// <summary>
        /// Pause in milliseconds between passes of the trading loop.
        /// </summary>
        int wait = 0;
        /// <summary>
        /// repeat is the retry flag shared by the four order-placing methods. cclrun makes the
        /// selection handlers do nothing while lists are rebuilt.
        /// </summary>
        bool repeat = false, cclrun = false;
        /// <summary>
        /// pair holds exchange info used to list quote assets; info holds exchange info read for
        /// the lot, price and notional filters.
        /// </summary>
        private Task<WebCallResult<BinanceExchangeInfo>> pair, info;
        /// <summary>
        /// Working price of the next order, overwritten at each step of the order calculations.
        /// </summary>
        private decimal price = new();
        /// <summary>
        /// Balances ordered for the asset list: non-zero totals first, largest first, then zero
        /// totals alphabetically.
        /// </summary>
        private BinanceBalance[] balance = new BinanceBalance[0];
        /// <summary>
        /// Shared client created by LoadCCL_Click. All authenticated calls go through it, so
        /// loading must happen before trading.
        /// </summary>
        public static BinanceClient binanceClient;
        /// <summary>
        /// Asset and coin totals used for the "Equivalent" labels; UpgradeFree keeps them current.
        /// </summary>
        private static decimal assetTValue, coinTValue;
        /// <summary>
        /// Decimal copies fixed at Start: pctt is the price ratio (1 + width) and actt is the
        /// fraction of amountP per order.
        /// </summary>
        private decimal pctt, actt;
        /// <summary>
        /// Counts of consecutive fills on one side. A fill on one side increments its own count and
        /// resets the other's.
        /// </summary>
        int buy = 0, sell = 0;
        /// <summary>
        /// Day the trace file was last switched. It starts at DateTime's default, so the first loop
        /// pass switches it.
        /// </summary>
        DateTime midnight = new DateTime();
        /// <summary>
        /// Ids of the open limit orders; 0 means no order is on that side.
        /// </summary>
        long sellID = 0, buyID = 0;
        /// <summary>
        /// args[0] is the executable path written to the Run key; args[1] may carry "/a".
        /// </summary>
        static readonly string[] args = Environment.GetCommandLineArgs();
        /// <summary>
        /// The current user's Run key, opened writable so SetOnStartup can add or remove the entry.
        /// </summary>
        static readonly RegistryKey rkApp = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
        /// <summary>
        /// Set once auto-start has run, so later Activated events do not load and trade again.
        /// </summary>
        bool autmatStartRun = false;
        /// <summary>
        /// Reference price shown as the start price. When startPriceBool is true, Start uses it
        /// instead of the live book for the first orders.
        /// </summary>
        public static decimal
            startPrice = new();
        /// <summary>
        /// Latest book-price request, shared by the loading, checking and trading code.
        /// </summary>
        public static Task<WebCallResult<BinanceBookPrice>>
            actualPrice;
        public static string pathAppData;
        /// <summary>
        /// When true, Start keeps startPrice and centers the first orders on it.
        /// </summary>
        public static bool startPriceBool = false;
        #endregion end

        public MainWindow()
        {
            InitializeComponent();
            // The data folder must exist before TraceSetFile builds a log path inside it.
            ExistPathBinanceBOT2();
            TraceSetFile();
            Trace.AutoFlush = true;
            // The checkbox reflects whether the Run entry exists.
            RunOnStartup.IsChecked = IsOnStartup();
            Dispatcher.Invoke(() => Version.Content = "QuavaZa ©2019 ver. " + version);
        }

        /// <summary>
        /// Adds a trace listener that writes to a log file named after the current UTC short date;
        /// the worker calls this again when the day changes.
        /// </summary>
        private void TraceSetFile()
        {
            string traceFile = DateTime.Now.ToUniversalTime().ToShortDateString();
            Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(pathAppData, traceFile + "_ErrorLog.txt"), "myListener"));
        }

        /// <summary>
        /// Uses a "BBOT2" folder under LOCALAPPDATA for the keys, settings, trace and trade files,
        /// and creates it when missing.
        /// </summary>
        private void ExistPathBinanceBOT2()
        {
            pathAppData = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            pathAppData = Path.Combine(pathAppData, "BBOT2");
            if (!Directory.Exists(pathAppData))
            {
                Directory.CreateDirectory(pathAppData);
            }
        }

        /// <summary>
        /// Reads the current book, refreshes the symbol's decimals and minimum, then opens the
        /// Options dialog. It passes the whole position as volume and the smallest tradable
        /// quantity as minimum. Example: minNotional 0.0001 and ask 0.00002 give a minimum of 5
        /// asset units before rounding.
        /// </summary>
        public void Options_Click(object sender, RoutedEventArgs e)
        {
            Task<WebCallResult<BinanceBookPrice>> actualPrice = binanceClient.SpotApi.ExchangeData.GetBookPriceAsync(symbolTrade);
            do
            {
                try
                {
                    // Polls until the request finishes; a failed result shows its message and
                    // leaves the dialog closed.
                    while (!actualPrice.IsCompleted && !actualPrice.IsFaulted) { Wait(500); }
                    if (!actualPrice.Result.Success) { Dispatcher.Invoke(() => Errors.Content = actualPrice.Result.Error.Message); return; }
                }
                catch (Exception er) { Dispatcher.Invoke(() => Errors.Content = er.Message); }
                Wait(3000);
            } while (actualPrice == null);

            // Symbol filters must be current before volume and minimum are rounded below.
            Decimal();

            // volume is the asset total plus the coin total converted at the ask, rounded down to
            // the lot decimals.
            decimal
                volume = RoundDown((amountPF + coinP / actualPrice.Result.Data.BestAskPrice), assetDecimal),
                minimum = RoundDown((minNotional / actualPrice.Result.Data.BestAskPrice), assetDecimal);
            Options options = new(assetTrade, volume, minimum, actualPrice.Result.Data.BestAskPrice);
            options.ShowDialog();
            // Trading is enabled only when no run is active, and the bar is resized to the new
            // pause.
            if (!run)
            {
                Trade.IsEnabled = true;
                TimeBar.Maximum = timeBarMaximum;
            }
        }

        /// <summary>
        /// Pings with a separate unauthenticated client, which the using declaration disposes, and
        /// reports the result in a label.
        /// </summary>
        public void ConnectivityCheck_Click(object sender, RoutedEventArgs e)
        {
            using BinanceClient connect = new BinanceClient();
            Task<WebCallResult<long>> ping = connect.SpotApi.ExchangeData.PingAsync();
            while (!ping.IsCompleted && !ping.IsFaulted) { Wait(500); }
            if (ping.Result.Success) { LabelChange("Successful!"); } else { LabelChange("Error!"); };
        }

        private void LabelChange(string label)
        {
            // Marshals to the UI thread so it can be called from any thread.
            Dispatcher.Invoke(() => ConnectionOK.Content = label);
        }

        /// <summary>
        /// Resets settings to defaults and builds a new shared client with keys from
        /// account_info.txt. It then loads account balances and exchange info and fills the asset
        /// list. cclrun stays true meanwhile so the selection handlers skip the list clearing.
        /// </summary>
        public void LoadCCL_Click(object sender, RoutedEventArgs e)
        {
            #region begin
            reCharge = 0;
            repeatTime = 30;
            priceChancheToTrade = 0.006;
            amountOfTotalToTrade = 0.04;
            timeBarMaximum = 3000;
            aPP = aAP = allowRecalculate = false;
            cclrun = true;
            // Each load replaces the shared client, so credentials must be set again below.
            binanceClient = new BinanceClient();
            #endregion end

            #region begin
            string apiKey = "", apiSecret = "";
            if (UserApi(ref apiKey, ref apiSecret))
            {
                try
                {
                    BinanceApiCredentials credentials = new BinanceApiCredentials(apiKey, apiSecret);
                    binanceClient.SetApiCredentials(credentials);
                    // Sends a server-time request to confirm the client answers before the
                    // balances are read.
                    Task<WebCallResult<DateTime>> ping = binanceClient.SpotApi.ExchangeData.GetServerTimeAsync();
                    while (!ping.IsCompleted && !ping.IsFaulted) { Wait(500); }
                    Console.WriteLine(ping);
                    if (!ping.IsCompleted) { MessageBox.Show("No correct API keys!"); return; }
                }
                catch (Exception) { MessageBox.Show("No correct API keys!"); return; }
            }
            else return;
            #endregion end
            Task<WebCallResult<BinanceAccountInfo>> binancebalance = null;
            do
            {
                try { binancebalance = binanceClient.SpotApi.Account.GetAccountInfoAsync(); }
                catch (Exception) { if (binancebalance != null) { Dispatcher.Invoke(() => Errors.Content = binancebalance.Result.Error.Message); } }
                while (!binancebalance.IsCompleted && !binancebalance.IsFaulted) { Wait(500); }
                // A failed account request is treated as bad keys, and loading stops.
                if (!binancebalance.Result.Success) { MessageBox.Show("No correct API keys!"); return; }
            } while (!binancebalance.IsCompleted);
            int n = binancebalance.Result.Data.Balances.Count();
            // balance has one slot per account balance; the loops below fill every slot.
            Asset.Items.Clear(); Coin.Items.Clear(); balance = new BinanceBalance[n];

            // Requests exchange info every 2.5 seconds until data arrives; Result blocks until
            // each request finishes.
            while (pair == null || pair.Result.Data == null) { pair = binanceClient.SpotApi.ExchangeData.GetExchangeInfoAsync(); Wait(2500); }
            if (!pair.IsCompleted) { Dispatcher.Invoke(() => Errors.Content = pair.Result.Error.Message); return; }
            int x = pair.Result.Data.Symbols.Count();

            // Two copies are sorted differently: by name, and by total descending. Example: BTC
            // 0.5, ETH 2, XRP 0, ADA 0 give the list ETH, BTC, ADA, XRP.
            BinanceBalance[] balanceF = binancebalance.Result.Data.Balances.ToArray();
            BinanceBalance[] balanceST = binancebalance.Result.Data.Balances.ToArray();
            Array.Sort(balanceST, delegate (BinanceBalance user1, BinanceBalance user2) { return user1.Asset.CompareTo(user2.Asset); });
            Array.Sort(balanceF, delegate (BinanceBalance user1, BinanceBalance user2) { return user2.Total.CompareTo(user1.Total); });
            int j = 0;
            for (int i = 0; i < n; i++) { if (balanceF[i].Total > 0) { balance[j++] = balanceF[i]; } }
            for (int i = 0; i < n; i++) { if (balanceST[i].Total == 0) { balance[j++] = balanceST[i]; } }
            for (int i = 0; i < n; i++) { Asset.Items.Add(balance[i].Asset); }
            cclrun = false;
        }

        /// <summary>
        /// Takes the API key from the first line of account_info.txt and the secret from the
        /// second. A missing file or an empty line shows a message and returns false.
        /// </summary>
        public bool UserApi(ref string Apik, ref string Apis)
        {
            string acinfo = Path.Combine(pathAppData, "account_info.txt");
            if (File.Exists(acinfo))
            {
                using StreamReader file = new(acinfo);
                Apik = file.ReadLine();
                Apis = file.ReadLine();

                if (Apik == "" || Apis == "") { MessageBox.Show("No correct API keys!"); return false; }
                return true;
            }
            MessageBox.Show("No correct API keys!");
            return false;
        }

        /// <summary>
        /// Shows the chosen asset's balances, stores its total and name, and lists as coins the
        /// quote assets of every trading symbol whose base is that asset. Trading and options stay
        /// disabled until a coin is chosen.
        /// </summary>
        public void Asset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cclrun) { }
            else
            {
                // Guards the Coin list rebuild so Coin_SelectionChanged ignores the selection
                // changes it causes.
                cclrun = true;
                Symbol.Content = ""; Trade.IsEnabled = false;
                Options.IsEnabled = false;
                string baseAsset;
                for (int i = 0; i < balance.Length; i++)
                {
                    // Comparing against every balance keeps the last match; asset names are
                    // unique, so there is one.
                    if (Asset.SelectedValue.ToString() == balance[i].Asset)
                    {
                        AssetF.Content = "Free: " + balance[i].Available;
                        AssetL.Content = "Lock: " + balance[i].Locked;
                        AssetT.Content = "Total: " + balance[i].Total;
                        amountPF = balance[i].Total;
                        assetTrade = Asset.SelectedValue.ToString();
                    }
                }
                Coin.Items.Clear();
                for (int i = 0; i < pair.Result.Data.Symbols.Count(); i++)
                {
                    baseAsset = pair.Result.Data.Symbols.ElementAt(i).BaseAsset;
                    if (baseAsset == Asset.SelectedValue.ToString())
                    {
                        // Only symbols with Trading status are offered, so halted pairs cannot be
                        // picked.
                        if (pair.Result.Data.Symbols.ElementAt(i).Status == SymbolStatus.Trading)
                            Coin.Items.Add(pair.Result.Data.Symbols.ElementAt(i).QuoteAsset);
                    }
                }
                cclrun = false;
            }
        }

        /// <summary>
        /// Finds the chosen coin's balance, shows it, and forms symbolTrade as asset followed by
        /// coin, the base-then-quote order used in symbol names. It then enables Options.
        /// </summary>
        public void Coin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cclrun) { }
            else
            {
                // Asset.Items was filled from balance in the same order, so its count is a valid
                // bound for balance.
                for (int i = 0; i < Asset.Items.Count; i++)
                {
                    try
                    {
                        if (Coin.SelectedValue.ToString() == balance[i].Asset)
                        {
                            CoinF.Content = "Free: " + balance[i].Available;
                            CoinL.Content = "Lock: " + balance[i].Locked;
                            CoinT.Content = "Total: " + balance[i].Total;
                            coinP = balance[i].Total;
                            Symbol.Content = Asset.SelectedValue.ToString() + Coin.SelectedValue.ToString();
                            symbolTrade = Symbol.Content.ToString();
                            Options.IsEnabled = true;
                        }
                    }
                    catch (Exception ex) { Dispatcher.Invoke(() => Errors.Content = ex.Message); return; }
                }
            }
        }   

        #region Trade 
        /// <summary>
        /// Starts trading only when HaveYouAmount finds enough value. It locks the selection
        /// controls and records the starting totals.
        /// </summary>
        public void Trade_Click(object sender, RoutedEventArgs e)
        {
            if (HaveYouAmount(Asset.SelectedValue.ToString(), Coin.SelectedValue.ToString(), AssetF.Content.ToString(), CoinF.Content.ToString()))
            {
                run = true; 
                Trade.IsEnabled = false; StopButton.IsEnabled = true; Asset.IsEnabled = false; Coin.IsEnabled = false; ConnectivityCheck.IsEnabled = false; LoadCCL.IsEnabled = false; 
                LLS.IsEnabled = false; 
                TotalStartAsset.Content = AssetT.Content; TotalStartCoin.Content = CoinT.Content; 
                // Substring(7) removes the "Total: " prefix. Example: "Total: 1.5" becomes 1.5.
                assetTValue = decimal.Parse(AssetT.Content.ToString().Substring(7)); 
                coinTValue = decimal.Parse(CoinT.Content.ToString().Substring(7)); 
                Dispatcher.Invoke(() => Errors.Content = "");
                // Free amounts go in as label text; Start removes their "Free: " prefix.
                Start(Asset.SelectedValue.ToString(), Coin.SelectedValue.ToString(), AssetF.Content.ToString(), CoinF.Content.ToString(), repeatTime, priceChancheToTrade, amountOfTotalToTrade); 
            }
        }
        /// <summary>
        /// Clearing run makes any running Wait return at once, and Stop asks the worker loop to
        /// end. Open orders are then cancelled, balances reloaded and labels cleared.
        /// </summary>
        public void Stop_Click(object sender, RoutedEventArgs e)
        {
            run = false;
            Stop();
            
            StopButton.IsEnabled = false; 
            Trade.IsEnabled = true; Asset.IsEnabled = true; Coin.IsEnabled = true; LLS.IsEnabled = true; ConnectivityCheck.IsEnabled = true; LoadCCL.IsEnabled = true;
            TotalStartAsset.Content = ""; TotalStartCoin.Content = "";
            // Keeps the last traded price as startPrice unless the label shows the zero
            // placeholder.
            if (LastPrice.Content.ToString() != "0,00000000") { startPrice = Convert.ToDecimal(LastPrice.Content.ToString()); }
            // Cancel requests are sent without waiting for their results.
            if (buyID != 0) binanceClient.SpotApi.Trading.CancelOrderAsync(symbolTrade, buyID);
            if (sellID != 0) binanceClient.SpotApi.Trading.CancelOrderAsync(symbolTrade, sellID);
            UpgradeFree();
            CAsk.Content = ""; 
            CBid.Content = ""; 
            Quantity.Content = "";
        }
        /// <summary>
        /// Saves the settings to WSA.txt, then runs the trading loop on a BackgroundWorker. The
        /// loop reads the book and filters, places the first buy and sell around the mid price, and
        /// calls NakupCiProdej until cancellation. It then cancels any open orders.
        /// </summary>
        public void Start(string ass, string coi, string assh, string coih, double wt, double pcttx, double aotttx)
        {
            WriteStartupArguments();
            _worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            _worker.DoWork += (state, args) =>
            {
                assetTrade = ass;
                coinTrade = coi;
                // wt is in seconds. Example: 3.0 gives a 3000 ms pause.
                wait = (int)(wt * 1000);
                // Substring(6) removes the "Free: " prefix from the label text.
                assetTradeF = decimal.Parse(assh.Substring(6));
                coinTradeF = decimal.Parse(coih.Substring(6));
                actualPrice = null;
                
                symbolTrade = assetTrade + coinTrade;
                // Writes a header row into the symbol's CSV trade log.
                string zap = "Date and time;Sell/Buy;Symbol;Quantity;Price";
                WriteSB(zap);
                // Retries the book request until it succeeds; errors are shown and the request
                // repeats.
                do
                {
                    try
                    {
                        actualPrice = binanceClient.SpotApi.ExchangeData.GetBookPriceAsync(symbolTrade);
                        while (!actualPrice.IsCompleted && !actualPrice.IsFaulted) { Wait(500); }
                    }
                    catch (Exception ex) { Dispatcher.Invoke(() => Errors.Content = ex.Message); }
                } while (!actualPrice.Result.Success);

                // Example: asset total 2, coin total 0.5, ask 0.25 give amountP = 4 asset units.
                amountP = amountPF + coinP / actualPrice.Result.Data.BestAskPrice;
                if (!startPriceBool) startPrice = actualPrice.Result.Data.BestAskPrice; 
                Dispatcher.Invoke(() => LastPrice.Content = startPrice.ToString());
                Dispatcher.Invoke(() => StartPrice.Content = startPrice.ToString());
                // Shows the starting holdings valued entirely in asset and entirely in coin at
                // startPrice.
                Dispatcher.Invoke(() => StartValueInAsset.Content = "Equivalent: " + RoundDown(assetTValue + coinTValue / startPrice, GetDecimals(assetTValue)) + " " + assetTrade);
                Dispatcher.Invoke(() => StartValueInCoin.Content = "Equivalent: " + RoundDown(assetTValue * startPrice + coinTValue, GetDecimals(coinTValue)) + " " + coinTrade);

                do
                {
                    try
                    {
                        info = binanceClient.SpotApi.ExchangeData.GetExchangeInfoAsync();
                        while (!info.IsCompleted && !info.IsFaulted) { Wait(500); }
                    }
                    catch (Exception ex) { Dispatcher.Invoke(() => Errors.Content = ex.Message); }
                } while (!info.Result.Success);
                int n = info.Result.Data.Symbols.Count();
                // Setting i to n ends the search after the first matching symbol.
                for (int i = 0; i < n; i++)
                {
                    if (info.Result.Data.Symbols.ElementAt(i).Name == symbolTrade)
                    {
                        BinanceSymbolLotSizeFilter a = info.Result.Data.Symbols.ElementAt(i).Filters.OfType<BinanceSymbolLotSizeFilter>().First();
                        assetDecimal = GetDecimals(a.StepSize);
                        BinanceSymbolMinNotionalFilter b = info.Result.Data.Symbols.ElementAt(i).Filters.OfType<BinanceSymbolMinNotionalFilter>().First();
                        minNotional = b.MinNotional;
                        BinanceSymbolPriceFilter d = info.Result.Data.Symbols.ElementAt(i).Filters.OfType<BinanceSymbolPriceFilter>().First();
                        priceDecimal = GetDecimals(d.TickSize);
                        i = n;
                    }
                }
                // Overwrites both sides of the book so the mid price below equals startPrice.
                if (startPriceBool) { actualPrice.Result.Data.BestAskPrice = startPrice; actualPrice.Result.Data.BestBidPrice = startPrice; }

                // Example: bid 99, ask 101 and 2 price decimals give pricex 100. With aotttx 0.04
                // and amountP 4, amountx is 0.16.
                decimal pricex = RoundDown((actualPrice.Result.Data.BestAskPrice + actualPrice.Result.Data.BestBidPrice) / 2, priceDecimal);
                decimal amountx = RoundDown((amountP * (decimal)aotttx), assetDecimal);
                noAmount = true;
                // pcttx becomes the ratio, e.g. 0.006 becomes 1.006, so the buy price is 100 /
                // 1.006 = 99.4036, rounded down to 99.40.
                price = RoundDown(pricex / (decimal)(pcttx += 1.0), priceDecimal);

                // The buy is placed only if its value is above minNotional and below the free
                // coin. Example: 0.16 × 99.40 = 15.904 must fit. Otherwise no buy id is kept.
                if (minNotional < amountx * price && amountx * price < coinTradeF) { CommBuy(amountx, price); } else { buyID = 0; }
                // Mirrors the buy around the mid: 100 + (100 − 99.40) = 100.60.
                price = pricex + (pricex - price);
                // The sell needs its value above minNotional and its quantity below the free
                // asset.
                if (minNotional < amountx * price && amountx < assetTradeF) { CommSell(amountx, price); } else { sellID = 0; };
                actt = (decimal)aotttx;
                // pcttx already holds 1 + width here, so pctt is the ratio, not the width.
                pctt = (decimal)pcttx;
                sell = 0; buy = 0;
                while (!_worker.CancellationPending)
                {
                    do
                    {
                        try
                        {
                            actualPrice = binanceClient.SpotApi.ExchangeData.GetBookPriceAsync(symbolTrade);
                            while (!actualPrice.IsCompleted && !actualPrice.IsFaulted) { Wait(500); }
                        }
                        catch (Exception ex) { Dispatcher.Invoke(() => Errors.Content = ex.Message); }
                    } while (!actualPrice.Result.Success);

                    // One pass checks both orders and, after a fill, re-places them.
                    NakupCiProdej(actualPrice.Result.Data.BestBidPrice, actualPrice.Result.Data.BestAskPrice); 

                    // Once per new day the trace file changes and, if allowed, the position size
                    // is recomputed at the current ask.
                    if (midnight.Date < DateTime.Now.Date)
                    {
                        TraceSetFile();
                        midnight = DateTime.Now;
                        if (allowRecalculate) { amountP = amountPF + coinP / actualPrice.Result.Data.BestAskPrice; }
                    }
                }
                // Orders still open when the loop ends are cancelled without waiting for the
                // result.
                if (buyID != 0) binanceClient.SpotApi.Trading.CancelOrderAsync(symbolTrade, buyID);
                if (sellID != 0) binanceClient.SpotApi.Trading.CancelOrderAsync(symbolTrade, sellID);
            };
            _worker.RunWorkerAsync(); 
        }
        public void Stop()
        {
            // Only requests cancellation; the worker loop sees it on its next pass.
            _worker.CancelAsync();
        }
        #endregion Trade 

        /// <summary>
        /// Reads exchange info until it succeeds, then takes lot-step decimals, min notional and
        /// tick decimals from the symbolTrade entry. Options_Click and LoadAndTrade call it before
        /// rounding.
        /// </summary>
        public void Decimal()
        {
            do
            {
                try
                {
                    info = binanceClient.SpotApi.ExchangeData.GetExchangeInfoAsync();
                    while (!info.IsCompleted && !info.IsFaulted) { Wait(500); }
                }
                catch (Exception ex) { Dispatcher.Invoke(() => Errors.Content = ex.Message); }
            } while (!info.Result.Success);
            int n = info.Result.Data.Symbols.Count();
            for (int i = 0; i < n; i++)
            {
                if (info.Result.Data.Symbols.ElementAt(i).Name == symbolTrade)
                {
                    BinanceSymbolLotSizeFilter a = info.Result.Data.Symbols.ElementAt(i).Filters.OfType<BinanceSymbolLotSizeFilter>().First();
                    assetDecimal = GetDecimals(a.StepSize);

                    BinanceSymbolMinNotionalFilter b = info.Result.Data.Symbols.ElementAt(i).Filters.OfType<BinanceSymbolMinNotionalFilter>().First();
                    minNotional = b.MinNotional;

                    BinanceSymbolPriceFilter c = info.Result.Data.Symbols.ElementAt(i).Filters.OfType<BinanceSymbolPriceFilter>().First();
                    priceDecimal = GetDecimals(c.TickSize);

                    i = n;
                }
            }
        }

        /// <summary>
        /// Multiplies by 10 until no fraction remains and counts the steps. Example: 0.001 goes to
        /// 0.01, 0.1, then 1, giving 3. Whole numbers, including 1.00000000, give 0.
        /// </summary>
        public int GetDecimals(decimal n, int decimals = 0) => n % 1 != 0 ? GetDecimals(n * 10, decimals + 1) : decimals;

        #region NakupCiProdej
        /// <summary>
        /// One trading step. It refreshes balances and polls both open orders. When the buy is
        /// filled, it places the next buy one step lower and a new sell one step above the fill;
        /// when the sell is filled, it does the mirror image. Quantity and step grow with aottt and
        /// pottt over consecutive same-side fills. It then updates labels and waits before the next
        /// pass.
        /// </summary>
        public void NakupCiProdej(decimal bidPrice, decimal askPrice)
        {
            decimal lastPrice = new();
            if (noAmount)
            {
                Task<WebCallResult<BinanceOrder>> currentBuyUpdate = null, currentSellUpdate = null;
                bool ok = false;
                string zap = "";
                UpgradeFree();
                try
                {
                    // Repeats the status queries, with a three-second pause, until each requested
                    // query has finished.
                    do
                    {
                        if (buyID != 0)
                        {
                            currentBuyUpdate = binanceClient.SpotApi.Trading.GetOrderAsync(symbolTrade, buyID);
                            while (!currentBuyUpdate.IsCompleted && !currentBuyUpdate.IsFaulted) { Wait(500); }
                            ok = currentBuyUpdate.IsCompleted;
                        }
                        else { ok = true; }
                        if (sellID != 0)
                        {
                            currentSellUpdate = binanceClient.SpotApi.Trading.GetOrderAsync(symbolTrade, sellID);
                            while (!currentSellUpdate.IsCompleted && !currentSellUpdate.IsFaulted) { Wait(500); }
                            ok = ok && currentSellUpdate.IsCompleted;
                       }
                        Wait(3000);
                    } while (!ok);
                }
                catch (Exception ex) { Dispatcher.Invoke(() => Errors.Content = ex.Message); }
                // A filled buy is checked first; the sell branch runs only when the buy was not
                // filled.
                if (buyID != 0 && currentBuyUpdate.Result.Data != null && currentBuyUpdate.Result.Data.Status == OrderStatus.Filled)
                {
                    zap = currentBuyUpdate.Result.Data.UpdateTime.Value.ToUniversalTime().ToShortDateString() + " " + currentBuyUpdate.Result.Data.UpdateTime.Value.ToUniversalTime().ToShortTimeString() + ":; Buy:;" + currentBuyUpdate.Result.Data.Symbol + ";" + currentBuyUpdate.Result.Data.QuantityFilled + ";" + currentBuyUpdate.Result.Data.Price;
                    WriteSB(zap);
                    buy++;
                    sell = 0;
                    // Keeps the current sell id, because CommSellRefresh below stores its market
                    // order's id in sellID.
                    long b = sellID;
                    lastPrice = currentBuyUpdate.Result.Data.Price;
                    // Example: amountP 4, actt 0.04, aottt 1.02 and the second buy in a row give
                    // 0.16 × 1.0404 = 0.166464, rounded up to the lot decimals.
                    decimal qB = RoundUp(amountP * actt * (decimal)Math.Pow(aottt, buy), assetDecimal);
                    // Example: last 100, pctt 1.006, pottt 1 give a step of 100 − 99.4036 =
                    // 0.5964, rounded up to 0.60, so the price is 99.40.
                    price = lastPrice - RoundUp((lastPrice - lastPrice / pctt) * (decimal)Math.Pow(pottt, buy), priceDecimal);
                    do
                    {
                        // When the new buy fits the free coin, it is placed and the saved sell id
                        // is restored.
                        if (minNotional < qB * price && qB * price < coinTradeF && buyID != 0) { CommBuy(qB, price); sellID = b; break; }
                        else if (reCharge != 0)
                        {
                            // Otherwise it sells qB × reCharge at market to raise coin, e.g. 0.16
                            // × 3 = 0.48. It recomputes the price from the returned price, waits,
                            // refreshes balances, and checks again.
                            lastPrice = CommSellRefresh(qB * reCharge);
                            price = lastPrice - RoundUp((lastPrice - lastPrice / pctt) * (decimal)Math.Pow(pottt, buy), priceDecimal);
                            Wait(5000);
                            UpgradeFree();
                        }
                        else { buyID = 0; break; }
                   } while (true);
                    // The old sell is cancelled; any fill it had is logged first, because a new
                    // sell replaces it.
                    if (sellID != 0 && currentSellUpdate.Result.Data != null)
                    {
                        if (currentSellUpdate.Result.Data.Status == OrderStatus.PartiallyFilled || currentSellUpdate.Result.Data.Status == OrderStatus.Filled)
                        { zap = currentSellUpdate.Result.Data.UpdateTime.Value.ToUniversalTime().ToShortDateString() + " " + currentSellUpdate.Result.Data.UpdateTime.Value.ToUniversalTime().ToShortTimeString() + ":; Sell:;" + currentSellUpdate.Result.Data.Symbol + ";" + currentSellUpdate.Result.Data.QuantityFilled + ";" + currentSellUpdate.Result.Data.Price; WriteSB(zap); }
                        binanceClient.SpotApi.Trading.CancelOrderAsync(symbolTrade, sellID);
                    }
                    // The new sell sits one ratio above the fill, e.g. 100 × 1.006 = 100.60, with
                    // the base quantity unscaled by aottt.
                    price = RoundUp(lastPrice * pctt, priceDecimal);
                    CommSell(RoundUp(amountP * actt, assetDecimal), price);
                    // Balances below this quantity shorten the next pause.
                    amountForWait = qB;
                }
                else if (sellID != 0 && currentSellUpdate.Result.Data != null && currentSellUpdate.Result.Data.Status == OrderStatus.Filled)
                {
                    zap = currentSellUpdate.Result.Data.UpdateTime.Value.ToUniversalTime().ToShortDateString() + " " + currentSellUpdate.Result.Data.UpdateTime.Value.ToUniversalTime().ToShortTimeString() + ":; Sell:;" + currentSellUpdate.Result.Data.Symbol + ";" + currentSellUpdate.Result.Data.QuantityFilled + ";" + currentSellUpdate.Result.Data.Price;
                    WriteSB(zap);
                    sell++;
                    buy = 0;
                    // Mirror of the buy branch: keeps the buy id, which CommBuyRefresh would
                    // overwrite.
                    long s = buyID;
                    lastPrice = currentSellUpdate.Result.Data.Price;
                    decimal qS = RoundUp(amountP * actt * (decimal)Math.Pow(aottt, sell), assetDecimal);
                    // Example: last 100 gives the next sell at 100 + 0.60 = 100.60.
                    price = lastPrice + RoundUp((lastPrice - lastPrice / pctt) * (decimal)Math.Pow(pottt, sell), priceDecimal);
                    do
                    {
                        // The sell needs enough free asset; when it is placed, the saved buy id is
                        // restored.
                        if (minNotional < qS * price && qS < assetTradeF && sellID != 0) { CommSell(qS, price); buyID = s; break; }
                        else if (reCharge != 0)
                        {
                            // Buys qS × reCharge at market to raise asset, then retries with a
                            // price based on that order.
                            lastPrice = CommBuyRefresh(qS * reCharge);
                            price = lastPrice + RoundUp((lastPrice - lastPrice / pctt) * (decimal)Math.Pow(pottt, sell), priceDecimal);
                            Wait(5000);
                            UpgradeFree();
                        }
                        else { sellID = 0; break; }
                    } while (true);
                    if (buyID != 0 && currentBuyUpdate.Result.Data != null)
                    {
                        if (currentBuyUpdate.Result.Data.Status == OrderStatus.PartiallyFilled || currentBuyUpdate.Result.Data.Status == OrderStatus.Filled)
                        { zap = currentBuyUpdate.Result.Data.UpdateTime.Value.ToUniversalTime().ToShortDateString() + " " + currentBuyUpdate.Result.Data.UpdateTime.Value.ToUniversalTime().ToShortTimeString() + ":; Buy:;" + currentBuyUpdate.Result.Data.Symbol + ";" + currentBuyUpdate.Result.Data.QuantityFilled + ";" + currentBuyUpdate.Result.Data.Price; WriteSB(zap); }
                        binanceClient.SpotApi.Trading.CancelOrderAsync(symbolTrade, buyID);
                    }
                    // The new buy sits one ratio below the fill, e.g. 100 / 1.006 rounded down to
                    // 99.40.
                    price = RoundDown(lastPrice / pctt, priceDecimal);
                    CommBuy(RoundUp(amountP * actt, assetDecimal), price);
                    amountForWait = qS;
                }
                UpgradeFree();
                Dispatcher.Invoke(() => Stav.Content = " ASK: " + askPrice.ToString() + "\n BID: " + bidPrice.ToString()); 
                // The last-price labels change only after a fill, when lastPrice is nonzero.
                if (lastPrice != 0)
                {
                    Dispatcher.Invoke(() => LastPrice.Content = lastPrice.ToString());
                    Dispatcher.Invoke(() => atTime.Content = "at time " + DateTime.Now.ToLocalTime().ToLongTimeString());
                }
                // Values the current holdings entirely in asset at the bid and entirely in coin at
                // the ask.
                Dispatcher.Invoke(() => CurrentValueInAsset.Content = "Equivalent: " + RoundDown(assetTValue + coinTValue / actualPrice.Result.Data.BestBidPrice, GetDecimals(assetTValue)) + " " + assetTrade);
                Dispatcher.Invoke(() => CurrentValueInCoin.Content = "Equivalent: " + RoundDown(assetTValue * actualPrice.Result.Data.BestAskPrice + coinTValue, GetDecimals(coinTValue)) + " " + coinTrade);

                // If either total is below the last replacement quantity, the pause is one second.
                // Otherwise it is the full pause with the progress bar.
                if (assetTValue < amountForWait || (coinTValue / actualPrice.Result.Data.BestBidPrice) < amountForWait) Wait(1000); else Wait(wait, true);
            }
            else
            {
                // Runs on the worker thread, so each control change goes through the dispatcher.
                // Trading stops and open orders are cancelled.
                run = false; Stop();
                Dispatcher.Invoke(() => StopButton.IsEnabled = false); Dispatcher.Invoke(() => Trade.IsEnabled = true); Dispatcher.Invoke(() => Asset.IsEnabled = true); Dispatcher.Invoke(() => Coin.IsEnabled = true); Dispatcher.Invoke(() => LLS.IsEnabled = true); Dispatcher.Invoke(() => ConnectivityCheck.IsEnabled = true); Dispatcher.Invoke(() => LoadCCL.IsEnabled = true);
                Dispatcher.Invoke(() => TotalStartAsset.Content = ""); Dispatcher.Invoke(() => TotalStartCoin.Content = "");
                if (buyID != 0) binanceClient.SpotApi.Trading.CancelOrderAsync(symbolTrade, buyID); if (sellID != 0) binanceClient.SpotApi.Trading.CancelOrderAsync(symbolTrade, sellID);
            }
        }
        #endregion NakupCiProdej

        #region Sell and Buy orders
        /// <summary>
        /// Places a good-till-cancelled limit sell. A success stores its id and updates the labels;
        /// a rejection shows the error and leaves sellID at 0. The loop repeats only when an
        /// exception is thrown before the request completes.
        /// </summary>
        public void CommSell(decimal amount, decimal price)
        {
            do
            {
                repeat = false;
                try
                {
                    Task<WebCallResult<BinancePlacedOrder>> currentSell = binanceClient.SpotApi.Trading.PlaceOrderAsync(symbolTrade, OrderSide.Sell, SpotOrderType.Limit, quantity: amount, price: price, timeInForce: TimeInForce.GoodTillCanceled, orderResponseType: OrderResponseType.Full);
                    while (!currentSell.IsCompleted && !currentSell.IsFaulted) { Wait(500); }
                    repeat = currentSell.IsCompleted;
                    if (currentSell.Result.Success)
                    {
                        sellID = currentSell.Result.Data.Id;
                        UpgradeFree();
                        // Price text uses priceDecimal places, with "N1" when it is 0.
                        Dispatcher.Invoke(() => CAsk.Content = price.ToString(priceDecimal == 0 ? "N1" : "N" + priceDecimal) + " " + assetTrade + "/" + coinTrade);
                        Dispatcher.Invoke(() => Quantity.Content = amount + " " + assetTrade);
                    }
                    else { Dispatcher.Invoke(() => Errors.Content = currentSell.Result.Error.Message); sellID = 0; repeat = true; }
                }
                catch (Exception ex) { Dispatcher.Invoke(() => Errors.Content = ex.Message); }
            } while (!repeat);
        }
        /// <summary>
        /// Limit-buy counterpart of CommSell: it stores buyID on success, sets it to 0 on
        /// rejection, and retries only after an early exception.
        /// </summary>
        public void CommBuy(decimal amount, decimal price)
        {
            do
            {
                repeat = false;
                try
                {
                    Task<WebCallResult<BinancePlacedOrder>> currentBuy = binanceClient.SpotApi.Trading.PlaceOrderAsync(symbolTrade, OrderSide.Buy, SpotOrderType.Limit, quantity: amount, price: price, timeInForce: TimeInForce.GoodTillCanceled, orderResponseType: OrderResponseType.Full);
                    while (!currentBuy.IsCompleted && !currentBuy.IsFaulted) { Wait(500); }
                    repeat = currentBuy.IsCompleted;
                    if (currentBuy.Result.Success)
                    {
                        buyID = currentBuy.Result.Data.Id;
                        UpgradeFree();
                        Dispatcher.Invoke(() => CBid.Content = price.ToString(priceDecimal == 0 ? "N1" : "N" + priceDecimal) + " " + assetTrade + "/" + coinTrade);
                        Dispatcher.Invoke(() => Quantity.Content = amount + " " + assetTrade);
                    }
                    else { Dispatcher.Invoke(() => Errors.Content = currentBuy.Result.Error.Message); buyID = 0; repeat = true; }
                }
                catch (Exception ex) { Dispatcher.Invoke(() => Errors.Content = ex.Message); }
            } while (!repeat);
        }

        /// <summary>
        /// Places a market sell for amount and logs it in the CSV. It stores its id in sellID and
        /// returns the reported price, or the current price field when that is 0. NakupCiProdej
        /// uses it to raise coin when a buy does not fit.
        /// </summary>
        public decimal CommSellRefresh(decimal amount)
        {
            do
            {
                repeat = false;
                try
                {
                    Task<WebCallResult<BinancePlacedOrder>> currentSell = binanceClient.SpotApi.Trading.PlaceOrderAsync(symbolTrade, OrderSide.Sell, SpotOrderType.Market, quantity: amount, orderResponseType: OrderResponseType.Full);
                    while (!currentSell.IsCompleted && !currentSell.IsFaulted) { Wait(500); }
                    repeat = currentSell.IsCompleted;
                    if (currentSell.Result.Success)
                    {
                        string zap = currentSell.Result.Data.CreateTime.ToUniversalTime().ToShortDateString() + " " + currentSell.Result.Data.CreateTime.ToUniversalTime().ToShortTimeString() + ":; Sell:;" + currentSell.Result.Data.Symbol + ";" + currentSell.Result.Data.QuantityFilled + ";" + currentSell.Result.Data.Price;
                        WriteSB(zap);
                        sellID = currentSell.Result.Data.Id;
                        UpgradeFree();
                        Dispatcher.Invoke(() => CBid.Content = price.ToString(priceDecimal == 0 ? "N1" : "N" + priceDecimal) + " " + assetTrade + "/" + coinTrade);
                        Dispatcher.Invoke(() => Quantity.Content = amount + " " + assetTrade);
                        return (currentSell.Result.Data.Price != 0 ? currentSell.Result.Data.Price : price);
                    }
                    else { Dispatcher.Invoke(() => Errors.Content = currentSell.Result.Error.Message); }
                }
                catch (Exception ex) { Dispatcher.Invoke(() => Errors.Content = ex.Message); }
            } while (!repeat);
            return (price);
        }
        /// <summary>
        /// Market-buy counterpart of CommSellRefresh: it logs the order, stores its id in buyID,
        /// and returns its price or the price field.
        /// </summary>
        public decimal CommBuyRefresh(decimal amount)
        {
            do
            {
                repeat = false;
                try
                {
                    Task<WebCallResult<BinancePlacedOrder>> currentBuy = binanceClient.SpotApi.Trading.PlaceOrderAsync(symbolTrade, OrderSide.Buy, SpotOrderType.Market, quantity: amount, orderResponseType: OrderResponseType.Full);
                    while (!currentBuy.IsCompleted && !currentBuy.IsFaulted) { Wait(500); }
                    repeat = currentBuy.IsCompleted;
                    if (currentBuy.Result.Success)
                    {
                        string zap = currentBuy.Result.Data.CreateTime.ToUniversalTime().ToShortDateString() + " " + currentBuy.Result.Data.CreateTime.ToUniversalTime().ToShortTimeString() + ":; Buy:;" + currentBuy.Result.Data.Symbol + ";" + currentBuy.Result.Data.QuantityFilled + ";" + currentBuy.Result.Data.Price;
                        WriteSB(zap);
                        buyID = currentBuy.Result.Data.Id;
                        UpgradeFree();
                        Dispatcher.Invoke(() => CBid.Content = price.ToString(priceDecimal == 0 ? "N1" : "N" + priceDecimal) + " " + assetTrade + "/" + coinTrade);
                        Dispatcher.Invoke(() => Quantity.Content = amount + " " + assetTrade);
                        return (currentBuy.Result.Data.Price != 0 ? currentBuy.Result.Data.Price : price);
                    }
                    else { Dispatcher.Invoke(() => Errors.Content = currentBuy.Result.Error.Message); }
                }
                catch (Exception ex) { Dispatcher.Invoke(() => Errors.Content = ex.Message); }
            } while (!repeat);
            return (price);
        }

        /// <summary>
        /// Appends one semicolon-separated line to "&lt;symbol&gt;trade.csv" in the data folder,
        /// opening and closing the file on every call.
        /// </summary>
        public void WriteSB(string zapis)
        {
            string f = symbolTrade + "trade.csv";
            f = Path.Combine(pathAppData, f);
            using StreamWriter streamWriter = new StreamWriter(f, true);
            streamWriter.WriteLine(zapis);
            streamWriter.Flush();
        }
        #endregion Sell and Buy orders

        /// <summary>
        /// Reads account info until a request succeeds, pausing three seconds after each try. It
        /// then copies the asset and coin balances into the free amounts, the totals, amountPF and
        /// coinP, and refreshes the labels. Any later recalculation of amountP therefore uses the
        /// latest totals.
        /// </summary>
        public void UpgradeFree()
        {
            Task<WebCallResult<BinanceAccountInfo>> binancebalance = null;
            decimal coinTL, assetTL, coinTT, assetTT; coinTL = assetTL = coinTT = assetTT = 0;
            do
            {
                try
                {
                    binancebalance = binanceClient.SpotApi.Account.GetAccountInfoAsync(59999);
                    while (!binancebalance.IsCompleted && !binancebalance.IsFaulted) { Wait(500); }
                    if (!binancebalance.Result.Success) { Dispatcher.Invoke(() => Errors.Content = binancebalance.Result.Error.Message); }
                }
                catch (Exception ex) { Dispatcher.Invoke(() => Errors.Content = ex.Message); }
                Wait(3000);
            } while (!binancebalance.Result.Success);
            int n = binancebalance.Result.Data.Balances.Count();
            // A local array so the ordered list behind the asset picker is not replaced.
            BinanceBalance[] balance = binancebalance.Result.Data.Balances.ToArray();
            for (int i = 0; i < n; i++)
            {
                if (balance[i].Asset == assetTrade)
                {
                    assetTradeF = balance[i].Available; assetTL = balance[i].Locked; assetTT = balance[i].Total;
                    assetTValue = balance[i].Total;
                    amountPF = assetTT;
                };
                if (balance[i].Asset == coinTrade)
                {
                    coinTradeF = balance[i].Available; coinTL = balance[i].Locked; coinTT = balance[i].Total;
                    coinTValue = balance[i].Total;
                    coinP = coinTT;
                };
            }
            RefreshStat(coinTradeF.ToString(), assetTradeF.ToString(), coinTL.ToString(), assetTL.ToString(), coinTT.ToString(), assetTT.ToString());
        }

        /// <summary>
        /// Label prefixes must stay "Free: " and "Total: ", because Trade_Click, Start and
        /// HaveYouAmount remove them by length.
        /// </summary>
        public void RefreshStat(string coinTF, string assetTF, string coinTL, string assetTL, string coinTT, string assetTT)
        {
            Dispatcher.Invoke(() => CoinF.Content = "Free: " + coinTF); Dispatcher.Invoke(() => AssetF.Content = "Free: " + assetTF);
            Dispatcher.Invoke(() => CoinL.Content = "Lock: " + coinTL); Dispatcher.Invoke(() => AssetL.Content = "Lock: " + assetTL);
            Dispatcher.Invoke(() => CoinT.Content = "Total: " + coinTT); Dispatcher.Invoke(() => AssetT.Content = "Total: " + assetTT);
        }

        /// <summary>
        /// Busy-waits on the clock for ms milliseconds and, when show is set, moves the progress
        /// bar. When run is false the wait ends after the first pass and the bar shows full, so it
        /// returns at once outside a run.
        /// </summary>
        public void Wait(int ms, bool show = false)
        {
            DateTime start = DateTime.Now;
            while ((DateTime.Now - start).TotalMilliseconds < ms)
            {
                if (show) { Dispatcher.Invoke(() => TimeBar.Value = (DateTime.Now - start).TotalMilliseconds); }
                if (!run) { ms = 0; Dispatcher.Invoke(() => TimeBar.Value = TimeBar.Maximum); };
            }
        }
        /// <summary>
        /// Example: 99.4036 with 2 places becomes 9940.36, floored to 9940, giving 99.40.
        /// </summary>
        public decimal RoundDown(decimal i, int decimalPlaces)
        {
            decimal power = Convert.ToDecimal(Math.Pow(10, decimalPlaces));
            return Math.Floor(i * power) / power;
        }
        /// <summary>
        /// Example: 0.5964 with 2 places becomes 59.64, ceiled to 60, giving 0.60.
        /// </summary>
        public decimal RoundUp(decimal i, int decimalPlaces)
        {
            decimal power = Convert.ToDecimal(Math.Pow(10, decimalPlaces));
            return Math.Ceiling(i * power) / power;
        }

        #region   IDisposable Support
        /// <summary>
        /// Disposes the shared static client, which LoadCCL_Click creates.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                binanceClient.Dispose();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion   ID

        public void API_Click(object sender, RoutedEventArgs e)
        {
            Window1 window1 = new Window1();
            window1.ShowDialog();
        }

        /// <summary>
        /// Sends cancels for any open orders as the window closes, without waiting for them.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (buyID != 0) binanceClient.SpotApi.Trading.CancelOrderAsync(symbolTrade, buyID);
            if (sellID != 0) binanceClient.SpotApi.Trading.CancelOrderAsync(symbolTrade, sellID);
        }

        /// <summary>
        /// Each activation calls LoadAndTrade; its autmatStartRun guard limits auto-start to once.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            LoadAndTrade();
        }

        /// <summary>
        /// Restores a saved session from WSA.txt, either for "/a" auto-start or from the LLS button
        /// (trade false). It loads the account, selects the saved asset and coin, which triggers
        /// the selection handlers that build symbolTrade, and applies the saved settings. It reads
        /// the book and filters and, only when trading, presses Trade.
        /// </summary>
        private void LoadAndTrade(bool trade = true)
        {
            string ARG = "";
            if (autmatStartRun) { }
            else
            {
                string WSApath = Path.Combine(pathAppData, "WSA.txt");
                if (!File.Exists(WSApath)) { return; }
                if (args.Length > 1 || !trade)
                {
                    if (args.Length > 1) ARG = args[1].ToLower();
                    if (ARG == "/a" || !trade)
                    {
                        // Only the auto-start path sets the flag, so the LLS button can restore a
                        // session repeatedly.
                        if (trade) autmatStartRun = true;
                        LoadCCL_Click(default, default);
                        using (StreamReader file = new(WSApath))
                        {
                            // Lines are read in the order WriteStartupArguments writes them;
                            // changing one method requires changing the other.
                            Asset.SelectedValue = file.ReadLine(); Coin.SelectedValue = file.ReadLine();
                            // The saved free-amount labels replace the live ones and are what
                            // HaveYouAmount and Start parse.
                            AssetF.Content = file.ReadLine(); CoinF.Content = file.ReadLine();
                            repeatTime = Convert.ToDouble(file.ReadLine()); timeBarMaximum = repeatTime * 1000;
                            priceChancheToTrade = Convert.ToDouble(file.ReadLine()); amountOfTotalToTrade = Convert.ToDouble(file.ReadLine());
                            pottt = Convert.ToDouble(file.ReadLine()); aottt = Convert.ToDouble(file.ReadLine());
                            allowRecalculate = Convert.ToBoolean(file.ReadLine()); reCharge = Convert.ToInt32(file.ReadLine());
                        }
                        // Flags are set when the growth factors exceed 1.
                        if (pottt > 1) aPP = true; else aPP = false; if (aottt > 1) aAP = true; else aAP = false;

                        do
                        {
                            try
                            {
                                actualPrice = binanceClient.SpotApi.ExchangeData.GetBookPriceAsync(symbolTrade);
                                while (!actualPrice.IsCompleted && !actualPrice.IsFaulted) { Wait(500); }
                            }
                            catch (Exception e) { Dispatcher.Invoke(() => Errors.Content = e.Message); }
                        } while (!actualPrice.IsCompleted);
                        // Refreshes lot, price and notional filters for the restored symbol.
                        Decimal();
                        Trade.IsEnabled = true;
                        TimeBar.Maximum = timeBarMaximum; TimeBar.Value = timeBarMaximum;

                        if (trade)
                        {
                            Trade_Click(default, default);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites WSA.txt with the selections, free labels and settings, one per line, in the
        /// order LoadAndTrade reads them.
        /// </summary>
        private void WriteStartupArguments()
        {
            string cestaWSA = Path.Combine(pathAppData, "WSA.txt");
            using StreamWriter streamWriter = new(cestaWSA, false);
            streamWriter.WriteLine(Asset.SelectedValue.ToString()); streamWriter.WriteLine(Coin.SelectedValue.ToString());
            streamWriter.WriteLine(AssetF.Content.ToString()); streamWriter.WriteLine(CoinF.Content.ToString());
            streamWriter.WriteLine(repeatTime);
            streamWriter.WriteLine(priceChancheToTrade);
            streamWriter.WriteLine(amountOfTotalToTrade);
            streamWriter.WriteLine(pottt); streamWriter.WriteLine(aottt);
            streamWriter.WriteLine(allowRecalculate); streamWriter.WriteLine(reCharge);
            streamWriter.Flush();
        }

        public static void SetOnStartup(bool run)
        {
            // The entry runs the executable with "/a"; removing a missing entry does not throw.
            if (run) rkApp.SetValue("Binance BOT 2", args[0] + " /a");
            else rkApp.DeleteValue("Binance BOT 2", false);
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            SetOnStartup((bool)RunOnStartup.IsChecked);
        }

        /// <summary>
        /// Reports whether the Run entry exists. When the stored string is not an existing file
        /// path, it rewrites the entry with the current path and "/a".
        /// </summary>
        public static bool IsOnStartup()
        {
            object value = rkApp.GetValue("Binance BOT 2");
            if (value == null) return false; 
            else { if (!File.Exists(rkApp.GetValue("Binance BOT 2").ToString())) rkApp.SetValue("Binance BOT 2", args[0] + " /a"); return true; }
        }

        private void LLS_Click(object sender, RoutedEventArgs e)
        {
            LoadAndTrade(false);
        }

        /// <summary>
        /// Sets the trade names and free amounts, then decides whether funds exceed a minimum of
        /// 0.001 × (reCharge + 2), e.g. 0.005 for reCharge 3. Free BTC counts directly. Other
        /// amounts are valued through a pair with BTC, or for the asset also with USDT, against the
        /// same number.
        /// </summary>
        public bool HaveYouAmount(string ass, string coi, string assh, string coih)
        {
            assetTrade = ass;
            coinTrade = coi;
            assetTradeF = decimal.Parse(assh.Substring(6));
            coinTradeF = decimal.Parse(coih.Substring(6));
            decimal minBTC = 0.001m * (reCharge + 2);

            // Values amount through the pair's book: multiply by the bid when the holding is the
            // pair's base, divide by the ask when it is the quote. A missing pair returns no data,
            // so the result is false.
            bool IsEnough(string symbol, decimal amount, bool inverse, bool showException = false)
            {
                try
                {
                    actualPrice = binanceClient.SpotApi.ExchangeData.GetBookPriceAsync(symbol);
                    while (!actualPrice.IsCompleted && !actualPrice.IsFaulted) { Wait(500); }
                    if (actualPrice.Result.Data != null)
                    {
                        decimal value = inverse ? amount / actualPrice.Result.Data.BestAskPrice : amount * actualPrice.Result.Data.BestBidPrice;
                        // Example: 0.1 ETH at a 0.05 bid is 0.005, which does not exceed 0.005, so
                        // it is not enough.
                        if (value > minBTC) return true;
                    }
                }
                catch (Exception)
                {
                    if (showException) Dispatcher.Invoke(() => Errors.Content = actualPrice.Exception.Message);
                    else Dispatcher.Invoke(() => Errors.Content = actualPrice.Result.Error.Message);
                }
                return false;
            }

            if (assetTrade == "BTC" && assetTradeF > minBTC) return true;
            if (coinTrade == "BTC" && coinTradeF > minBTC) return true;
            if (coinTrade != "BTC")
            {
                // Only the first coin check shows the request's exception message; later failures
                // show the result's error.
                if (IsEnough(coinTrade + "BTC", coinTradeF, false, true)) return true;
                if (IsEnough("BTC" + coinTrade, coinTradeF, true)) return true;
            }
            if (assetTrade != "BTC")
            {
                if (IsEnough(assetTrade + "BTC", assetTradeF, false)) return true;
                if (IsEnough("BTC" + assetTrade, assetTradeF, true)) return true;
            }
            if (assetTrade != "USDT")
            {
                if (IsEnough(assetTrade + "USDT", assetTradeF, false)) return true;
                if (IsEnough("USDT" + assetTrade, assetTradeF, true)) return true;
            }
            // Reached when no check succeeded; the message box names the pair.
            MessageBox.Show("Lack amount CryptoCurrencies!\n", assetTrade + " - " + coinTrade, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return false;
        }
    }
}
