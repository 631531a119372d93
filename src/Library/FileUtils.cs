/*
 * Provides folder lookups passed through EnsureEndsWithBackslash, and two regex-driven rewrites of
 * a text file. Each rewrite first reads the whole file into a list and closes the reader, then
 * reopens the same file for writing. The file is therefore replaced only after reading has
 * finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TaltaTor.Library.Extensions;

namespace TaltaTor.Library
{
    public class FileUtils
    {
        public static string GetAssemblyLocation()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)).EnsureEndsWithBackslash();
        }

        public static string GetProgramData()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).EnsureEndsWithBackslash();
        }

        internal static string GetMyDocuments()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal).EnsureEndsWithBackslash();
        }

        /// <summary>
        /// Keeps only the lines that do not match. The file is rewritten even when nothing matches,
        /// with every line, the last included, ending in the writer's newline.
        /// </summary>
        public static void RemoveLine(string fileName, string regexPattern)
        {
            string line;
            List<string> lineList = new List<string>();
            using (StreamReader inputfile = new StreamReader(fileName))
            {
                while ((line = inputfile.ReadLine()) != null)
                {
                    if (!line.IsMatchingTo(regexPattern))
                        lineList.Add(line);
                }
                inputfile.Close();
                inputfile.Dispose();
            }
            using (StreamWriter outputfile = new StreamWriter(fileName))
            {
                foreach (string newline in lineList)
                    outputfile.WriteLine(newline);
                outputfile.Close();
                outputfile.Dispose();
            }
        }

        /// <summary>
        /// Every matching line becomes newLine, so three matches produce three copies of it; when
        /// no line matches, nothing is added.
        /// </summary>
        public static void ReplaceLine(string fileName, string regexPattern, string newLine)
        {
            string line;
            List<string> lineList = new List<string>();
            using (StreamReader inputfile = new StreamReader(fileName))
            {
                while ((line = inputfile.ReadLine()) != null)
                {
                    if (line.IsMatchingTo(regexPattern))
                        lineList.Add(newLine);
                    else
                        lineList.Add(line);
                }
                inputfile.Close();
                inputfile.Dispose();
            }
            using (StreamWriter outputfile = new StreamWriter(fileName))
            {
                foreach (string newline in lineList)
                    outputfile.WriteLine(newline);
                outputfile.Close();
                outputfile.Dispose();
            }
        }
    }
}
