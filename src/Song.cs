/*
 * Holds one song's metadata for XmlSerializer, which needs the parameterless constructor and uses
 * the XmlElement names, plus the song's audio bytes in memory.
 */
using System;
using System.Xml.Serialization;

[XmlInclude(typeof(Song))]
public class Song
{
    [XmlElement("id")]
    public int id { get; set; }
    [XmlElement("title")]
    public string title { get; set; }
    [XmlElement("author")]
    public string author { get; set; }
    [XmlElement("location")]
    public string location { get; set; }
    [XmlElement("url")]
    public string url { get; set; }
    [XmlElement("duration")]
    public Int32 duration { get; set; }
    public bool hasdata { 
        get {
            // data starts as an empty array, so hasdata is false until setData stores a non-empty
            // one; this check needs data to be non-null.
            if (data.Length == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        } 
    }
    public void setData(byte[] data) {
        this.data = data;
        
    }
    public byte[] data { get; set; } = { };
    public bool downloading = false;

    /// <summary>
    /// The parameter order (id, title, author, duration, location, url) differs from the property
    /// order.
    /// </summary>
    public Song(int id, string title, string author, int duration,string location ,string url) {
        this.id = id;
        this.title = title;
        this.author = author;
        this.duration = duration;
        this.location = location;
        this.url = url;
    }
    public Song() {

    }

}
