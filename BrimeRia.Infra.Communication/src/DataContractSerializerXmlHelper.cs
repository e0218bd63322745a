using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace BrimeRia.Infra.Communication
{
    /// <summary>
    /// Generic counterpart whose results are cast to T; reading parses the string's UTF-8 bytes,
    /// as writing produces them, and writing emits unindented output.
    /// </summary>
    public static class DataContractSerializerXmlHelper<T>
    {
        #region Methods
        /// <summary>
        ///     Dado un xml generado por un DataContractSerializer, lo recupera a tipo
        /// </summary>
        public static T BuildFromDataContractXml(string xml, Type type, bool preserveObjectReferences)
        {
            // Both null and empty xml throw ArgumentNullException.
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("BuildFromDataContractXml-xml");
            }

            if (type == null)
            {
                throw new ArgumentNullException("BuildFromDataContractXml-type");
            }

            object obj = null;

            DataContractSerializer ser = null;                

            // The flag must match the one used when writing, because the reference-preserving
            // serializer expects a root element named type.ToString() in the empty namespace.
            if (preserveObjectReferences)
            {
                ser = CreateDataContractSerializer(type);
            }
            else
            {
                ser = new DataContractSerializer(type);
            }

            using (Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                obj = ser.ReadObject(stream);
            }

            // Throws InvalidCastException if the root of the stored graph is not a T.
            return (T)obj;
        }

        /// <summary>
        ///     Dado un xml generado por un DataContractSerializer, lo recupera a tipo
        /// </summary>
        public static T BuildFromDataContractXml(string xml, bool preserveObjectReferences)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("BuildFromDataContractXml-xml");
            }

            return BuildFromDataContractXml(xml, typeof(T), preserveObjectReferences);
        }



        /// <summary>
        ///     Dado un objeto tipado lo serializa a XML
        /// </summary>
        public static string GetDataContractXml(T obj, bool preserveObjectReferences)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("GetDataContractXml-obj");
            }

            // Serializes with the runtime type, not T, so a derived instance is written under its
            // own root contract.
            return GetDataContractXml(obj.GetType(), obj, preserveObjectReferences);
        }

        /// <summary>
        ///     Dado un objeto tipado lo serializa a XML
        /// </summary>
        public static string GetDataContractXml(Type type, object val, bool preserveObjectReferences)
        {
            if (type == null)
            {
                throw new ArgumentNullException("GetDataContractXml-type");
            }

            if (val == null)
            {
                throw new ArgumentNullException("GetDataContractXml-val");
            }

            MemoryStream wrMemStrm = new MemoryStream();
            string result = null;

            try
            {
                DataContractSerializer serializer = null;

                if (preserveObjectReferences)
                {
                    serializer = CreateDataContractSerializer(type);
                }
                else
                {
                    serializer = new DataContractSerializer(type);
                }

                // With a plain stream and no XmlWriter, WriteObject writes UTF-8, which is what
                // the decode below assumes.
                serializer.WriteObject(wrMemStrm, val);

                wrMemStrm.Flush();
                wrMemStrm.Seek(0, SeekOrigin.Begin);

                result = StringHelper.UTF8ByteArrayToString(wrMemStrm.ToArray());
            }
            finally
            {
                if (wrMemStrm != null)
                {
                    wrMemStrm.Close();
                    wrMemStrm = null;
                }
            }

            return result;
        }

        /// <summary>
        ///	Creates a data contract serializer using the same behaviour as when adding a WCF Service Reference.
        /// </summary>
        static DataContractSerializer CreateDataContractSerializer(Type type) 
        {
            // The root element is named by the full type name in an empty namespace, and shared
            // references are written once with ids. Unlike the non-generic helper, the graph size
            // here is effectively unlimited.
            return new DataContractSerializer(
				type,	   // the root type of the graph
				type.ToString(),												   // XmlRootElement information
				string.Empty,													   // XmlRootElement namespace
				(IEnumerable<Type>)null,										   // knownTypes
				Int32.MaxValue,													   // maxItemsInObjectGraph
				false,															   // ignoreExtensionDataObject
				true,															   // preserveObjectReferences
				(IDataContractSurrogate)null);                                     // dataContractSurrogate
        }
        #endregion //Methods
    }


    /// <summary>
    ///     DataContractSerializerXmlHelper.
    ///     Clase para obtener los XMLs de cualquier objeto usando el DataContractSerializer.
    /// </summary>
    public static class DataContractSerializerXmlHelper
    {
        #region Methods
        /// <summary>
        ///     Dado un xml generado por un DataContractSerializer, lo recupera al tipo indicado
        /// </summary>
        public static object BuildFromDataContractXml(string xml, Type type, bool preserveObjectReferences)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentNullException("BuildFromDataContractXml-xml");
            }

            if (type == null)
            {
                throw new ArgumentNullException("BuildFromDataContractXml-type");
            }

            object obj = null;

            DataContractSerializer ser = null;

            if (preserveObjectReferences)
            {
                ser = CreateDataContractSerializer(type);
            }
            else
            {
                ser = new DataContractSerializer(type);
            }

            // Reading through a StringReader means any encoding declaration in the XML does not
            // change how the text is decoded.
            using (StringReader rdr = new StringReader(xml))
            {
                using (XmlTextReader xrdr = new XmlTextReader(rdr))
                {
                    // Any DTD makes the read fail, and no external resources are fetched while
                    // parsing.
                    xrdr.DtdProcessing = DtdProcessing.Prohibit;
                    xrdr.XmlResolver = null;

                    obj = ser.ReadObject(xrdr);
                }
            }

            return obj;
        }

        /// <summary>
        ///     Dado un objeto tipado (no nulo), lo serializa a XML
        /// </summary>
        public static string GetDataContractXml(Type type, object val, bool preserveObjectReferences)
        {
            if (type == null)
            {
                throw new ArgumentNullException("GetDataContractXml-type");
            }

            if (val == null)
            {
                throw new ArgumentNullException("GetDataContractXml-val");
            }

            MemoryStream wrMemStrm = new MemoryStream();
            string result = null;

            try
            {
                DataContractSerializer serializer = null;

                if (preserveObjectReferences)
                {
                    serializer = CreateDataContractSerializer(type);
                }
                else
                {
                    serializer = new DataContractSerializer(type);
                }
                
                // The writer encodes as UTF-8 without a byte order mark, as the result is decoded, and indents its output.
                using (XmlTextWriter xwtr = new XmlTextWriter(wrMemStrm, new UTF8Encoding(false)))
                {
                    // Indentación.
                    xwtr.Formatting = System.Xml.Formatting.Indented;

                    // Escritura del xml en el objeto xwtr.
                    serializer.WriteObject(xwtr, val);

                    // Flush must run before the bytes are copied, or buffered text is missing from
                    // the result.
                    xwtr.Flush();

                    // BaseStream is the same MemoryStream, so the finally block still closes it.
                    wrMemStrm = (MemoryStream)xwtr.BaseStream;

                    wrMemStrm.Flush();

                    result = StringHelper.UTF8ByteArrayToString(wrMemStrm.ToArray());
                }
            }
            finally
            {
                if (wrMemStrm != null)
                {
                    wrMemStrm.Close();
                    wrMemStrm = null;
                }
            }

            return result;
        }

        /// <summary>
        ///	Creates a data contract serializer using the same behaviour as when adding a WCF Service Reference.
        /// </summary>
        private static DataContractSerializer CreateDataContractSerializer(Type type) 
        {
            // Same root naming as the generic helper, but capped at 32767 items. Larger graphs
            // throw SerializationException, including graphs that the generic helper wrote without
            // that cap.
            return new DataContractSerializer(
				type,	              // the root type of the graph
				type.ToString(),      // XmlRootElement information
				string.Empty,         // XmlRootElement namespace
				(IEnumerable<Type>)null,     // knownTypes
				32767,                // maxItemsInObjectGraph
				false,                // ignoreExtensionDataObject
				true,                 // preserveObjectReferences
				(IDataContractSurrogate)null); // dataContractSurrogate
        }
        #endregion //Methods
    }
}
