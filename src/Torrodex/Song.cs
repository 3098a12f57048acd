/*
 * Holds one song's metadata as lowercase XML elements, plus optional raw bytes whose presence
 * hasdata reports.
 */
using System.Xml.Serialization;

namespace Torrodex
{
    [XmlInclude(typeof(Song))]
    public class Song
    {
        [XmlElement("title")]
        public string title { get; set; }
        [XmlElement("author")]
        public string author { get; set; }
        [XmlElement("location")]
        public string location { get; set; }
        [XmlElement("url")]
        public string url { get; set; }
        [XmlElement("duration")]
        public int duration { get; set; }

        public byte[] data { get; set; }
        public bool hasdata
        {
            get
            {
                // Null and zero-length arrays both count as having no data.
                if (data == null || data.Length == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Arguments come as title, author, duration, then location and url, which is not the order
        /// the properties are declared in.
        /// </summary>
        public Song(string title,string author,int duration,string location,string url)
        {
            this.title = title;
            this.author = author;
            this.duration = duration;
            this.location = location;
            this.url = url;
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild a Song when
        /// deserializing.
        /// </summary>
        public Song()
        {

        }
    }
}
