/*
 * Maps the remote version XML: a VersionInfo root with Version, UpdateDate, Changes and
 * DownloadFile child elements, each read by XmlSerializer as a plain string.
 */
using System;
using System.Xml.Serialization;

namespace FenneNex
{
    [Serializable]
    [XmlRoot("VersionInfo")]
    public class VersionInfo
    {
        [XmlElement("Version")]
        public string Version { get; set; }

        [XmlElement("UpdateDate")]
        public string UpdateDate { get; set; }

        [XmlElement("Changes")]
        public string Changes { get; set; }

        [XmlElement("DownloadFile")]
        public string DownloadFile { get; set; }
    }
}
