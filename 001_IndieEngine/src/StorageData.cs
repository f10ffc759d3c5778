/*
 * StorageData keeps ordered name and value strings, storing numbers and bools as invariant-culture
 * text. The getters read values back, falling back to a default when a name is missing or a value
 * fails to parse. Entries are saved and loaded as a flat XML document of elements named after the
 * keys. Lookups remember where the last hit was, so reading keys in their stored order takes one
 * step each.
 */
#region Using Statements
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System;
#endregion

namespace IndieEngine
{
    public class StorageData
    {
        #region Fields

        // Serialization order matters so use List not Dictionary
        private List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        #endregion

        #region Store Methods

        public void StoreValue(string parameterName, string value)
        {
            // Duplicate names are kept; a lookup returns whichever match it reaches first from the
            // remembered position.
            entries.Add(new KeyValuePair<string, string>(parameterName, value));
        }

        public void StoreValue(string parameterName, int value)
        {
            StoreValue(parameterName, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void StoreValue(string parameterName, float value)
        {
            StoreValue(parameterName, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void StoreValue(string parameterName, double value)
        {
            StoreValue(parameterName, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void StoreValue(string parameterName, bool value)
        {
            // Bools are stored as "1" or "0".
            StoreValue(parameterName, value ? 1 : 0);
        }

        #endregion

        #region Get Methods

        /// <summary>
        /// Index of the last lookup hit; the next search starts here.
        /// </summary>
        private int previousValueIndex = 0;

        /// <summary>
        /// Returns the first parameter name if found, or defaultValue if not found
        /// </summary>
        public string GetStringValue(string parameterName, string defaultValue)
        {
            if (entries.Count == 0)
                return defaultValue;

            // shortcut if the value in the same order as in the file
            if (previousValueIndex < entries.Count && entries[previousValueIndex].Key.Equals(parameterName))
                return entries[previousValueIndex].Value;

            // otherwise, look for it in a slower loop
            int index = (previousValueIndex + 1) % entries.Count;
            // Every entry except the remembered index is checked once; that index was already
            // tested by the shortcut above.
            while (index != previousValueIndex)
            {
                if (entries[index].Key.Equals(parameterName))
                {
                    previousValueIndex = index;
                    return entries[index].Value;
                }
                index = (index + 1) % entries.Count;
            }

            return defaultValue;
        }

        public int GetIntValue(string parameterName, int defaultValue)
        {
            string stringValue = GetStringValue(parameterName, null);

            if (stringValue == null)
                return defaultValue;

            try
            {
                // Any parse failure, such as bad format or overflow, falls back to the default.
                return int.Parse(stringValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {

                return defaultValue;
            }
           
           
        }

        public bool GetBoolValue(string parameterName, bool defaultValue)
        {
            int intValue = GetIntValue(parameterName, defaultValue ? 1 : 0);

            // Only a stored 1 reads as true; other integers read as false, and unparsable text
            // yields the default.
            return (intValue == 1);
        }

        public float GetFloatValue(string parameterName, float defaultValue)
        {
            string stringValue = GetStringValue(parameterName, null);

            if (stringValue == null)
                return defaultValue;

            try
            {
                return float.Parse(stringValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {

                return defaultValue;
            }
            
        }

        public double GetDoubleValue(string parameterName, double defaultValue)
        {
            string stringValue = GetStringValue(parameterName, null);

            if (stringValue == null)
                return defaultValue;

            try
            {
                return double.Parse(stringValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {

                return defaultValue;
            }
        }

        #endregion

        #region Load and Save Methods
        public void LoadFromStream(Stream stream)
        {
            XDocument doc = XDocument.Load(stream);

            // Loading replaces all entries and restarts lookups at index 0.
            entries.Clear();
            previousValueIndex = 0;

            // Descendants flattens nested elements in document order; an element with children
            // also yields their concatenated text as its value.
            foreach (XElement element in doc.Root.Descendants())
            {
                entries.Add(new KeyValuePair<string, string>(element.Name.ToString(), element.Value));
            }
        }

        public void StoreToStream(Stream fileStream)
        {
            XDocument doc = new XDocument(new XElement("Root"));
            doc.Declaration = new XDeclaration("1.0", "", "");
            foreach (KeyValuePair<string, string> pair in entries)
            {
                // The key becomes the element name, so names that are not valid XML names throw
                // here.
                XElement element = new XElement(pair.Key);
                element.Value = pair.Value;
                doc.Root.Add(element);
            }
            doc.Save(fileStream);
        }
        #endregion
    }
}
