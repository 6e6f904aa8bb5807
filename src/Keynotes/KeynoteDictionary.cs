using System;
using System.Collections.Specialized;
using Autodesk.ADT.AecDtlDbLib.Keynotes.DBAccess;

namespace Autodesk.ADT.AecDtlDbLib.Keynotes
{
    /// <summary>
    /// A class used for storing keynotes. It contains a dictionary of the currently used keynotes, as well as a list of the databases from which the keynotes should be loaded.
    /// </summary>
    public class KeynoteDictionary
    {
        /// <summary>
        /// Dictionary used for storing the currently used keynotes, mapped by key.
        /// </summary>
        StringDictionary dictionary = new StringDictionary();

        /// <summary>
        /// A Keynote finder object initialised to the same database list as KeynoteDictionary.
        /// </summary>
        KeynoteFinder keynoteFinder = new KeynoteFinder();

        /// <summary>
        /// Creates a new instance of KeynoteDictionary.
        /// </summary>
        public KeynoteDictionary()
        {
        }

        /// <summary>
        /// A list containing the keynote databases to look in.
        /// </summary>
        public StringCollection DBList
        {
            get { return keynoteFinder.DbList; }
            set { keynoteFinder.DbList = value; }
        }

        /// <summary>
        /// Gets the referece to a Keynote finder object initialised to the same database list as KeynoteDictionary.
        /// </summary>
        public KeynoteFinder KeynoteFinder
        {
            get { return keynoteFinder; }
        }

        /// <summary>
        /// Clears the database list as well as the internal dictionary.
        /// </summary>
        public void ClearAll()
        {
            keynoteFinder.DbList.Clear();
            dictionary.Clear();
        }

        /// <summary>
        /// Clears the keynote table. Does not clear the db list.
        /// </summary>
        public void ClearKeynoteData()
        {
            dictionary.Clear();
        }

        /// <summary>
        /// Performs a lookup into the internal dictionary and returns the keynote associated with the specified key.
        /// </summary>
        /// <param name="key">The keynote to look up.</param>
        /// <returns>The keynote if it is present in the keynote table. Null otherwise.</returns>
        public string GetNote(System.String key)
        {
            // StringDictionary stores keys in lower case and its indexer lowers the lookup key, so
            // lookup ignores case; a missing key gives null.
            return dictionary[key];
        }

        /// <summary>
        /// Updates the internal dictionary.
        /// </summary>
        /// <param name="inputKeys">An input from where to take the search keys.</param>
        /// <returns>True on success.</returns>
        public bool UpdateDictionary(StringCollection inputKeys)
        {
            if (dictionary == null)
            {
                dictionary = new StringDictionary();
            }

            // Extract the keys that are not present in the keynote table:
            StringCollection keysNotInDictionary = new StringCollection();
            StringCollection upperInputKeys = new StringCollection();
            foreach (string curKey in inputKeys)
            {
                upperInputKeys.Add(curKey.ToUpper());
                if (!dictionary.ContainsKey(curKey))
                {
                    keysNotInDictionary.Add(curKey);
                }
            }

            // Collect the keys that should be removed from the keynote table:
            StringCollection keysThatAreUnused = new StringCollection();
            System.Collections.IEnumerator enumerator = dictionary.Keys.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string inDictKey = enumerator.Current as System.String;
                // Stored keys come back in lower case, so both sides are compared in upper case.
                if (!upperInputKeys.Contains(inDictKey.ToUpper())) // Convert the inDictKey to uppercase and then test for presence in the input keys.
                {
                    keysThatAreUnused.Add(inDictKey);
                }
            }

            // Remove the unused keys from the table
            foreach (string unusedKey in keysThatAreUnused)
            {
                dictionary.Remove(unusedKey);
            }

            // Look up the used but not presently in dictionary keys
            StringDictionary newKeynotes = keynoteFinder.GetkeynoteDictionary(keysNotInDictionary);
            enumerator = newKeynotes.Keys.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string keyToAddToDictionary = enumerator.Current as System.String;
                // Add throws if two input keys differ only in case, since both map to the same
                // stored key.
                dictionary.Add(keyToAddToDictionary, newKeynotes[keyToAddToDictionary]);
            }

            return true;
        }
    }
}
