using System.Diagnostics;
using System.Threading;

namespace WRA.LanguageSwitch
{
    static class Program
    {
        // Arguments: the name of the program's process, how many tenths of a second to wait at
        // most for it to end, and the program's exe, which is started again.
        static void Main(string[] args)
        {
            int waits = int.Parse(args[1]);
            while (waits-- > 0 && Process.GetProcessesByName(args[0]).Length > 0)
            {
                Thread.Sleep(100);
            }
            Process.Start(args[2]);
        }
    }
}
