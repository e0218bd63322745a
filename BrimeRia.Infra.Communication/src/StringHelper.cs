/*
 * Small string conversions used by the serialization helpers: joining integers into a delimited
 * string and moving between strings and their UTF-8 bytes.
 */
using System;
using System.Text;

namespace BrimeRia.Infra.Communication
{
    public static class StringHelper
    {
        #region Methods
        /// <summary>
        ///     Convierte los elementos de un vector a elementos de una cadena delimitados por algún separador.
        /// </summary>
        public static string ConvertArrayIntToString(int[] array, string delimiter)
        {
            // Each int becomes its decimal text; e.g. [1, 2, 3] with "," gives "1,2,3", and an
            // empty array gives an empty string.
            string[] stringArray = Array.ConvertAll<int, string>(array, new Converter<int, string>(Convert.ToString));

            return String.Join(delimiter, stringArray);
        }

        public static string UTF8ByteArrayToString(Byte[] characters)
        {
            // Invalid byte sequences are decoded to the replacement character rather than
            // throwing.
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(characters);
        }

        public static Byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }
        #endregion //Methods
    }
}
