/*
 * Root Table element for goods: a FullLoad attribute and repeated Record children; Records is null
 * on a new instance until it is set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.XmlEntites
{
    [Serializable]
    [XmlRoot("Table")]
    public class XmlGoodsTable
    {
        [XmlAttribute]
        public bool FullLoad { get; set; }

        [XmlElement("Record")]
        public List<XmlRecord> Records { get; set; }
    }
}
