/*
 * Holds reference data for tanks, maps, nations and per-tank expected values as plain classes
 * shaped for XmlSerializer. Data is the root, and its four lists hold DataTank, DataItem and
 * ExpectedValueItem records. The XmlAttribute markers make each record one XML element with its
 * values stored as attributes under the short names given. Renaming a C# property therefore leaves
 * the XML format unchanged, but changing an attribute string does not.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;


namespace WRA
{
    public class Data
    {
        private List<DataTank> _Tanks = new List<DataTank>();
        public List<DataTank> Tanks
        {
            get { return _Tanks; }
            set { _Tanks = value; }
        }

        private List<DataItem> _Maps = new List<DataItem>();
        public List<DataItem> Maps
        {
            get { return _Maps; }
            set { _Maps = value; }
        }

        private List<DataItem> _Nations = new List<DataItem>();
        public List<DataItem> Nations
        {
            get { return _Nations; }
            set { _Nations = value; }
        }

        private List<ExpectedValueItem> _ExpectedValues = new List<ExpectedValueItem>();
        public List<ExpectedValueItem> ExpectedValues
        {
            get { return _ExpectedValues; }
            set { _ExpectedValues = value; }
        }
        /// <summary>
        /// ExpectedValuesVersion and LastUpdate_ExpectedValues carry no XmlAttribute, so
        /// XmlSerializer writes them as child elements of Data rather than as attributes.
        /// </summary>
        public string ExpectedValuesVersion { get; set; }
        public DateTime LastUpdate_ExpectedValues { get; set; }

        // Constructor
        public Data()
        {
            // These reassign lists the field initializers already created, so a new instance has
            // four empty, non-null lists, though the setters still accept null later.
            this.Nations        = new List<DataItem>();
            this.Maps           = new List<DataItem>();
            this.Tanks          = new List<DataTank>();
            this.ExpectedValues = new List<ExpectedValueItem>();
        }
    }


    public class ExpectedValueItem
    {
        /// <summary>
        /// Both IDs are strings, so a value such as 05 is kept as written rather than parsed to 5,
        /// and any comparison against DataTank numbers is textual.
        /// </summary>
        [XmlAttribute("TnumID")]
        public string NumID_Tank { get; set; }
        [XmlAttribute("NnumID")]
        public string NumID_Nation { get; set; }
        [XmlAttribute("kills")]
        public double Kills { get; set; }
        [XmlAttribute("spots")]
        public double Spots { get; set; }
        [XmlAttribute("DMG")]
        public double Damage { get; set; }
        [XmlAttribute("WR")]
        public double WinRate { get; set; }
        [XmlAttribute("Def")]
        public double DecapPoints { get; set; }

        public ExpectedValueItem() { }
    }

    /// <summary>
    /// NumID and NumID_Nation are the decimal numbers packed in typeCompDescr. Type is the class
    /// ID (ht, mt, lt, td, spg).
    /// </summary>
    public class DataTank
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("NumID")]
        public string NumID { get; set; }
        [XmlAttribute("NumID_Nation")]
        public string NumID_Nation { get; set; }
        [XmlAttribute("Tier")]
        public double Tier { get; set; }
        [XmlAttribute("Type")]
        public string Type { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create each record while reading.
        /// </summary>
        public DataTank() { }
    }

    public class DataItem
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("NumID")]
        public string NumID { get; set; }

        public DataItem() { }
    }
}
