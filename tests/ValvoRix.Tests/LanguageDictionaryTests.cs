/*
 * Checks the shipped language dictionaries against the loaded alarm list. It loads the shipped
 * model data through the shared iniManager and builds the required keys from each alarm code. It
 * then reads each language's XAML dictionary by its x:Key attributes. Every required key must be
 * present and non-blank, and every language must share the first language's key set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ValvoRix;
using Xunit;

namespace ValvoRix.Tests
{
    [Collection("GlobalDefine")]
    public class LanguageDictionaryTests
    {
        /// <summary>
        /// The Key attribute in this namespace names each dictionary entry, so it is the attribute
        /// read as x:Key.
        /// </summary>
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// The device overview header and the alarm information texts have no English fallback in
        /// the code: each of the four dictionaries must hold them, and all four the same keys.
        /// </summary>
        [Fact]
        public void EveryLanguageHoldsTheKeysWithoutFallback()
        {
            GlobalDefine.iniManager.SetDataFolderPath(ShippedModel.DataFolder());
            Assert.True(GlobalDefine.iniManager.LoadModelData(ShippedModel.Model, ShippedModel.Config), GlobalDefine.iniManager.GetDebugMsg());
            List<AlarmInfo> alarms = new List<AlarmInfo>(GlobalDefine.AlarmInfoList);
            Assert.NotEmpty(alarms);

            // Keys as AlarmInfoViewModel builds them: "AL" + the code in hex without padding.
            List<string> required = new List<string> { "StrDeviceOverviewHeader" };
            foreach (AlarmInfo alarm in alarms)
            {
                // For example, alarm code 0x1A gives "AL1A", since ToUpper makes the hex letters
                // upper case.
                string alarmKey = "AL" + Convert.ToString(alarm.alarmCode, 16).ToUpper();
                required.AddRange(new[] { alarmKey + "-Name", alarmKey + "-Content", alarmKey + "-Reason_0", alarmKey + "-Handle_0.0" });
            }

            HashSet<string> firstKeys = null;
            foreach (string lang in new[] { "en", "cht", "chs", "ja" })
            {
                string path = Path.Combine(ShippedModel.RepoFolder(), "002_ASDASafe", "src", "ASDA_Safe", "Views", "Language", "StringDictionary." + lang + ".xaml");
                // ToDictionary throws on a repeated x:Key, and on an element without one, because
                // its key is null.
                Dictionary<string, string> entries = XDocument.Load(path).Root.Elements()
                    .ToDictionary(e => (string)e.Attribute(Xaml + "Key"), e => e.Value);

                foreach (string key in required)
                {
                    // A value of "Empty" counts as missing text, the same as an empty value.
                    Assert.True(entries.ContainsKey(key) && entries[key] != string.Empty && entries[key] != "Empty", lang + ": " + key);
                }

                // The first language, "en", sets the reference key set, which trivially equals
                // itself.
                if (firstKeys == null)
                {
                    firstKeys = new HashSet<string>(entries.Keys);
                }
                Assert.True(firstKeys.SetEquals(entries.Keys), lang + " differs from en in its keys");
            }
        }
    }
}
