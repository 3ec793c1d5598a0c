/*
 * A Label subclass that adds no behaviour of its own; it only carries four one-character string
 * constants that callers can set as its text.
 */
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.Controls
{
    public class SynoviaSymbol : Label
    {
        public const string InstallSymbol = "«";
        public const string ReadySymbol = "ó";
        public const string RightArrow = "÷";
        public const string DownArrow = "ù";

        public SynoviaSymbol()
        {
        }
    }
}
