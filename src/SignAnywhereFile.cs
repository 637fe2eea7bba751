using System;
using System.Xml;


namespace eSignAnyWhere_SampleCode
{
    /// <summary>
    /// A file as the Api sends and returns it:
    /// &lt;file&gt;&lt;fileName&gt;...&lt;/fileName&gt;&lt;data&gt;base64&lt;/data&gt;&lt;/file&gt;
    /// </summary>
    class SignAnywhereFile
    {
        /// <summary>
        /// file name without directory
        /// </summary>
        public string FileName;
        /// <summary>
        /// content of the file
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// The file XML, as UploadTemporarySspFile_v1 takes it
        /// </summary>
        public string ToXml()
        {
            XmlDocument fileDoc = new XmlDocument();
            XmlElement fileElem = fileDoc.CreateElement("file");
            fileElem.AppendChild(fileDoc.CreateElement("fileName")).InnerText = FileName;
            fileElem.AppendChild(fileDoc.CreateElement("data")).InnerText = Convert.ToBase64String(Data);
            return fileElem.OuterXml;
        }

        /// <summary>
        /// Create instance of this class from a file element
        /// </summary>
        public static SignAnywhereFile FromXmlElement(XmlElement fileElem)
        {
            SignAnywhereFile file = new SignAnywhereFile();
            file.FileName = (fileElem.SelectSingleNode("fileName") as XmlElement).InnerText;
            file.Data = Convert.FromBase64String((fileElem.SelectSingleNode("data") as XmlElement).InnerText);
            return file;
        }
    }
}
