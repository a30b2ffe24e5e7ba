/*
 * Checks the model classes without a device: a DeviceConfig survives a round trip through
 * XmlSerializer as a settings template does, AlarmSetting.IsSame ignores the fields of disabled
 * limits, and the whole-hour time-zone list lines up with GetIndex.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UsbLogger.Model;
using Xunit;

namespace UsbLogger.Tests
{
    public class ModelTests
    {
        [Fact]
        public void TemplateWrittenAndReadBackIsEqual()
        {
            var config = new DeviceConfig(new Device() { ID = "BL0000000001", DType = DeviceType.TempU04 });
            config.Timezone[0] = -3;
            config.Timezone[1] = 30;
            config.Interval = 600;
            config.StartTime = -1;
            config.LCD = 15;
            config.PDFLanguage = "ru-RU";
            config.Description = "Склад 1";
            config.TemperatureAlarmList = new List<AlarmSetting>()
            {
                new AlarmSetting(true, 2.5, true, 8, 1, 600, 0, 0),
                new AlarmSetting(false, -1, true, 12.5, 0, 0, 1, 3600)
            };
            var serializer = new XmlSerializer(typeof(DeviceConfig));
            var writer = new StringWriter();
            serializer.Serialize(writer, config);

            // Reading goes through an XmlReader that refuses DTDs and resolves nothing external,
            // so the template text is parsed only as plain XML.
            var read = (DeviceConfig)serializer.Deserialize(XmlReader.Create(new StringReader(writer.ToString()), new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));

            Assert.Equal("BL0000000001", read.ID);
            Assert.Equal(new[] { -3, 30 }, read.Timezone);
            Assert.Equal(600, read.Interval);
            Assert.Equal(-1, read.StartTime);
            Assert.Equal(15, read.LCD);
            // RepeateStart is never set in this test, so the -1 read back is the constructor
            // default surviving serialization.
            Assert.Equal(-1, read.RepeateStart);
            Assert.Equal("ru-RU", read.PDFLanguage);
            Assert.Equal("Склад 1", read.Description);
            Assert.Equal(2, read.TemperatureAlarmList.Count);
            for (var i = 0; i < 2; i++)
            {
                // IsSame skips the values of disabled limits, so the second entry's disabled L of
                // -1 is checked on its own by the next assertion.
                Assert.True(read.TemperatureAlarmList[i].IsSame(config.TemperatureAlarmList[i]));
                Assert.Equal(config.TemperatureAlarmList[i].L, read.TemperatureAlarmList[i].L);
            }
        }

        [Fact]
        public void IsSameComparesOnlyWhatEnabledLimitsKeep()
        {
            var sent = new AlarmSetting(true, 2.5, false, 30, 1, 600, 1, 60);

            // A disabled limit reads back with zeros.
            Assert.True(new AlarmSetting(true, 2.5, false, 0, 1, 600, 0, 0).IsSame(sent));
            // Each case below changes one thing from the passing read-back: the L threshold, the L
            // type, the L delay, then the H enable flag and the L enable flag, and IsSame must
            // catch each.
            Assert.False(new AlarmSetting(true, 2.4, false, 0, 1, 600, 0, 0).IsSame(sent));
            Assert.False(new AlarmSetting(true, 2.5, false, 0, 0, 600, 0, 0).IsSame(sent));
            Assert.False(new AlarmSetting(true, 2.5, false, 0, 1, 660, 0, 0).IsSame(sent));
            Assert.False(new AlarmSetting(true, 2.5, true, 30, 1, 600, 1, 60).IsSame(sent));
            Assert.False(new AlarmSetting(false, 0, false, 0, 0, 0, 0, 0).IsSame(sent));
        }

        [Fact]
        public void TimeZoneListNamesWholeHoursAndGetIndexFindsThem()
        {
            var list = TimeZone.GetTimeZoneList();

            // Hours -12 to +12 make 25 entries, and GetIndex adds 12, so -5 lands at index 7 and
            // UTC at index 12.
            Assert.Equal(25, list.Count);
            Assert.Equal("-12", list[0].TimeZoneName);
            Assert.Equal("+12", list[24].TimeZoneName);
            Assert.Equal("-5", list[TimeZone.GetIndex(-5)].TimeZoneName);
            Assert.Equal("UTC", list[TimeZone.GetIndex(0)].TimeZoneName);
            Assert.Equal("+3", list[TimeZone.GetIndex(3)].TimeZoneName);
        }
    }
}
