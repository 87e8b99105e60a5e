using Ookii.Dialogs.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using Microsoft.VisualBasic;
using DG = System.Windows.Controls.DataGrid;


namespace WRA
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Holds the active language's interface texts; the public setter lets other code replace
        /// them.
        /// </summary>
        public Lang lang { get; set; }
    }
}
