/*
 * Shows a settings window for trading options that are kept as static members of MainWindow.
 * Loading copies those values into the controls; clicking OK copies them back and closes the
 * window. Moving the sliders or editing the start price updates preview labels for the trade
 * amount and for bid and ask prices. The start price is held in pri while the window is open, and
 * priN keeps the constructor's price so it can be restored. The two progress checkboxes write
 * pottt and aottt as soon as they are toggled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using static BinanceBOT.MainWindow;

namespace BinanceBOT
{
    public partial class Options : Window
    {
        public decimal vol;
        public string ass;
        public decimal min;
        public decimal pri;
        public decimal priN;
        /// <summary>
        /// pri and priN both start from the priN argument, which defaults to 1. pri then follows
        /// edits, and priN keeps the starting value for StartPrice_Unchecked.
        /// </summary>
        public Options(string asset, decimal volume, decimal minim, decimal priN = 1)
        {
            InitializeComponent();
            ass = asset;
            min = minim;
            vol = volume;

            pri = priN;
            this.priN = priN;

            // While run is true the settings can be viewed but not saved, because only
            // Button_Click writes them back.
            if (run) OKButton.IsEnabled = false;
            else OKButton.IsEnabled = true;
        }
        private void PriceProgress_Checked(object sender, RoutedEventArgs e)
        {
            // This is written at once, not in Button_Click, so it stays changed even if the window
            // is closed without OK.
            pottt = 1.05;
        }
        private void PriceProgress_Unchecked(object sender, RoutedEventArgs e)
        {
            pottt = 1;
        }
        private void AmountProgress_Checked(object sender, RoutedEventArgs e)
        {
            aottt = 1.05;

        }
        private void AmountProgress_Unchecked(object sender, RoutedEventArgs e)
        {
            aottt = 1;
        }
        private void AmountOfTotalToTrade_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider can raise ValueChanged while the XAML is still loading, before the labels
            // exist.
            if (Current != null)
            {
                // The recommended amount is 15% above the minimum, rounded down: min 10 with
                // assetDecimal 2 gives 11.50.
                Recommended.Content = RoundDown((min * 1.15m), assetDecimal).ToString();
                Current.Content = RoundDown(vol * (decimal)AmountOfTotalToTrade.Value, assetDecimal).ToString();
            }
        }
        /// <summary>
        /// Truncates toward negative infinity at decimalPlaces: 1.2399 with 2 places becomes
        /// floor(123.99)/100 = 1.23, and -1.231 becomes -1.24.
        /// </summary>
        public decimal RoundDown(decimal i, int decimalPlaces)
        {
            var power = Convert.ToDecimal(Math.Pow(10, decimalPlaces));
            return Math.Floor(i * power) / power;
        }

        private void OptionsWindow_Loaded(object sender, EventArgs e)
        {
            RepeatTime.Value = (timeBarMaximum / 1000);
            AllowRecalculate.IsChecked = allowRecalculate;
            PriceProgress.IsChecked = aPP;
            AmountProgress.IsChecked = aAP;
            RepeatTime.Value = repeatTime;
            PriceChancheToTrade.Value = priceChancheToTrade;
            AmountOfTotalToTrade.Value = amountOfTotalToTrade;
            ReCharge.Value = reCharge;

            Minimum_Asset.Content = ass;
            Minimum.Content = RoundDown(min, assetDecimal).ToString();
            // A zero volume would make the division throw, so the minimum falls back to 0.
            // Otherwise it is the rounded minimum over the volume: 10 / 200 gives 0.05. WPF raises
            // Value to the new Minimum if it was below it.
            if (vol != 0)
            {
                AmountOfTotalToTrade.Minimum = (double)(Convert.ToDecimal(Minimum.Content) / vol);
            }
            else
            {
                AmountOfTotalToTrade.Minimum = 0;
            }
            Recommended_Asset.Content = ass;
            Recommended.Content = RoundDown((min * 1.15m), assetDecimal).ToString();
            Current_Asset.Content = ass;
            Current.Content = RoundDown(vol * (decimal)AmountOfTotalToTrade.Value, assetDecimal).ToString();
            // This must follow the PriceChancheToTrade assignment because the bid and ask are
            // derived from that slider.
            SetAskAndBid();
            StartPrice.IsChecked = startPriceBool;
            if (StartPrice.IsChecked.Value) 
            {
                // Checking the box raised StartPrice_Checked. Setting the text here raises
                // NewStartPrice_TextChanged, which parses the stored startPrice into pri and
                // refreshes the prices.
                Now.Content = startPrice.ToString();
                NewStartPrice.Text = Now.Content.ToString();
            }

        }
        /// <summary>
        /// The bid is pri divided by one plus the change, rounded down, and the ask mirrors it
        /// around pri. For pri 100 and 0.05: bid 95.23, ask 104.77.
        /// </summary>
        private void SetAskAndBid()
        {
            Now.Content = pri.ToString();
            Bid.Content = RoundDown((pri / (1 + (decimal)PriceChancheToTrade.Value)), priceDecimal).ToString();
            Ask.Content = ((2 * pri) - (RoundDown((pri / (1 + (decimal)PriceChancheToTrade.Value)), priceDecimal))).ToString();
        }
        private void PriceChancheToTrade_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (Now != null)
            {
                Bid.Content = RoundDown((pri / (1 + (decimal)PriceChancheToTrade.Value)), priceDecimal).ToString();
                Ask.Content = ((2 * pri) - (RoundDown((pri / (1 + (decimal)PriceChancheToTrade.Value)), priceDecimal))).ToString();
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            timeBarMaximum = (RepeatTime.Value * 1000);
            allowRecalculate = AllowRecalculate.IsChecked.Value;
            aPP = PriceProgress.IsChecked.Value;
            aAP = AmountProgress.IsChecked.Value;
            repeatTime = RepeatTime.Value;
            priceChancheToTrade = PriceChancheToTrade.Value;
            amountOfTotalToTrade = AmountOfTotalToTrade.Value;
            // The cast truncates the slider value, so 3.7 is stored as 3.
            reCharge = (int)ReCharge.Value;
            // This is stored even when StartPrice is unchecked, in which case pri equals priN.
            startPrice = pri;
            startPriceBool = StartPrice.IsChecked.Value;
            Close();
        }
        private void StartPrice_Unchecked(object sender, RoutedEventArgs e)
        {
            startPriceBool = false;
            NewStartPrice.IsEnabled = false;
            pri = priN;
            SetAskAndBid();
        }
        private void StartPrice_Checked(object sender, RoutedEventArgs e)
        {
            startPriceBool = true;
            NewStartPrice.IsEnabled = true;
            NewStartPrice.Text = Now.Content.ToString();
           
        }

        /// <summary>
        /// An empty or non-numeric entry makes the conversion throw, and the text is reset to Now,
        /// the last valid price. That reset raises this handler again, and the second pass parses
        /// cleanly.
        /// </summary>
        private void NewStartPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
            pri = Convert.ToDecimal(NewStartPrice.Text.Trim());
            SetAskAndBid();
            }
            catch
            {
            NewStartPrice.Text = Now.Content.ToString();
            }
        }
    }
}
