/*
 * Loads USB_Speed_Up.exe from the test's own output folder and reads every entry of its
 * USB_Speed_Up.g.resources. It then checks for the 1080p and 2160p image dictionaries, an English
 * dictionary holding every language key and the icon path, and a loadable icon.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using Xunit;

namespace SyvaNo.OverClock.Tests
{
    /// <summary>
    /// USB Speed Up's startup stops with an error where a dictionary it loads, a key it looks up
    /// or the tray icon is missing from USB_Speed_Up.exe.
    /// </summary>
    public class ProgramResourceTests
    {
        /// <summary>
        /// Each key is searched as plain text in the compiled dictionary, so a key that was renamed
        /// or dropped fails the test.
        /// </summary>
        private static readonly string[] LanguageKeys =
        {
            "Str_Icon_Path", "Str_ti_Exit", "Str_ti_Show", "Str_msg_Resource_not_find", "Str_msg_Screen_resolution_not_support",
            "Str_msg_OS_not_support", "Str_msg_API_not_support", "Str_msg_API_not_compatible", "Str_msg_API_not_find",
            "Str_msg_Platform_not_support", "Str_msg_Unknown_OS", "Str_msg_No_connections_available",
            "Str_msg_usb_speed_up_enable_failed", "Str_msg_usb_speed_up_disable_failed",
        };

        [Fact]
        public void The_program_holds_its_dictionaries_every_language_key_and_a_loadable_tray_icon()
        {
            Assembly program = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(typeof(ProgramResourceTests).Assembly.Location), "USB_Speed_Up.exe"));
            Hashtable resources = new Hashtable();
            using (ResourceReader reader = new ResourceReader(program.GetManifestResourceStream("USB_Speed_Up.g.resources")))
            {
                // Entries are copied into a Hashtable so the checks below can look them up by
                // name.
                foreach (DictionaryEntry entry in reader) resources[entry.Key] = entry.Value;
            }
            Assert.Contains("resources/img/1080p/gamingimage.baml", resources.Keys.Cast<string>());
            Assert.Contains("resources/img/2160p/gamingimage.baml", resources.Keys.Cast<string>());

            // Up to 1 MiB of the compiled dictionary is decoded as UTF-8, so that its key names
            // and the icon's pack URI can be found by substring search.
            string language = Encoding.UTF8.GetString(new BinaryReader((Stream)resources["resources/langs/1033.baml"]).ReadBytes(1 << 20));
            Assert.All(LanguageKeys, key => Assert.Contains(key, language));
            Assert.Contains("pack://application:,,,/Resources/Img/USB_Speed_Up.ico", language);

            // Building the Icon fails on data it can't read, and the width of the image it loads
            // must be 16.
            using (System.Drawing.Icon icon = new System.Drawing.Icon((Stream)resources["resources/img/usb_speed_up.ico"]))
            {
                Assert.Equal(16, icon.Width);
            }
        }
    }
}
