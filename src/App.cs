/*
 * Declares an empty WPF application class in the BinanceBOT namespace.
 */
namespace BinanceBOT
{
    public class App : System.Windows.Application
    {
    }
}
