/*
 * Checks XAML resource dictionaries against the C# and XAML sources that read them. Root finds the
 * solution folder, Load indexes a dictionary's keyed elements, ScanKeys collects the keys the
 * sources name and the types they cast them to, and AssertDefined requires each key to exist with
 * the matching element type and every String entry to format. The program test adds MessageCode
 * names, the library test drops keys the host supplies, and the last test checks the login user
 * name pattern.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Selnevel.Tests
{
    /// <summary>
    /// The resource dictionaries are read as text (WPF does not run here): every key the sources
    /// look up must be defined, with the type the code casts it to.
    /// </summary>
    public class ResourceKeysTests
    {
        /// <summary>
        /// X + "Key" and X + "Name" reach the x:Key and x:Name attributes.
        /// </summary>
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        // Keys the library controls read from the hosting application, not from CommonUI.xaml.
        static readonly string[] HostKeys =
        {
            "CMN_MinHeight_AdminControl", "CMN_MinHeight_AdminControlNotSupportFocus", "Other_AdminControlWindowTitle",
            "Warning_CanNotGetCameraControlRight", "Button_BackLightOn", "Button_BackLightOff",
            "ControlRightSelectButton", "ControlRightNormalButton", "Icon_DegitalZoomIn", "Icon_ZoomIn",
        };

        /// <summary>
        /// Walks up from the test output folder until one holds Selnevel.sln; with no such folder,
        /// Parent reaches null and the loop throws NullReferenceException.
        /// </summary>
        static string Root()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Selnevel.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>
        /// Only the root's direct children with an x:Key are indexed; ToDictionary throws
        /// ArgumentException if two share a key.
        /// </summary>
        static Dictionary<string, XElement> Load(string path)
        {
            return XDocument.Load(path).Root.Elements().Where(e => e.Attribute(X + "Key") != null)
                .ToDictionary(e => e.Attribute(X + "Key").Value);
        }

        // Keys (with the type the code casts to, or null) named by FindResource/TryFindResource calls,
        // by key-like string literals handed to them through a variable, and by {Dynamic|Static}Resource.
        static Dictionary<string, string> ScanKeys(string folder)
        {
            var keys = new Dictionary<string, string>();
            foreach (var file in Directory.GetFiles(folder, "*.cs", SearchOption.AllDirectories))
            {
                string text = File.ReadAllText(file);
                // The lazy capture cannot cross a semicolon and stops at the first ) followed by ;
                // , ) as or +; every quoted word inside it counts as an untyped key.
                foreach (Match call in Regex.Matches(text, @"FindResource\(([^;]*?)\)\s*(?:[;,)]|as\b|\+)"))
                    foreach (Match literal in Regex.Matches(call.Groups[1].Value, "\"(\\w+)\""))
                        keys[literal.Groups[1].Value] = null;
                // Literals with these prefixes count as keys wherever they stand, which catches
                // keys handed to FindResource through a variable.
                foreach (Match literal in Regex.Matches(text, "\"((?:Content|Other|Format|Width)_\\w+)\""))
                    keys[literal.Groups[1].Value] = null;
                // Matches one or more casts, an optional ((App)...). or dotted receiver, then
                // FindResource with a literal; group 1 keeps the last cast, the one next to the
                // call. This runs after the untyped scans, so within a file the type wins, but a
                // later file's untyped match sets the key back to null.
                foreach (Match cast in Regex.Matches(text, @"(?:\((\w+)\)\s*)+(?:\(\(App\)[\w.]+\)\s*\.|[\w.]+\s*\.)?\s*FindResource\(\s*""(\w+)""\s*\)"))
                    keys[cast.Groups[2].Value] = cast.Groups[1].Value;
            }
            foreach (var file in Directory.GetFiles(folder, "*.xaml", SearchOption.AllDirectories))
                foreach (Match m in Regex.Matches(File.ReadAllText(file), @"\{(?:Dynamic|Static)Resource\s+(?:ResourceKey=)?(\w+)\s*\}"))
                    keys[m.Groups[1].Value] = null;
            return keys;
        }

        static void AssertDefined(Dictionary<string, string> keys, Dictionary<string, XElement> dictionary)
        {
            // Maps a cast name to the element name used in the dictionary, such as double to
            // Double; a cast missing from this map throws KeyNotFoundException.
            var types = new Dictionary<string, string> { { "int", "Int32" }, { "double", "Double" }, { "string", "String" }, { "String", "String" }, { "Style", "Style" } };
            // Comparing with an empty array makes a failure list every missing key at once.
            Assert.Equal(new string[0], keys.Keys.Where(k => !dictionary.ContainsKey(k)).ToArray());
            foreach (var key in keys.Where(k => k.Value != null))
                Assert.True(types[key.Value] == dictionary[key.Key].Name.LocalName, key.Key + " is cast to " + key.Value);
            // Every text is a valid composite format for the one or two arguments the code passes.
            foreach (var text in dictionary.Values.Where(e => e.Name.LocalName == "String"))
                string.Format(text.Value, "\n", "x");
        }

        [Fact]
        public void ProgramDictionaryDefinesEveryKeyTheProgramReads()
        {
            string src = Path.Combine(Root(), "002_SelnevelRecordedVideoUtility", "src");
            var dictionary = Load(Path.Combine(src, "Resources", "RecordedVideoUtility.xaml"));
            var keys = ScanKeys(src);
            Assert.Contains("Other_ApplicationName", keys.Keys);
            Assert.Equal("double", keys["Width_FilterControlBorderFilter"]);

            // One message text per MessageCode name (the enum is read from its source).
            string box = File.ReadAllText(Path.Combine(src, "RecordedVideoUtilityMessageBox.cs"));
            string codes = Regex.Match(box, @"enum MessageCode\s*\{(.*?)\}", RegexOptions.Singleline).Groups[1].Value;
            var names = Regex.Matches(Regex.Replace(codes, "///.*", ""), @"(\w+)\s*=\s*\d+").Cast<Match>().Select(m => m.Groups[1].Value).Where(n => n != "None").ToList();
            Assert.Equal(39, names.Count);
            foreach (var name in names)
                keys[name] = "string";
            AssertDefined(keys, dictionary);

            foreach (var header in new[] { "GridViewColumnHeader_RVUtil", "GridViewColumnHeaderUp_RVUtil", "GridViewColumnHeaderDown_RVUtil" })
                Assert.Equal("GridViewColumnHeader", (string)dictionary[header].Attribute("TargetType"));
            foreach (var button in new[] { "PlayAndStopButton", "PlayAndStopButtonInPlay", "RWButton", "RWButtonPressed", "FFButton", "FFButtonPressed" })
                Assert.Equal("Button", (string)dictionary[button].Attribute("TargetType"));

            // File names are 14 digits (the code probes "00000000000000.mov").
            var time = new DateTime(2024, 1, 5, 10, 30, 15);
            Assert.Equal("20240105103015", time.ToString(dictionary["Format_Snapshot"].Value, CultureInfo.InvariantCulture));
            Assert.Equal("A - 10:30:15", string.Format(dictionary["Format_DateTimeSplit"].Value, "A", time.ToString(dictionary["Format_DayTime"].Value, CultureInfo.InvariantCulture)));
        }

        [Fact]
        public void CommonUIDefinesEveryKeyTheLibraryControlsRead()
        {
            string root = Path.Combine(Root(), "001_Selnevel");
            var dictionary = Load(Path.Combine(root, "CommonUI", "CommonUI.xaml"));
            var keys = ScanKeys(Path.Combine(root, "src"));
            Assert.Equal("double", keys["CMN_Width_AdminControl"]);
            Assert.Contains("CMN_Content_ExposureControlLabelGain", keys.Keys);
            // Remove returns false for a host key the sources no longer read, so the list must
            // track the code; the remaining keys must be in CommonUI.xaml.
            foreach (var key in HostKeys)
                Assert.True(keys.Remove(key), key);
            AssertDefined(keys, dictionary);
            // The shutter template takes the denominator: 250 gives 1/250.
            Assert.Equal("1/250", string.Format(dictionary["CMN_Other_ExposureControlShutterSpeedTemplate"].Value, 250));
        }

        [Fact]
        public void LoginUserNameBoxHasAPatternThatRefusesWhatBasicAuthCannotCarry()
        {
            // InputLimitationTextBox matches its InvalidPattern on every text change: without one it throws.
            XNamespace local = "clr-namespace:Selnevel.Common.Control";
            // Single throws unless exactly one InputLimitationTextBox has this x:Name.
            var box = XDocument.Load(Path.Combine(Root(), "001_Selnevel/src/Common/Control/LoginControl.xaml"))
                .Descendants(local + "InputLimitationTextBox").Single(e => e.Attribute(X + "Name").Value == "Control_TextBox_UserName");
            string pattern = box.Attribute("InvalidPattern").Value;
            // The pattern matches invalid text: a name of letters, digits, underscore and dot
            // passes, while a colon, the Basic credentials separator, or a space is caught.
            Assert.DoesNotMatch(pattern, "root_01.admin");
            Assert.Matches(pattern, "user:name");
            Assert.Matches(pattern, "user name");
        }
    }
}
