/*
 * Represents an exception as XML for XmlSerializer, written as an exception element with message,
 * source and element children. InnerException nests the same shape recursively, and XmlSerializer
 * leaves out elements whose value is null.
 */
using System;
using System.Xml.Serialization;

namespace FMBC_OE.IPPPkg
{
    [XmlType("exception")]
    [XmlRoot("exception")]
    public class SerializableException
    {
       
        [XmlElement("message")]
        public String Message { get; set; }

      
        [XmlElement("source")]
        public String Source { get; set; }

      
        [XmlElement("element")]
        public String Element { get; set; }

        [XmlElement("innerException")]
        public SerializableException InnerException { get; set; }
    }


}
