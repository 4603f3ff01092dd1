/*
 * Tests a console program that copies connection strings and setting values from a source config
 * into a target config, by running the built program as a child process and checking its exit
 * code, its combined output and the rewritten target file. Each test writes its XML files into its
 * own temporary folder, because xUnit creates a new class instance per test, and Dispose deletes
 * that folder recursively.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Xunit;

namespace ConsoleApp1.Tests
{
    public class ProgramTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // Main ends with Environment.Exit on the usage path, so the built program runs as a child process.
        private static (int ExitCode, string Output) Run(params string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ConsoleApp1.dll"));
            foreach (string arg in args)
                startInfo.ArgumentList.Add(arg);
            using Process process = Process.Start(startInfo);
            // Standard output and standard error are joined so assertions can match text from
            // either stream.
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        private string WriteConfig(string fileName, string connectionStrings, string settings)
        {
            string path = Path.Combine(folder, fileName);
            // The files are built with the connectionStrings and userSettings sections that the
            // assertions query.
            File.WriteAllText(path, $"<configuration><connectionStrings>{connectionStrings}</connectionStrings><userSettings><PhotoTransporter.Properties.Settings>{settings}</PhotoTransporter.Properties.Settings></userSettings></configuration>");
            return path;
        }

        private static string Setting(string name, string value, string serializeAs = "String")
        {
            return $"<setting name=\"{name}\" serializeAs=\"{serializeAs}\"><value>{value}</value></setting>";
        }

        private static string Value(XmlDocument document, string name)
        {
            // Returns null when no setting has that name, which lets a test assert that a setting
            // was not added.
            return document.SelectSingleNode($"//setting[@name='{name}']/value")?.InnerText;
        }

        [Fact]
        public void FewerThanTwoArgumentsPrintsUsageAndExitsZero()
        {
            (int exitCode, string output) = Run("only-source.config");

            Assert.Equal(0, exitCode);
            Assert.Contains("Usage: ConsoleApp1 source target [url]", output);
        }

        [Fact]
        public void CopiesConnectionStringsAndChangedSettingsOnly()
        {
            // Trace: Folder differs and is copied; Retries is equal; Mode stays Slow although its
            // value differs (its source entry has serializeAs Xml); OnlySource has no target entry
            // and is not added. That gives the expected count of 1.
            string source = WriteConfig("old.config", "<add name=\"Main\" connectionString=\"Server=old\" />",
                "<!-- kept -->" + Setting("Folder", "C:\\Photos") + Setting("Retries", "3") + Setting("Mode", "Fast", "Xml") + Setting("OnlySource", "x"));
            // The target has an extra connection string, Extra, so the exact InnerXml check below
            // shows the section is replaced by the source's entries.
            string target = WriteConfig("new.config", "<add name=\"Main\" connectionString=\"Server=new\" /><add name=\"Extra\" connectionString=\"e\" />",
                Setting("Folder", "D:\\Default") + Setting("Retries", "3") + Setting("Mode", "Slow"));

            (int exitCode, string output) = Run(source, target);

            XmlDocument result = new XmlDocument();
            result.Load(target);
            Assert.Equal(0, exitCode);
            Assert.Equal("<add name=\"Main\" connectionString=\"Server=old\" />", result.SelectSingleNode("/configuration/connectionStrings").InnerXml);
            Assert.Equal("C:\\Photos", Value(result, "Folder"));
            Assert.Equal("Slow", Value(result, "Mode"));
            Assert.Null(Value(result, "OnlySource"));
            Assert.Contains("XML files updated 1 elements successfully.", output);
            Assert.Contains("Folder -> C:\\Photos", output);
        }

        [Fact]
        public void UrlArgumentSetsEndpointOverTheSourceValue()
        {
            string url = "http://host/api?a=1&b=2";
            string source = WriteConfig("old.config", "", Setting("Endpoint", "http://old/api"));
            // The comment node sits beside the setting, yet the expected count is still one
            // element.
            string target = WriteConfig("new.config", "", "<!-- kept -->" + Setting("Endpoint", "http://new/api"));

            (int exitCode, string output) = Run(source, target, url);

            Assert.Equal(0, exitCode);
            // The raw file text must show the ampersand escaped as &amp;, so the URL is stored as
            // XML text.
            Assert.Contains("<value>http://host/api?a=1&amp;b=2</value>", File.ReadAllText(target));
            Assert.Contains("URL = " + url, output);
            Assert.Contains("XML files updated 1 elements successfully.", output);
            Assert.Contains("Endpoint -> " + url, output);
        }

        [Fact]
        public void MissingSourceFailsAndLeavesTargetUnchanged()
        {
            string target = WriteConfig("new.config", "", Setting("Folder", "D:\\Default"));
            string before = File.ReadAllText(target);

            // The source path names a file that was never written into the folder.
            int exitCode = Run(Path.Combine(folder, "missing.config"), target).ExitCode;

            Assert.NotEqual(0, exitCode);
            // Comparing the full text shows the target file was not rewritten after the failure.
            Assert.Equal(before, File.ReadAllText(target));
        }
    }
}
