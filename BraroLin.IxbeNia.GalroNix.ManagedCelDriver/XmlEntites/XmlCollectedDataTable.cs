/*
 * Root Table element holding collected lines as repeated Record children; a new instance starts
 * with an empty list, so Records is never null there.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.XmlEntites
{
    [Serializable]
    [XmlRoot("Table")]
    public class XmlCollectedDataTable
    {
        [XmlElement("Record")]
        public List<XmlCollectedDataLine> Records { get; set; }

        public XmlCollectedDataTable()
        {
            Records = new List<XmlCollectedDataLine>();
        }
    }
}
