/*
 * Maps one sitemap entry for XmlSerializer, which calls ShouldSerializeX before it writes property
 * X and skips X when that method returns false. Url has no such method.
 */
using System;
using System.Xml.Serialization;

namespace ReadCheques
{
    /// <summary>One &lt;url&gt; entry of a sitemap; an element left unset is not written.</summary>
    public class Location
    {
        /// <summary>
        /// When written, a frequency appears as its member name in lower case, for example weekly.
        /// </summary>
        public enum eChangeFrequency { always, hourly, daily, weekly, monthly, yearly, never }

        [XmlElement("loc")]
        public string Url { get; set; }

        [XmlElement("changefreq")]
        public eChangeFrequency? ChangeFrequency { get; set; }
        public bool ShouldSerializeChangeFrequency() { return ChangeFrequency.HasValue; }

        [XmlElement("lastmod")]
        public DateTime? LastModified { get; set; }
        public bool ShouldSerializeLastModified() { return LastModified.HasValue; }

        [XmlElement("priority")]
        public double? Priority { get; set; }
        public bool ShouldSerializePriority() { return Priority.HasValue; }
    }
}
