/*
 * Copies settings from one XML configuration file into another and saves the second file in place.
 * The target's connection strings section is replaced whole by the source's. Then each element
 * under the PhotoTransporter.Properties.Settings section of the target takes the source's value
 * when the name and serializeAs both match and the values differ. An optional third argument then
 * overwrites the value of the Endpoint setting. Every changed setting is gathered in a dictionary
 * keyed by name, and its count and entries are printed after the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ConsoleApp1
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.ForegroundColor = ConsoleColor.DarkYellow;
            // With fewer than two arguments the program prints usage and exits with code 0 before
            // any file is opened. The color is reset first because Exit skips the reset at the end
            // of Main.
            if (args.Length < 2)
            {
                printUsage();
                Console.ResetColor();
                Environment.Exit(0);
            }

            string sourcePath = args[0];
            string targetPath = args[1];
            string endpointUrl = null;

            if (args.Length > 2)
                endpointUrl = args[2];

            XmlDocument sourceDocument = new XmlDocument();
            sourceDocument.Load(sourcePath);
            XmlDocument targetDocument = new XmlDocument();
            targetDocument.Load(targetPath);

            XmlNode sourceConnectionStringNode = sourceDocument.SelectSingleNode("/configuration/connectionStrings");
            // This replaces the target's whole connectionStrings content, so entries that exist
            // only in the target are lost.
            targetDocument.SelectSingleNode("/configuration/connectionStrings").InnerXml = sourceConnectionStringNode.InnerXml;

            XmlNodeList sourcePropertyNodes = sourceDocument.GetElementsByTagName("PhotoTransporter.Properties.Settings")[0].ChildNodes;
            XmlNodeList targetPropertyNodes = targetDocument.GetElementsByTagName("PhotoTransporter.Properties.Settings")[0].ChildNodes;
            Dictionary<string, string> updatedSettings = new Dictionary<string, string>();
            // OfType<XmlElement> skips comment and whitespace nodes among the children.
            foreach (XmlNode sourceSetting in sourcePropertyNodes.OfType<XmlElement>())
            {
                // A setting matches only if both name and serializeAs agree, so a setting whose
                // serializeAs differs keeps its target value.
                XmlNode matchingNode = targetPropertyNodes.OfType<XmlElement>().FirstOrDefault(node => node.Attributes["name"]?.Value == sourceSetting.Attributes["name"]?.Value && node.Attributes["serializeAs"]?.Value == sourceSetting.Attributes["serializeAs"]?.Value);
                // Equal values are skipped, so the summary lists only real changes.
                if (matchingNode != null && matchingNode.SelectSingleNode("value").InnerXml != sourceSetting.SelectSingleNode("value").InnerXml)
                {
                    matchingNode.SelectSingleNode("value").InnerXml = sourceSetting.SelectSingleNode("value").InnerXml;
                    updatedSettings.Add(matchingNode.Attributes["name"].Value, sourceSetting.SelectSingleNode("value").InnerXml);
                }
            }
            if (endpointUrl != null)
            {
                // Endpoint is matched by name alone here, unlike the copy loop above.
                XmlNode endpointNode = targetDocument.GetElementsByTagName("PhotoTransporter.Properties.Settings")[0].ChildNodes.OfType<XmlElement>().FirstOrDefault(node => node.Attributes["name"]?.Value == "Endpoint");
                if (endpointNode != null)
                {
                    // InnerText stores the URL as escaped text, not parsed markup.
                    endpointNode.SelectSingleNode("value").InnerText = endpointUrl;
                    string name = endpointNode.Attributes["name"].Value;
                    // The indexer is used instead of Add, so an Endpoint already copied from the
                    // source is overwritten by the URL rather than counted twice.
                    updatedSettings[name] = endpointUrl;
                    Console.WriteLine("URL = " + endpointUrl);
                }
            }

            targetDocument.Save(targetPath);
            Console.WriteLine($"XML files updated {updatedSettings.Count} elements successfully.");
            Console.WriteLine("Summary of updated elements");
            foreach (KeyValuePair<string, string> item in updatedSettings)
            {
                Console.ForegroundColor = ConsoleColor.DarkMagenta;
                Console.WriteLine(item.Key + " -> " + item.Value);
                Console.ForegroundColor = ConsoleColor.DarkMagenta;
                Console.WriteLine();
            }
            Console.ResetColor();
        }
        private static void printUsage()
        {
            // The usage line shows the running program's friendly name, so it follows whatever the
            // executable is called.
            Console.WriteLine($@"
PhotoTransporter installer will copy settings from an old version to a new version.
Usage: {AppDomain.CurrentDomain.FriendlyName} source target [url]

    - source: Source folder of phototransporter.exe.config
    - target: Target folder of phototransporter.exe.config
    - url: Optional parameter to update the Endpoint. If none is given, endpoint will not be updated
");
        }
    }
}
