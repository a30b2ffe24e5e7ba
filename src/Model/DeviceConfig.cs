using System.Collections.Generic;
namespace UsbLogger.Model
{
    /// <summary>
    /// The logger's settings as the form shows them; also the XML of a settings template.
    /// Times are DateTimeUtil timestamps; -1 marks a setting that is off or absent.
    /// </summary>
    public class DeviceConfig
    {
        public string ID { get; set; }
        /// <summary>0 °C, 1 °F.</summary>
        public int TemperatureUnit { get; set; }
        public int Interval { get; set; }
        public int DelayTime { get; set; }
        /// <summary>Hours and minutes.</summary>
        public int[] Timezone { get; set; }
        public bool IsButtonStop { get; set; }
        public long DeviceDateTime { get; set; }
        public long StartTime { get; set; }
        public int LCD { get; set; }
        public int RepeateStart { get; set; }
        public int TimeFormat { get; set; }
        public int ChartSet { get; set; }
        public string PDFLanguage { get; set; }
        public string Description { get; set; }
        public double TemperatureCalibration { get; set; }
        public int AlarmDelayTime { get; set; }
        public List<AlarmSetting> TemperatureAlarmList { get; set; }

        public DeviceConfig()
        {
            this.Timezone = new int[2];
            this.RepeateStart = -1;
        }

        public DeviceConfig(Device device) : this()
        {
            this.ID = device.ID;
        }
    }
}
