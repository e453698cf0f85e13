/*
 * Base class for the messages exchanged with the event server; it converts instances to and from
 * XML with XmlSerializer. Post serializes the concrete object and passes the text to
 * EventHandlerClient.Send. Deserialize builds an object of a given type from received text.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SyroLio.Mobile.Core.Events
{
    public abstract class cEH
    {
        public void Post()
        {
            EventHandlerClient.Send(Serialize());
        }

        public virtual string Serialize()
        {
            try
            {
                string sCR = null;
                MemoryStream memoryStream = new MemoryStream();
                // Serializing with this.GetType() writes the derived class, so the root element is
                // that class's name, which DeserializeEvent uses to find the type again.
                XmlSerializer xs = new XmlSerializer(this.GetType());
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xs.Serialize(xmlTextWriter, this);
                xmlTextWriter.Flush();
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                sCR = Encoding.UTF8.GetString(memoryStream.ToArray(), 0, (int)memoryStream.Length);
                // The default xsi and xsd namespace declarations are removed to keep messages
                // short; the xsi one stays when an attribute such as xsi:nil uses it.
                if (!sCR.Contains("xsi:"))
                    sCR = sCR.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "");
                sCR = sCR.Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "");
                // Runs of spaces anywhere in the text, string values included, are reduced to one
                // space, so "A  B" becomes "A B".
                while (sCR.Contains("  "))
                    sCR = sCR.Replace("  ", " ");
                return sCR;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine(e.StackTrace);
                throw;
            }
        }
        
        /// <summary>
        /// Any failure while building the serializer or reading the text comes back as an
        /// ApplicationException that names the type.
        /// </summary>
        public static cEH Deserialize(Type t, string s)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(t);
                XmlTextReader xtw = new XmlTextReader(new MemoryStream(Encoding.UTF8.GetBytes(s)));
                xtw.XmlResolver = null;
                return (cEH)xs.Deserialize(xtw);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Error! Unable to deserialize " + t.FullName + "\n" + ex.Message);
            }
        }            
    }
}
