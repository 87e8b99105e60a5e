using System;
using System.IO;

namespace WRA.Tests
{
    /// <summary>
    /// The program builds its paths with backslashes (data\lang\en.xml), which on Linux is one file
    /// name. Place copies the shipped files, which the build puts under data/, to exactly those names.
    /// </summary>
    public static class ShippedData
    {
        public static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        public static void Place()
        {
            File.Copy(Base + "data/lang/en.xml", Base + "data\\lang\\en.xml", true);
            File.Copy(Base + "data/data.xml", Base + "data\\data.xml", true);
        }
    }
}
