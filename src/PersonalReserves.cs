/*
 * Four personal reserve bonus percentages, stored as doubles under default XML element names.
 */
using System;

namespace WRA
{
    [Serializable()]
    public class PersonalReserves
    {
        public double CreditsBonusPercentage { get; set; }

        public double XPBonusPercentage { get; set; }

        public double FreeXPBonusPercentage { get; set; }

        public double CrewXPBonusPercentage { get; set; }
    }
}
