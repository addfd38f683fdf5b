/*
 * Loads two lines from account_info.txt under MainWindow.pathAppData into the APIK and APIS boxes
 * when the window opens. Save writes both boxes back to that file, one per line, replacing its
 * contents, then closes the window.
 */
namespace BinanceBOT
{
    /// <summary>
    /// Interaction logic for APIWindow.xaml
    /// </summary>
    public partial class Window1 : System.Windows.Window
    {
        public Window1()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the APIK and APIS boxes only exist after it
            // runs.
            ReadOption();
        }

        private void ReadOption()
        {
            string safeFile = System.IO.Path.Combine(MainWindow.pathAppData, "account_info.txt");
            if (System.IO.File.Exists(safeFile))
            {
                using (System.IO.StreamReader SR = new System.IO.StreamReader(safeFile))
                {
                    APIK.Text = SR.ReadLine();
                    APIS.Text = SR.ReadLine();
                }
            }
        }

        private void Save_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            using (System.IO.StreamWriter SW = new System.IO.StreamWriter(System.IO.Path.Combine(MainWindow.pathAppData, "account_info.txt")))
            {
                SW.WriteLine(APIK.Text);
                SW.WriteLine(APIS.Text);
                SW.Flush();
            }
            Close();
        }
    }
}
