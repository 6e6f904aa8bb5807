/*
 * Command-line lookup: the first argument is split on commas into a list of database names, every
 * later argument becomes an upper-cased key, and both go to a KeynoteDictionary. DBList is set
 * before UpdateDictionary is called once with the whole key list. Each key is then printed,
 * tab-separated, with the note GetNote gives for it.
 */
using System;
using System.Collections.Specialized;
using Autodesk.ADT.AecDtlDbLib.Keynotes;

namespace KeynoteLookup
{
    /// <summary>
    /// Looks keys up in keynote databases and prints each key with its note.
    /// Usage: KeynoteLookup.exe DATABASE[,DATABASE...] KEY [KEY...]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Fewer than two arguments means no key was given. Exit code 2 marks this usage error,
            // while 0 is returned after a lookup even when no key was found.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: KeynoteLookup.exe DATABASE[,DATABASE...] KEY [KEY...]");
                return 2;
            }

            StringCollection databases = new StringCollection();
            databases.AddRange(args[0].Split(','));
            StringCollection keys = new StringCollection();
            for (int i = 1; i < args.Length; i++)
            {
                // Keys are upper-cased before the lookup, so "k1" and "K1" ask for the same note,
                // and the upper-cased form is what gets printed.
                keys.Add(args[i].ToUpper());
            }

            KeynoteDictionary dictionary = new KeynoteDictionary();
            dictionary.DBList = databases;
            dictionary.UpdateDictionary(keys);

            foreach (string key in keys)
            {
                // A null from GetNote is printed as "(not found)" rather than as an empty column.
                Console.WriteLine("{0}\t{1}", key, dictionary.GetNote(key) ?? "(not found)");
            }
            return 0;
        }
    }
}
