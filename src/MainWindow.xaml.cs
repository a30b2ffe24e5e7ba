/*
 * Configures a USB temperature logger through a settings window. The native SCSI calls read and
 * write a 512-byte settings block, and the window turns that block into a DeviceConfig, shows it
 * in the controls, and checks edited values before writing them back. Read and Save both start in
 * ReadHardware, which reads a 6-byte hardware block on a worker task, enables controls by hardware
 * type and firmware version, and then calls ReadSetting or SaveSetting on the UI thread. DeviceID,
 * HardwareType and FirmwareVersion are filled by those reads and later copied into every config
 * that is built. The IsReading and IsSetting flags stop overlapping device operations, and
 * _TimeZone and _TimeZone_Min drive the one-second clock. GetConfig and ShowConfig also let a
 * config be saved to and loaded from XML template files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using UsbLogger.Model;
using UsbLogger.Utils;
namespace UsbLogger
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Locates the logger by vendor and product strings and returns a native handle. Every
        /// device operation here opens its own handle and closes it with CloseHandle before or
        /// after use.
        /// </summary>
        [DllImport("SCSI.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FindDevice(string ven, string product, string ver);

        /// <summary>
        /// Writes nLength bytes from pData at the device address nStartAddr. This window always
        /// uses command id 0xCE for writes: once for the settings block and once for each font
        /// chunk.
        /// </summary>
        [DllImport("SCSI.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern bool SendHWriteData(IntPtr hDrive, byte cmd_id, byte[] pData, int nLength, Int32 nStartAddr);

        /// <summary>
        /// Fills pData with nLength bytes read from nStartAddr using command 0xEC. The addresses
        /// used are 0x04000000 for the 6-byte hardware block, 0x2100 for the 12-byte ID and 0x18000
        /// for the 512-byte settings block.
        /// </summary>
        [DllImport("SCSI.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern bool SendHReadData(IntPtr hDrive, byte cmd_id, byte[] pData, int nLength, Int32 nStartAddr);

        [DllImport("kernel32", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);

        [DllImport("msvcrt.dll")]
        static extern IntPtr memcpy(IntPtr dest, IntPtr src, Int64 size);

        /// <summary>
        /// These two strings are passed unchanged to FindDevice on every open, so they must match
        /// what the device reports.
        /// </summary>
        public const string vendor = "Belrovel";// 厂商名
        public const string product = "DataLogger";// 设备产品code        

        /// <summary>
        /// Set by ReadSetting from byte 2 of the settings block. SaveSetting writes 0x01 to that
        /// byte when the name equals this text and 0x02 otherwise, and CheckWrite requires the
        /// read-back byte to match.
        /// </summary>
        public string TypeName = "Temperature & humidity sensor";


        /// <summary>
        /// A .NET DateTime format string used for the live clock and the device time.
        /// cbbTimeFormat_SelectionChanged swaps it between the day-first and month-first forms.
        /// </summary>
        public string TimeFormat = "dd/MM/yy HH:mm:ss";


        /// <summary>
        /// Filled once in the constructor. Only the TimeZoneName of each entry reaches the UI, as
        /// the items of cbbTimeZone.
        /// </summary>
        public List<Model.TimeZone> TimeZoneList;
        /// <summary>
        /// Refreshes txtDateTime every 1000 ms from a thread-pool thread, so its handler must go
        /// through the Dispatcher.
        /// </summary>
        public System.Timers.Timer _timer;
        /// <summary>
        /// Whole-hour UTC offset used for the clock and for the device time stamped by GetConfig.
        /// The selection handlers reparse it from combo text such as "+3", "-5" or "UTC".
        /// </summary>
        public double _TimeZone = 0;
        /// <summary>
        /// Minute part of the offset. After either selection handler runs, it carries the sign of
        /// _TimeZone, so zone -5 with minute 30 gives -30 and the clock shows UtcNow - 5h - 30m.
        /// </summary>
        public int _TimeZone_Min = 0;


        /// <summary>
        /// The 12-byte ASCII ID read by ReadSetting. It is copied into the Device of every config
        /// that GetConfig or GetDeviceConfig builds.
        /// </summary>
        private string DeviceID = "";
        /// <summary>
        /// HardwareVersion, HardwareType and FirmwareVersion each hold two bytes of the hardware
        /// block as a hex string. They stay empty until ReadHardware succeeds, and GetConfig treats
        /// an empty FirmwareVersion as 0.
        /// </summary>
        private string HardwareVersion = string.Empty;
        private string HardwareType = string.Empty;
        private string FirmwareVersion = string.Empty;

        /// <summary>
        /// IsReading is true while ReadSetting's task runs; it stops the clock updates and a second
        /// read. IsSetting is true while SaveSetting works, and ReadHardware refuses to start while
        /// either flag is set.
        /// </summary>
        public bool IsReading = false;
        public bool IsSetting = false;

        protected USBWatcher _UsbWatcher = new USBWatcher();

        #region Config
        /// <summary>
        /// One serializer instance is shared by template saving (btnConfigTemp_Click) and template
        /// loading (btnConfigTempOpen_Click).
        /// </summary>
        public XmlSerializer ConfigTempXmlConvert = new XmlSerializer(typeof(DeviceConfig));
        /// <summary>
        /// Ends with a backslash so that a file name can be appended directly. ShowConfigTemp lists
        /// this folder and btnConfigTemp_Click creates it when it is missing.
        /// </summary>
        public readonly string ConfigTempFilePath = AppDomain.CurrentDomain.BaseDirectory + "Config\\";
        #endregion



        /// <summary>
        /// Fills every combo box, computes the local UTC offset, starts the clock timer, selects
        /// defaults and lists the saved templates. The combos must be filled before any
        /// SelectedIndex is set, because the indexes are only valid against these lists.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // The ID comes from the device through ReadSetting and ShowConfig, so the user cannot
            // edit it.
            this.txtID.IsEnabled = false;

            #region timezone time 


            // Copies the zone names into a plain string array so that SelectedValue compares
            // against strings such as "UTC" or "+3".
            TimeZoneList = Model.TimeZone.GetTimeZoneList();
            var timeZones = new string[TimeZoneList.Count];
            for (var i = 0; i < TimeZoneList.Count; i++)
            {
                timeZones[i] = TimeZoneList[i].TimeZoneName;
            }
            this.cbbTimeZone.ItemsSource = timeZones;

            // Minute items run "00" to "59", so an item's index equals its value. ShowConfig
            // relies on this when it sets SelectedIndex from a stored minute count.
            var timeZoneMinutes = new string[60];
            for (var i = 0; i < 60; i++)
            {
                timeZoneMinutes[i] = i.ToString().PadLeft(2, '0');
            }
            this.cbbTimeZoneMinute.ItemsSource = timeZoneMinutes;
            try
            {

                // Splits the local offset in hours at the invariant '.' separator. For 5.5 the
                // parts are "5" and "5"; the minute part is padded to "50", and 50 * 0.6 = 30. For
                // 5.75 the minute part is 75 * 0.6 = 45. For -3.5 the hours are -3 and the minutes
                // are +30.
                var timeZone = System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture).Split('.');
                if (timeZone.Length > 1)
                {
                    // A whole-hour offset such as 3 produces a single part and leaves
                    // _TimeZone_Min at 0.
                    _TimeZone = Convert.ToInt32(timeZone[0]);
                    _TimeZone_Min = Convert.ToInt32(Convert.ToInt32(timeZone[1].PadRight(2, '0')) * 0.6);
                }
                else
                {
                    _TimeZone = Convert.ToInt32(timeZone[0]);
                }
                // Positive offsets need a leading "+", and 0 is "UTC", to match the combo items.
                this.cbbTimeZone.SelectedValue = _TimeZone > 0 ? "+" + _TimeZone.ToString() : _TimeZone == 0 ? "UTC" : _TimeZone.ToString();
                // The absolute value is taken so that a negative zone still selects a "30" item;
                // the sign is reapplied by the selection handlers.
                this.cbbTimeZoneMinute.SelectedValue = Math.Abs(this._TimeZone_Min).ToString().PadLeft(2, '0');
            }
            catch (Exception)
            {
                // Any failure above falls back to UTC. The minute combo keeps whatever selection
                // it already has.
                this.cbbTimeZone.SelectedValue = "UTC";
            }
            #endregion

            #region   PDF language&time format
            // Index 1 is selected by default. GetConfig maps index 1 to "ru-RU" and any other
            // index to "en-US", and it also picks the description encoding from this index.
            this.cbbPDFLanguage.ItemsSource = new string[] { "English", "русский" };
            this.cbbPDFLanguage.SelectedIndex = 1;


            // Index 0 is month-first and index 1 is day-first. GetConfig stores the index as
            // TimeFormat, and cbbTimeFormat_SelectionChanged maps it to a format string.
            this.cbbTimeFormat.ItemsSource = new string[] { "ММ/ДД/ГГ ЧЧ:ММ:СС", "ДД/ММ/ГГ ЧЧ:ММ:СС" };
            this.cbbTimeFormat.SelectedIndex = 1;
            #endregion

            #region Current time 

            this.txtDeviceDateTime.IsEnabled = false;
            // Shows the clock immediately instead of waiting one tick for the timer.
            this.txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(TimeFormat);
            this.txtDateTime.IsEnabled = false;
            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += new ElapsedEventHandler((object sender, System.Timers.ElapsedEventArgs e) =>
            {
                // Ticks that arrive while a settings read runs are dropped, and the clock catches
                // up on the next tick after IsReading clears.
                if (IsReading)
                {
                    return;
                }
                // Invoke blocks the timer thread until the UI thread has updated the text.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(TimeFormat);
                }));
            });
            _timer.Start();
            #endregion

            #region Startup  
            // The start-time combos start disabled to match the default immediate-start mode.
            // rbtStartup2_Checked and ShowConfig enable them.
            this.cbbStartTime_y.IsEnabled = false;
            this.cbbStartTime_mm.IsEnabled = false;
            this.cbbStartTime_d.IsEnabled = false;
            this.cbbStartTime_h.IsEnabled = false;
            this.cbbStartTime_m.IsEnabled = false;
            #endregion
            #region init param
            // SetComboBox(cbb, max) lists "00" to max, so every index equals its number. GetConfig
            // reads the item text back as a number, and ShowConfig writes values back as indexes.
            SetComboBox(this.cbbLCD_m, 4);
            SetComboBox(this.cbbLCD_s, 59);
            SetComboBox(this.cbbInterval_h, 18);
            SetComboBox(this.cbbInterval_m, 59);
            SetComboBox(this.cbbDelayTime_h, 4);
            SetComboBox(this.cbbDelayTime_m, 59);
            // Years 2018 to 2030, so the index of a year is year - 2018.
            SetComboBoxYear(this.cbbStartTime_y, 2018, 2030);
            SetComboBoxMonth(this.cbbStartTime_mm);
            SetComboBoxDay(this.cbbStartTime_d);
            SetComboBox(this.cbbStartTime_h, 23);
            SetComboBox(this.cbbStartTime_m, 59);

            // All four alarm-type combos share two items. Index 1 is stored as alarm type 1, which
            // SaveSetting writes as 0x1A.
            this.cbbAlarmTypeHT2.ItemsSource = new string[] { "Продолжительно", "Суммарно" };
            this.cbbAlarmTypeHT2.SelectedIndex = 0;
            this.cbbAlarmTypeHT.ItemsSource = new string[] { "Продолжительно", "Суммарно" };
            this.cbbAlarmTypeHT.SelectedIndex = 0;
            this.cbbAlarmTypeLT.ItemsSource = new string[] { "Продолжительно", "Суммарно" };
            this.cbbAlarmTypeLT.SelectedIndex = 0;
            this.cbbAlarmTypeLT2.ItemsSource = new string[] { "Продолжительно", "Суммарно" };
            this.cbbAlarmTypeLT2.SelectedIndex = 0;

            // Alarm delays allow 0 to 99 hours and 0 to 59 minutes, which is the 356400-second
            // ceiling that GetConfig enforces (99 * 3600).
            SetComboBox(this.cbbHT_h, 99);
            SetComboBox(this.cbbHT_m, 59);
            SetComboBox(this.cbbHT2_h, 99);
            SetComboBox(this.cbbHT2_m, 59);
            SetComboBox(this.cbbLT_h, 99);
            SetComboBox(this.cbbLT_m, 59);
            SetComboBox(this.cbbLT2_h, 99);
            SetComboBox(this.cbbLT2_m, 59);

            // Default storage interval of 10 minutes, start delay of 30 minutes and LCD time of 15
            // seconds. This works because each index equals its value.
            this.cbbInterval_m.SelectedIndex = 10;
            this.cbbDelayTime_m.SelectedIndex = 30;
            this.cbbLCD_s.SelectedIndex = 15;
            // The date and time combos start at the current local date. The month and day lists
            // start at 1, hence the -1.
            this.cbbStartTime_y.SelectedIndex = DateTime.Now.Year - 2018;
            this.cbbStartTime_mm.SelectedIndex = DateTime.Now.Month - 1;
            this.cbbStartTime_d.SelectedIndex = DateTime.Now.Day - 1;
            this.cbbStartTime_h.SelectedIndex = DateTime.Now.Hour;
            this.cbbStartTime_m.SelectedIndex = DateTime.Now.Minute;

            // Both first-level alarms start checked. HT2 and LT2 enable the second-level controls
            // but also clear their checkboxes.
            this.ccbHT.IsChecked = true;
            this.ccbLT.IsChecked = true;
            this.HT2(true);
            this.LT2(true);
            #endregion

            // Fills the template combo from the Config folder.
            ShowConfigTemp();
        }
        /// <summary>
        /// Lists the template files as bare names: "...\Config\abc.config" becomes "abc", which
        /// btnConfigTempOpen_Click turns back into a path by adding ".config". A missing folder, or
        /// a file name without a dot (Substring with -1 throws), is absorbed by the empty catch and
        /// leaves the list as it was.
        /// </summary>
        private void ShowConfigTemp()
        {
            try
            {
                var fpaths = Directory.GetFiles(ConfigTempFilePath);
                var names = new string[fpaths.Length];
                for (int i = 0; i < fpaths.Length; i++)
                {
                    names[i] = fpaths[i].Substring(fpaths[i].LastIndexOf("\\") + 1);
                    names[i] = names[i].Substring(0, names[i].LastIndexOf("."));
                }
                this.cbbConfig.ItemsSource = names;
                this.cbbConfig.SelectedIndex = 0;
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Copies a DeviceConfig into the controls. A value of -1 means "off" for Interval,
        /// DelayTime, StartTime, LCD and RepeateStart. Any exception, including a null config from
        /// GetDeviceConfig, shows the read-failure warning and leaves the controls that were
        /// already updated as they are.
        /// </summary>
        private void ShowConfig(DeviceConfig config)
        {
            try
            {
                #region 基本信息
                this.txtID.Text = config.ID;
                // Unit 1 is Fahrenheit and selects the second unit radio, which matches the
                // TemperatureUnit values used by the unit handlers and by GetConfig.
                if (config.TemperatureUnit == 1)
                {
                    this.rbtTemperatureUnit2.IsChecked = true;
                }
                else
                {
                    this.rbtTemperatureUnit1.IsChecked = true;
                }

                // Both interval combos are disabled first, so a config with Interval -1 leaves
                // them disabled.
                this.cbbInterval_h.IsEnabled = false;
                this.cbbInterval_m.IsEnabled = false;
                if (config.Interval > -1)
                {
                    this.cbbInterval_h.IsEnabled = true;
                    this.cbbInterval_m.IsEnabled = true;

                    // GetTime splits seconds into hours, minutes and seconds. An interval of 600
                    // gives [0,10,0], which selects "00" and "10"; any leftover seconds are
                    // dropped.
                    this.cbbInterval_h.SelectedIndex = GetTime(config.Interval)[0];
                    this.cbbInterval_m.SelectedIndex = GetTime(config.Interval)[1];
                }

                this.cbbDelayTime_h.IsEnabled = false;
                this.cbbDelayTime_m.IsEnabled = false;
                if (config.DelayTime > -1)
                {
                    this.cbbDelayTime_h.IsEnabled = true;
                    this.cbbDelayTime_m.IsEnabled = true;

                    this.cbbDelayTime_h.SelectedIndex = GetTime(config.DelayTime)[0];
                    this.cbbDelayTime_m.SelectedIndex = GetTime(config.DelayTime)[1];
                }

                // The hour offset is mapped to a list index by Model.TimeZone. The minute value is
                // used directly as an index because the minute items are "00" to "59".
                this.cbbTimeZone.SelectedIndex = Model.TimeZone.GetIndex(config.Timezone[0]);
                this.cbbTimeZoneMinute.SelectedIndex = config.Timezone[1];

                // The checkbox is the inverse of IsButtonStop: IsButtonStop true unchecks it, and
                // GetConfig applies the same inversion when it builds a config.
                this.ccbButtonStop.IsChecked = true;
                if (config.IsButtonStop)
                {
                    this.ccbButtonStop.IsChecked = false;
                }

                // A DeviceDateTime of 0 or less keeps the previous text.
                if (config.DeviceDateTime > 0)
                {
                    this.txtDeviceDateTime.Text = DateTimeUtil.GetDateTime(config.DeviceDateTime).ToString(this.TimeFormat);
                }

                #endregion

                // Any language other than "ru-RU" shows the English item.
                this.cbbPDFLanguage.SelectedIndex = 0;
                if (config.PDFLanguage == "ru-RU")
                {
                    this.cbbPDFLanguage.SelectedIndex = 1;
                }

                this.cbbTimeFormat.SelectedIndex = 0;
                if (config.TimeFormat == 1)
                {
                    this.cbbTimeFormat.SelectedIndex = 1;
                }

                // Immediate start is chosen first; StartTime > -1 switches to a scheduled start
                // and fills the combos.
                this.rbtStartup1.IsChecked = true;
                this.cbbStartTime_y.IsEnabled = false;
                this.cbbStartTime_mm.IsEnabled = false;
                this.cbbStartTime_d.IsEnabled = false;
                this.cbbStartTime_h.IsEnabled = false;
                this.cbbStartTime_m.IsEnabled = false;
                if (config.StartTime > -1)
                {
                    this.rbtStartup2.IsChecked = true;
                    this.cbbStartTime_y.IsEnabled = true;
                    this.cbbStartTime_mm.IsEnabled = true;
                    this.cbbStartTime_d.IsEnabled = true;
                    this.cbbStartTime_h.IsEnabled = true;
                    this.cbbStartTime_m.IsEnabled = true;

                    // Each part becomes an index. For example, 2024-03-05 14:07 selects year index
                    // 6, month 2, day 4, hour 14 and minute 7. Years up to 2018 and non-positive
                    // month or day values are clamped to index 0.
                    var startYear = DateTimeUtil.GetDateTime(config.StartTime).Year;
                    var startMonth = DateTimeUtil.GetDateTime(config.StartTime).Month;
                    var startDay = DateTimeUtil.GetDateTime(config.StartTime).Day;
                    var startHour = DateTimeUtil.GetDateTime(config.StartTime).Hour;
                    var startMinute = DateTimeUtil.GetDateTime(config.StartTime).Minute;
                    if (startYear > 2018)
                    {
                        this.cbbStartTime_y.SelectedIndex = startYear - 2018;
                    }
                    else
                    {
                        this.cbbStartTime_y.SelectedIndex = 0;
                    }
                    if (startMonth > 0)
                    {
                        this.cbbStartTime_mm.SelectedIndex = startMonth - 1;
                    }
                    else
                    {
                        this.cbbStartTime_mm.SelectedIndex = 0;
                    }
                    if (startDay > 0)
                    {
                        this.cbbStartTime_d.SelectedIndex = startDay - 1;
                    }
                    else
                    {
                        this.cbbStartTime_d.SelectedIndex = 0;
                    }
                    this.cbbStartTime_h.SelectedIndex = startHour;
                    this.cbbStartTime_m.SelectedIndex = startMinute;
                }
                else
                {

                    // Without a scheduled start, the combos are reset to their first item
                    // (2018-01-01 00:00).
                    this.cbbStartTime_y.SelectedIndex = 0;
                    this.cbbStartTime_mm.SelectedIndex = 0;
                    this.cbbStartTime_d.SelectedIndex = 0;
                    this.cbbStartTime_h.SelectedIndex = 0;
                    this.cbbStartTime_m.SelectedIndex = 0;

                }





                // LCD -1 keeps the first LCD radio. Otherwise GetTime gives the minutes and
                // seconds: 75 becomes [0,1,15], which selects "01" and "15".
                this.rbtLCD1.IsChecked = true;
                this.cbbLCD_m.IsEnabled = false;
                this.cbbLCD_s.IsEnabled = false;
                if (config.LCD > -1)
                {
                    this.rbtLCD2.IsChecked = true;
                    this.cbbLCD_m.IsEnabled = true;
                    this.cbbLCD_s.IsEnabled = true;

                    this.cbbLCD_m.SelectedIndex = GetTime(config.LCD)[1];
                    this.cbbLCD_s.SelectedIndex = GetTime(config.LCD)[2];
                }

                // RepeateStart -1 hides the option. 1 checks it and any other value unchecks it.
                this.layoutRepeateStart.Visibility = Visibility.Hidden;
                if (config.RepeateStart > -1)
                {
                    this.layoutRepeateStart.Visibility = Visibility.Visible;
                    if (config.RepeateStart == 1)
                    {
                        this.ccbRepeateStart.IsChecked = true;
                    }
                    else
                    {
                        this.ccbRepeateStart.IsChecked = false;
                    }
                }

                #region 温度警报
                // Entry 0 fills the first-level L and H controls. Its delays in seconds are split
                // into hour and minute indexes, so 5400 becomes 1 h 30 min and any leftover
                // seconds are dropped.
                if (config.TemperatureAlarmList.Count > 0)
                {
                    var temperatureAlarm = config.TemperatureAlarmList[0];
                    this.ccbLT.IsChecked = temperatureAlarm.L_Enable;
                    this.txtLT.Text = temperatureAlarm.L.ToString();
                    this.cbbAlarmTypeLT.SelectedIndex = temperatureAlarm.L_AlarmType;
                    this.cbbLT_h.SelectedIndex = GetTime((int)temperatureAlarm.L_DelayTime)[0];
                    this.cbbLT_m.SelectedIndex = GetTime((int)temperatureAlarm.L_DelayTime)[1];


                    this.ccbHT.IsChecked = temperatureAlarm.H_Enable;
                    this.txtHT.Text = temperatureAlarm.H.ToString();
                    this.cbbAlarmTypeHT.SelectedIndex = temperatureAlarm.H_AlarmType;
                    this.cbbHT_h.SelectedIndex = GetTime((int)temperatureAlarm.H_DelayTime)[0];
                    this.cbbHT_m.SelectedIndex = GetTime((int)temperatureAlarm.H_DelayTime)[1];
                }
                // Entry 1 fills the second-level controls. LT2(true) and HT2(true) clear their
                // checkboxes, so only an enabled flag sets them back to checked.
                if (config.TemperatureAlarmList.Count > 1)
                {
                    this.LT2(true);
                    this.HT2(true);
                    var temperatureAlarm = config.TemperatureAlarmList[1];
                    if (temperatureAlarm.L_Enable)
                    {
                        this.ccbLT2.IsChecked = true;
                    }
                    this.txtLT2.Text = temperatureAlarm.L.ToString();
                    this.cbbAlarmTypeLT2.SelectedIndex = temperatureAlarm.L_AlarmType;
                    this.cbbLT2_h.SelectedIndex = GetTime((int)temperatureAlarm.L_DelayTime)[0];
                    this.cbbLT2_m.SelectedIndex = GetTime((int)temperatureAlarm.L_DelayTime)[1];


                    if (temperatureAlarm.H_Enable)
                    {
                        this.ccbHT2.IsChecked = true;
                    }
                    this.txtHT2.Text = temperatureAlarm.H.ToString();
                    this.cbbAlarmTypeHT2.SelectedIndex = temperatureAlarm.H_AlarmType;
                    this.cbbHT2_h.SelectedIndex = GetTime((int)temperatureAlarm.H_DelayTime)[0];
                    this.cbbHT2_m.SelectedIndex = GetTime((int)temperatureAlarm.H_DelayTime)[1];
                }
                #endregion
                // The range label follows the stored unit and matches the limits that GetConfig
                // checks: -30 to 60 for Celsius, -22 to 140 for Fahrenheit.
                this.txtDescription.Text = config.Description;
                if (config.TemperatureUnit == 0)
                {
                    this.labHT.Content = "[-30,60]℃";
                }
                else
                {
                    this.labHT.Content = "[-22,140]℉";
                }

            }
            catch (Exception)
            {
                MessageBox.Show("Не удалось прочитать настройки!", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Validates every control in a fixed order and builds a DeviceConfig. The first failed
        /// rule shows its message and returns null. A parse error anywhere falls into the catch and
        /// also returns null, so callers such as SaveSetting and btnConfigTemp_Click only need a
        /// null check.
        /// </summary>
        private DeviceConfig GetConfig()
        {
            try
            {
                // Storage interval in seconds, h*3600 + m*60; 0 h 10 min gives 600. The ceiling
                // 64800 is 18:00:00, the top of the hour list, so 18 h with any non-zero minutes
                // is rejected.
                var interval = Convert.ToInt32(this.cbbInterval_h.Text) * 60 * 60 + Convert.ToInt32(this.cbbInterval_m.Text) * 60;
                if (interval < 10 || interval > 64800)
                {
                    MessageBox.Show("Диапазон интервалов хранения [00:00:10 - " + GetTimeString(64800) + "] ", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    this.cbbInterval_h.Focus();
                    return null;
                }
                // Start delay in seconds. 15240 is 4 h 14 min (254 minutes), so it still fits the
                // single minute byte that SaveSetting writes, even though the combos offer up to 4
                // h 59 min.
                var delay = Convert.ToInt32(this.cbbDelayTime_h.Text) * 60 * 60 + Convert.ToInt32(this.cbbDelayTime_m.Text) * 60;
                if (delay < 0 || delay > 15240)
                {
                    MessageBox.Show("Диапазон времени задержки запуска [00:00:00 - " + GetTimeString(15240) + "] ", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    this.cbbDelayTime_h.Focus();
                    return null;
                }
                // Builds text such as "2024/03/05 14:07:00". It is parsed only for a scheduled
                // start, and an impossible date such as 31 April makes Convert.ToDateTime throw
                // into the start-time error below.
                var startTime = this.cbbStartTime_y.Text.Trim() + "/" + this.cbbStartTime_mm.Text.Trim() + "/" + this.cbbStartTime_d.Text.Trim() + " " + this.cbbStartTime_h.Text.Trim() + ":" + this.cbbStartTime_m.Text.Trim() + ":00";
                if (this.rbtStartup2.IsChecked == true)
                {
                    try
                    {
                        // A start time earlier than now needs a Yes to continue. No abandons the
                        // whole build.
                        if ((Convert.ToDateTime(startTime) - DateTime.Now).TotalSeconds < 0)
                        {
                            if (MessageBox.Show("Время начала синхронизации меньше текущего времени, оно сохранено?", "Подсказки", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                return null;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Ошибка времени запуска", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        this.cbbStartTime_y.Focus();
                        return null;
                    }
                }

                #region LCD
                // LCD time in seconds, m*60 + s; 0:15 gives 15. The 10 to 240 range applies only
                // when the second LCD radio is chosen.
                var lcd = Convert.ToInt32(this.cbbLCD_m.Text) * 60 + Convert.ToInt32(this.cbbLCD_s.Text);
                if (this.rbtLCD2.IsChecked == true)
                {
                    if (lcd < 10 || lcd > 240)
                    {
                        MessageBox.Show("LCD вне диапазона  [00:00:10 - " + GetTimeString(240) + "] !", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return null;
                    }
                }
                #endregion

                #region 温度警报
                // The range follows the TemperatureUnit field, which always holds the unit of the
                // text boxes. All four thresholds are checked, including ones whose alarm is
                // unchecked or disabled.
                if (this.TemperatureUnit == 0)
                {
                    if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 60
                        && Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 60
                        && Convert.ToDouble(txtLT2.Text) >= -30 && Convert.ToDouble(txtLT2.Text) <= 60
                        && Convert.ToDouble(txtHT2.Text) >= -30 && Convert.ToDouble(txtHT2.Text) <= 60))
                    {
                        MessageBox.Show("Диапазон температурной сигнализации  [-30-60]℃!", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return null;
                    }
                }
                else
                {
                    if (!(Convert.ToDouble(txtLT.Text) >= -22 && Convert.ToDouble(txtLT.Text) <= 140
                       && Convert.ToDouble(txtHT.Text) >= -22 && Convert.ToDouble(txtHT.Text) <= 140
                       && Convert.ToDouble(txtLT2.Text) >= -22 && Convert.ToDouble(txtLT2.Text) <= 140
                       && Convert.ToDouble(txtHT2.Text) >= -22 && Convert.ToDouble(txtHT2.Text) <= 140))
                    {
                        MessageBox.Show("Диапазон температурной сигнализации  [-22-140]℉!", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return null;
                    }
                }

                // An enabled L1/H1 pair must be ordered with a gap of at least 0.5. L1 = 2.0 with
                // H1 = 2.4 is rejected; H1 = 2.5 passes, because the difference of 0.5 is not
                // below 0.5.
                if (this.ccbLT.IsChecked == true && this.ccbHT.IsChecked == true)
                {
                    if (Convert.ToDouble(txtLT.Text) >= Convert.ToDouble(txtHT.Text) ||
                        Math.Abs(Convert.ToDouble(txtLT.Text) - Convert.ToDouble(txtHT.Text)) < 0.5)
                    {
                        MessageBox.Show("L1 не может быть выше H1", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return null;
                    }
                }
                if (this.ccbLT2.IsChecked == true && this.ccbHT2.IsChecked == true)
                {
                    if (Convert.ToDouble(txtLT2.Text) >= Convert.ToDouble(txtHT2.Text) ||
                        Math.Abs(Convert.ToDouble(txtLT2.Text) - Convert.ToDouble(txtHT2.Text)) < 0.5)
                    {
                        MessageBox.Show("L2 не может быть выше H2", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return null;
                    }
                }


                // The second-level thresholds must lie outside the first level: L2 below L1 and H2
                // above H1, each by at least 0.5. L1 = 2 with L2 = 1.5 passes.
                if (this.ccbLT.IsChecked == true && this.ccbLT2.IsChecked == true)
                {
                    if (Convert.ToDouble(txtLT2.Text) >= Convert.ToDouble(txtLT.Text) ||
                        Math.Abs(Convert.ToDouble(txtLT2.Text) - Convert.ToDouble(txtLT.Text)) < 0.5)
                    {
                        MessageBox.Show("L2 не может быть больше, чем L1", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return null;
                    }
                }
                if (this.ccbHT.IsChecked == true && this.ccbHT2.IsChecked == true)
                {
                    if (Convert.ToDouble(txtHT.Text) >= Convert.ToDouble(txtHT2.Text) ||
                        Math.Abs(Convert.ToDouble(txtHT.Text) - Convert.ToDouble(txtHT2.Text)) < 0.5)
                    {
                        MessageBox.Show("H1 не может быть больше H2", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return null;
                    }
                }


                // Alarm delay in seconds; 0 is accepted. Delays built from whole minutes start at
                // 60 when non-zero, and 356400 equals 99 h, the top of the hour list.
                var delayHT = Convert.ToInt32(this.cbbHT_h.Text) * 60 * 60 + Convert.ToInt32(this.cbbHT_m.Text) * 60;
                if (this.ccbHT.IsChecked == true)
                {
                    if (delayHT > 0 && delayHT < 10 || delayHT > 356400)
                    {
                        MessageBox.Show("H1 Диапазон времени задержки тревоги  [" + GetTimeString(10) + "," + GetTimeString(356400) + "]", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return null;
                    }
                }
                var delayHT2 = Convert.ToInt32(this.cbbHT2_h.Text) * 60 * 60 + Convert.ToInt32(this.cbbHT2_m.Text) * 60;

                if (this.ccbHT2.IsChecked == true)
                {
                    if (delayHT2 > 0 && delayHT2 < 10 || delayHT2 > 356400)
                    {
                        MessageBox.Show("H2 Диапазон времени задержки тревоги  [" + GetTimeString(10) + "," + GetTimeString(356400) + "]", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return null;
                    }
                }
                var delayLT = Convert.ToInt32(this.cbbLT_h.Text) * 60 * 60 + Convert.ToInt32(this.cbbLT_m.Text) * 60;
                if (this.ccbLT.IsChecked == true)
                {
                    if (delayLT > 0 && delayLT < 10 || delayLT > 356400)
                    {
                        MessageBox.Show("L1 Диапазон времени задержки тревоги  [" + GetTimeString(10) + "," + GetTimeString(65530) + "]", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return null;
                    }
                }
                var delayLT2 = Convert.ToInt32(this.cbbLT2_h.Text) * 60 * 60 + Convert.ToInt32(this.cbbLT2_m.Text) * 60;

                if (this.ccbLT2.IsChecked == true)
                {
                    if (delayLT2 > 0 && delayLT2 < 10 || delayLT2 > 356400)
                    {
                        MessageBox.Show("L2 Диапазон времени задержки тревоги  [" + GetTimeString(10) + "," + GetTimeString(65530) + "]", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return null;
                    }
                }
                #endregion

                #region 描述
                // The description is encoded as ASCII for English and as windows-1251 for Russian.
                // Both are single-byte encodings, so 55 bytes means 55 characters; SaveSetting
                // encodes it again from config.PDFLanguage.
                byte[] buf = null;
                if (this.cbbPDFLanguage.SelectedIndex == 0)
                {
                    buf = Encoding.ASCII.GetBytes(this.txtDescription.Text.Trim());
                }
                else
                {
                    buf = Encoding.GetEncoding("windows-1251").GetBytes(this.txtDescription.Text.Trim());
                }
                if (buf == null || buf.Length > 55)
                {
                    MessageBox.Show("Длина описания не может превышать 55 символов!", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return null;
                }
                #endregion

                // The Device carries the last hardware read. FirmwareVersion "0108" drops its
                // first character and parses "108" as hex, giving 264, and an empty version gives
                // 0.
                DeviceConfig config = new DeviceConfig(new Device()
                {
                    ID = this.DeviceID,
                    DType = Model.DeviceType.TempU04,
                    Hardware = this.HardwareType,
                    FirmwareVersion = this.FirmwareVersion == string.Empty ? 0 : Convert.ToInt32(this.FirmwareVersion.Substring(1), 16)
                });
                config.TemperatureUnit = this.rbtTemperatureUnit2.IsChecked == true ? 1 : 0;
                config.Interval = interval;
                config.DelayTime = delay;
                config.Timezone = new int[2];
                // Combo text "UTC" gives 0, "+3" gives 3 and "-5" gives -5.
                if (this.cbbTimeZone.Text == "UTC")
                {
                    config.Timezone[0] = 0;
                }
                else
                {
                    config.Timezone[0] = Convert.ToInt32(this.cbbTimeZone.Text.Replace("+", ""));
                }
                // An unchecked stop box means IsButtonStop = true, the inverse used by ShowConfig.
                if (this.ccbButtonStop.IsChecked == false)
                {
                    config.IsButtonStop = true;
                }
                config.TimeFormat = this.cbbTimeFormat.SelectedIndex == 1 ? 1 : 0;

                config.PDFLanguage = this.cbbPDFLanguage.SelectedIndex == 1 ? "ru-RU" : "en-US";


                // The device clock is stamped with the current time in the chosen offset at build
                // time. CheckWrite later allows a read-back difference of up to 5 * 1000 in
                // timestamp units.
                config.DeviceDateTime = DateTimeUtil.GetTimestamp(DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min));

                // The minute part is stored as the unsigned combo value, so zone -5 with minute 30
                // is stored as [-5, 30].
                config.Timezone[1] = Convert.ToInt32(this.cbbTimeZoneMinute.SelectedValue);
                if (this.rbtStartup2.IsChecked == true)
                {
                    config.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(startTime));
                }
                else
                {
                    config.StartTime = -1;
                }

                if (this.rbtLCD2.IsChecked == true)
                {
                    config.LCD = lcd;
                }
                else
                {
                    config.LCD = -1;
                }

                // RepeateStart is assigned only when the option is visible, which is on firmware
                // 0x0108 and later. Otherwise it keeps whatever DeviceConfig initializes it to.
                if (this.layoutRepeateStart.Visibility == Visibility.Visible)
                {
                    if (this.ccbRepeateStart.IsChecked == true)
                    {
                        config.RepeateStart = 1;    
                    }
                    else
                    {
                        config.RepeateStart = 0;
                    }
                }

                #region 温度警报
                // Always holds two entries: index 0 for the first level and index 1 for the
                // second. Thresholds, types and delays are stored even when an alarm is disabled,
                // and SaveSetting only writes the enabled ones.
                config.TemperatureAlarmList = new List<AlarmSetting>();

                var temperatureAlarm = new AlarmSetting();
                if (this.ccbLT.IsChecked == true)
                {
                    temperatureAlarm.L_Enable = true;

                }
                else
                {
                    temperatureAlarm.L_Enable = false;
                }
                temperatureAlarm.L = Convert.ToDouble(this.txtLT.Text);
                temperatureAlarm.L_AlarmType = this.cbbAlarmTypeLT.SelectedIndex;
                temperatureAlarm.L_DelayTime = delayLT;

                if (this.ccbHT.IsChecked == true)
                {
                    temperatureAlarm.H_Enable = true;

                }
                else
                {
                    temperatureAlarm.H_Enable = false;
                }
                temperatureAlarm.H = Convert.ToDouble(this.txtHT.Text);
                temperatureAlarm.H_AlarmType = this.cbbAlarmTypeHT.SelectedIndex;
                temperatureAlarm.H_DelayTime = delayHT;
                config.TemperatureAlarmList.Add(temperatureAlarm);


                var temperatureAlarm2 = new AlarmSetting();
                if (this.ccbLT2.IsChecked == true)
                {
                    temperatureAlarm2.L_Enable = true;

                }
                else
                {
                    temperatureAlarm2.L_Enable = false;
                }
                temperatureAlarm2.L = Convert.ToDouble(this.txtLT2.Text);
                temperatureAlarm2.L_AlarmType = this.cbbAlarmTypeLT2.SelectedIndex;
                temperatureAlarm2.L_DelayTime = delayLT2;

                if (this.ccbHT2.IsChecked == true)
                {
                    temperatureAlarm2.H_Enable = true;

                }
                else
                {
                    temperatureAlarm2.H_Enable = false;
                }
                temperatureAlarm2.H = Convert.ToDouble(this.txtHT2.Text);
                temperatureAlarm2.H_AlarmType = this.cbbAlarmTypeHT2.SelectedIndex;
                temperatureAlarm2.H_DelayTime = delayHT2;
                config.TemperatureAlarmList.Add(temperatureAlarm2);
                #endregion

                #region 描述
                // The trimmed text is stored unencoded; SaveSetting encodes it again by
                // PDFLanguage.
                config.Description = this.txtDescription.Text.Trim();
                #endregion
                return config;
            }
            catch (Exception)
            {
                MessageBox.Show("Пожалуйста, проверьте параметры конфигурации!", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return null;
            }
        }
        /// <summary>
        /// Decodes the 512-byte settings block into a DeviceConfig using fixed offsets, which
        /// mirror the ones SaveSetting writes. Any exception returns null; for example, an empty
        /// FirmwareVersion makes Substring(1) throw. ShowConfig then reports that null as a read
        /// failure, and CheckWrite's catch turns it into false.
        /// </summary>
        private DeviceConfig GetDeviceConfig(byte[] bytes)
        {
            try
            {
                DeviceConfig config = new DeviceConfig(new Device()
                {
                    ID = this.DeviceID,
                    DType = Model.DeviceType.TempU04,
                    Hardware = this.HardwareType,
                    FirmwareVersion = Convert.ToInt32(this.FirmwareVersion.Substring(1), 16)
                });
                // Byte 3 is 1 for Fahrenheit. Any other value keeps the default unit.
                if (bytes[3] == 1)
                {
                    config.TemperatureUnit = 1;
                }
                // The first-level thresholds are 16-bit little-endian values in tenths, with H1 at
                // bytes 4-5 and L1 at 6-7. Values above 32767 are two's-complement negatives:
                // 0x2C,0x01 is 300, or 30.0, and 0xD4,0xFE is 65236 - 65536 = -300, or -30.0.
                double H1 = (bytes[5] * 256 + bytes[4]);
                double L1 = (bytes[7] * 256 + bytes[6]);
                if (L1 > 32767)
                {
                    L1 = (L1 - 65536) / 10;
                }
                else
                {
                    L1 = L1 / 10;
                }

                if (H1 > 32767)
                {
                    H1 = (H1 - 65536) / 10;
                }
                else
                {
                    H1 = H1 / 10;
                }

                // The interval is little-endian seconds at bytes 12-13; 0x58,0x02 gives 600.
                config.Interval = (bytes[13] * 256 + bytes[12]);
                // The start delay is stored as whole minutes in byte 14, so 30 becomes 1800
                // seconds, the same unit GetConfig uses.
                config.DelayTime = bytes[14] * 60;
                int timezone = 0;
                // The hour offset is a signed byte. 0x01 to 0x0C are +1 to +12, 0xF4 to 0xFF are
                // -12 to -1 (0xFB becomes -(256-251) = -5), and any other value leaves 0.
                if (bytes[15] == 0)
                {
                    timezone = 0;
                }
                else if (bytes[15] >= 0xF4)
                {
                    timezone = (256 - bytes[15]) * -1;
                }
                else if (bytes[15] <= 0x0c)
                {
                    timezone = bytes[15];
                }
                config.Timezone[0] = timezone;

                config.RepeateStart = -1;
                // The firmware version is hex text, so "010A" counts as newer than "0108".
                if (Convert.ToInt32(this.FirmwareVersion, 16) >= Convert.ToInt32("0108", 16))
                {
                    // 0 and 255 both read as "off", so a never-written byte (0xFF) does not turn
                    // on repeated start.
                    config.RepeateStart = (bytes[17] == 0 || bytes[17] == 255) ? 0 : 1;                 
                }

                config.IsButtonStop = false;
                // Byte 18 is 1 when button stop is on, the same value SaveSetting writes.
                if (bytes[18] == 1)
                {
                    config.IsButtonStop = true;
                }

                // Byte 19 holds 30 (0x1E) for Russian, the value SaveSetting writes. Any other
                // value reads as English.
                if (bytes[19] == 30)
                {
                    config.PDFLanguage = "ru-RU";
                }
                else
                {
                    config.PDFLanguage = "en-US";
                }

                // The device clock is six bytes at 20-25 with the year counted from 1980; a year
                // byte of 44 gives 2024.
                var year = Convert.ToString(bytes[20] + 1980);
                var month = Convert.ToString(bytes[21]);
                var day = Convert.ToString(bytes[22]);
                var hour = Convert.ToString(bytes[23]);
                var minute = Convert.ToString(bytes[24]);
                var second = Convert.ToString(bytes[25]);
                config.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(year + "/" + month + "/" + day + " " + hour + ":" + minute + ":" + second));

                // Byte 28 is the minute part of the offset. Values above 60 are replaced by 0.
                int zoneMin = bytes[28];
                if (zoneMin < 0 || zoneMin > 60)
                {
                    zoneMin = 0;
                }
                config.Timezone[1] = zoneMin;

                // This block marks true flags with 0x1A (26). Byte 29 selects the time format and
                // byte 30 the chart setting.
                if (bytes[29] == 26)
                {
                    config.TimeFormat = 1;
                }

                if (bytes[30] == 26)
                {
                    config.ChartSet = 1;
                }

                // The calibration is a signed 16-bit value in tenths at bytes 32-33. The high and
                // low bytes are joined as hex text and parsed as Int16, so 0xF6,0xFF gives "FFF6",
                // which is -10, or -1.0.
                var tempR = Convert.ToInt16((BitConverter.ToString(bytes, 33, 1).PadLeft(2, '0') + BitConverter.ToString(bytes, 32, 1).PadLeft(2, '0')), 16);
                config.TemperatureCalibration = Convert.ToDouble(tempR) / 10;

                try
                {
                    // The start time is at bytes 36-41. A zero year byte is read as 2018, and an
                    // impossible date such as month 0 makes the parse throw, which sets StartTime
                    // to 0.
                    year = bytes[36] > 0 ? Convert.ToString(bytes[36] + 1980) : "2018";
                    month = Convert.ToString(bytes[37]).PadLeft(2, '0');
                    day = Convert.ToString(bytes[38]).PadLeft(2, '0');
                    hour = Convert.ToString(bytes[39]).PadLeft(2, '0');
                    minute = Convert.ToString(bytes[40]).PadLeft(2, '0');
                    second = Convert.ToString(bytes[41]).PadLeft(2, '0');
                    config.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(year) + "/" + Convert.ToInt32(month) + "/" + Convert.ToInt32(day) + " " + Convert.ToInt32(hour) + ":" + Convert.ToInt32(minute) + ":" + Convert.ToInt32(second)));
                }
                catch (Exception)
                {
                    config.StartTime = 0;
                }

                // Byte 42 holds the LCD time in seconds, with 0 meaning off (-1).
                config.LCD = -1;
                if (bytes[42] != 0)
                {
                    config.LCD = bytes[42];
                }
                // Byte 43 is the start-mode flag. When it is 0, StartTime is forced to -1 even if
                // a date was parsed above, which matches SaveSetting writing 0 for an immediate
                // start.
                if (bytes[43] == 0)
                {
                    config.StartTime = -1;
                }


                // The 56 description bytes start at 48 (0x30). Trailing '0' hex digits remove the
                // zero padding, and one '0' is added back when the count becomes odd: "41500000"
                // trims to "415" and is restored to "4150".
                var descriptionHex = BytesUtil.ToHexString(BytesUtil.CloneRange<byte>(bytes, 48, 56)).TrimEnd('0');
                if (descriptionHex.Length % 2 != 0)
                {
                    descriptionHex += "0";
                }
                // The encoding is chosen by language, matching the encoder SaveSetting uses for
                // the same language.
                if (config.PDFLanguage == "zh-CN")
                {
                    config.Description = Encoding.Default.GetString(BytesUtil.FromHexString(descriptionHex));
                }
                else if (config.PDFLanguage == "ru-RU")
                {
                    config.Description = Encoding.GetEncoding("windows-1251").GetString(BytesUtil.FromHexString(descriptionHex));
                }
                else
                {
                    config.Description = Encoding.ASCII.GetString(BytesUtil.FromHexString(descriptionHex));
                }

                #region 警报
                config.TemperatureAlarmList = new List<AlarmSetting>();

                // The second-level thresholds are at 256-259 (0x100-0x103), using the same tenths
                // encoding as L1 and H1.
                double H2 = (bytes[257] * 256 + bytes[256]);
                double L2 = (bytes[259] * 256 + bytes[258]);
                if (L2 > 32767)
                {
                    L2 = (L2 - 65536) / 10;
                }
                else
                {
                    L2 = L2 / 10;
                }

                if (H2 > 32767)
                {
                    H2 = (H2 - 65536) / 10;
                }
                else
                {
                    H2 = H2 / 10;
                }


                // The four alarm delays are 32-bit values at 260-275, in the order H1, H2, L1, L2.
                // BitConverter reads them in host byte order, which is little-endian on the usual
                // hosts.
                long delayH1 = BitConverter.ToInt32(BytesUtil.CloneRange<byte>(bytes, 260, 4), 0);
                long delayH2 = BitConverter.ToInt32(BytesUtil.CloneRange<byte>(bytes, 264, 4), 0);
                long delayL1 = BitConverter.ToInt32(BytesUtil.CloneRange<byte>(bytes, 268, 4), 0);
                long delayL2 = BitConverter.ToInt32(BytesUtil.CloneRange<byte>(bytes, 272, 4), 0);

                // Bytes 276-279 are the enable flags and 280-283 the alarm types. 0x1A means
                // enabled or type 1, and anything else means off or type 0.
                var H1OnOff = bytes[276] == 26;
                var H2OnOff = bytes[277] == 26;
                var L1OnOff = bytes[278] == 26;
                var L2OnOff = bytes[279] == 26;
                int H1duration = bytes[280] == 0x1A ? 1 : 0;
                int H2duration = bytes[281] == 0x1A ? 1 : 0;
                int L1duration = bytes[282] == 0x1A ? 1 : 0;
                int L2duration = bytes[283] == 0x1A ? 1 : 0;

                // The list order matches GetConfig: entry 0 is the first level and entry 1 the
                // second.
                config.TemperatureAlarmList.Add(new AlarmSetting(L1OnOff, L1, H1OnOff, H1, L1duration, delayL1, H1duration, delayH1));
                config.TemperatureAlarmList.Add(new AlarmSetting(L2OnOff, L2, H2OnOff, H2, L2duration, delayL2, H2duration, delayH2));
                #endregion

                return config;
            }
            catch (Exception)
            {
                return null;
            }
        }



        #region 硬件方法
        /// <summary>
        /// Shared first step of Read (1) and Save (2). A worker task reads the hardware block,
        /// rejects the wrong device type, and then switches to the UI thread to enable controls by
        /// version and start ReadSetting or SaveSetting. It does nothing while a read or save is
        /// flagged, and it disables both buttons until the hardware read ends.
        /// </summary>
        private void ReadHardware(int readOrWrite)
        {
            if (IsReading)
            {
                return;
            }
            if (IsSetting)
            {
                return;
            }
            btnRead.IsEnabled = false;
            btnSave.IsEnabled = false;
            Task task = new Task(() =>
            {

                #region 读取硬件信息
                try
                {
                    // Passing null for the version string lets FindDevice match on vendor and
                    // product alone.
                    IntPtr hDrive = FindDevice(vendor, product, null);
                    byte[] hardwareDatas = null;
                    try
                    {
                        //Device Type
                        hardwareDatas = new byte[6];
                        // If this read fails, the task ends quietly. The finally below still
                        // re-enables the buttons.
                        if (!SendHReadData(hDrive, 0xEC, hardwareDatas, hardwareDatas.Length, 0x04000000))
                        {
                            CloseHandle(hDrive);
                            return;
                        }
                        // Bytes 0-1, 2-3 and 4-5 become hex strings such as the "0302" and "0201"
                        // checked below. The firmware string is later compared as hex against
                        // "0108".
                        this.HardwareVersion = BytesUtil.ToHexString(BytesUtil.CloneRange<byte>(hardwareDatas, 0, 2));
                        this.HardwareType = BytesUtil.ToHexString(BytesUtil.CloneRange<byte>(hardwareDatas, 2, 2));
                        this.FirmwareVersion = BytesUtil.ToHexString(BytesUtil.CloneRange<byte>(hardwareDatas, 4, 2));
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            labHardware.Content = HardwareVersion + HardwareType + FirmwareVersion;
                        }));
                        // Only hardware version "0302" with type "0201" continues. Any other
                        // device gets the warning and the task ends before the settings step.
                        if (!(this.HardwareVersion == "0302" && this.HardwareType == "0201"))
                        {
                            CloseHandle(hDrive);
                            MessageBox.Show("Ошибка типа оборудования. Пожалуйста, вставьте устройство TempU04!", "подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }
                    catch (Exception)
                    {

                    }
                    CloseHandle(hDrive);
                }
                catch (Exception)
                {
                    MessageBox.Show("Невозможно получить информацию об устройстве!", "подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                finally
                {
                    // This finally runs on every path, including the early returns, so the buttons
                    // are always re-enabled. ReadSetting and SaveSetting disable them again when
                    // they start.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        btnRead.IsEnabled = true;
                        btnSave.IsEnabled = true;
                    }));
                }
                #endregion

                // On the UI thread, every version-gated control is switched off first and then
                // switched back on only if the type or firmware allows it.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.cbbTimeZoneMinute.IsEnabled = false;
                    this.cbbTimeFormat.IsEnabled = false;
                    this.txtDescription.IsEnabled = false;
                    this.rbtLCD1.IsEnabled = false;
                    this.rbtLCD2.IsEnabled = false;
                    this.cbbLCD_m.IsEnabled = false;
                    this.cbbLCD_s.IsEnabled = false;
                    this.rbtStartup1.IsEnabled = false;
                    this.rbtStartup2.IsEnabled = false;
                    // A Read resets the LCD time to 15 seconds and the start fields to their first
                    // items before ReadSetting fills in the device's values.
                    if (readOrWrite == 1)
                    {
                        this.rbtLCD2.IsChecked = true;
                        this.cbbLCD_m.SelectedIndex = 0;
                        this.cbbLCD_s.SelectedIndex = 15;

                        this.rbtStartup1.IsChecked = true;
                        this.cbbStartTime_y.SelectedIndex = 0;
                        this.cbbStartTime_mm.SelectedIndex = 0;
                        this.cbbStartTime_d.SelectedIndex = 0;
                        this.cbbStartTime_h.SelectedIndex = 0;
                        this.cbbStartTime_m.SelectedIndex = 0;
                    }

                    // The hardware-type gates compare hex strings as decimals, the firmware gate
                    // as hex. "0100" enables time-zone minutes, time format and description, and
                    // "0104" enables the LCD and start-mode controls.
                    if (Convert.ToInt32(this.HardwareType) >= Convert.ToInt32("0100"))
                    {
                        this.cbbTimeZoneMinute.IsEnabled = true;
                        this.cbbTimeFormat.IsEnabled = true;
                        this.txtDescription.IsEnabled = true;

                    }
                    if (Convert.ToInt32(this.HardwareType) >= Convert.ToInt32("0104"))
                    {
                        this.rbtLCD1.IsEnabled = true;
                        this.rbtLCD2.IsEnabled = true;
                        this.cbbLCD_m.IsEnabled = true;
                        this.cbbLCD_s.IsEnabled = true;
                        this.rbtStartup1.IsEnabled = true;
                        this.rbtStartup2.IsEnabled = true;
                    }

                    // The repeat-start option needs firmware 0x0108 (264) or later, the same check
                    // GetDeviceConfig and SaveSetting use for byte 0x11.
                    layoutRepeateStart.Visibility = Visibility.Hidden;
                    if (Convert.ToInt32(this.FirmwareVersion, 16) >= Convert.ToInt32("0108", 16))
                    {
                        layoutRepeateStart.Visibility = Visibility.Visible;
                    }

                    // Mode 1 reads and any other value saves. Both run inside this Invoke, on the
                    // UI thread.
                    if (readOrWrite == 1)
                    {
                        this.ReadSetting();
                    }
                    else
                    {
                        this.SaveSetting();
                    }
                }));
            });
            task.Start();
        }
        /// <summary>
        /// Reads the ID and then the 512-byte settings block on a worker task, and shows the
        /// decoded config on the UI thread. IsReading stays set for the whole task, so the clock
        /// pauses and a second read is refused. The finally clears the flag and re-enables the
        /// buttons on every path.
        /// </summary>
        private void ReadSetting()
        {
            if (IsReading)
            {
                return;
            }
            this.IsReading = true;
            btnRead.IsEnabled = false;
            btnSave.IsEnabled = false;
            Task _Task = new Task(() =>
            {
                try
                {
                    IntPtr hDrive = FindDevice(vendor, product, null);
                    byte[] bytes = new byte[12];
                    // The 12-byte ID is at device address 0x2100. If this read fails, the handle
                    // is closed and the task ends with a warning.
                    if (!SendHReadData(hDrive, 0xEC, bytes, bytes.Length, 0X00002100))
                    {
                        CloseHandle(hDrive);
                        MessageBox.Show("Не удалось прочитать настройки!", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // All 12 bytes are decoded, so any padding bytes remain part of DeviceID.
                        this.DeviceID = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
                    }));
                    // A fresh 512-byte buffer receives the settings block at 0x18000, the same
                    // address SaveSetting writes and CheckWrite reads.
                    bytes = new byte[512];
                    if (!SendHReadData(hDrive, 0xEC, bytes, bytes.Length, 0X00018000))
                    {
                        CloseHandle(hDrive);
                        MessageBox.Show("Не удалось прочитать настройки!", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Byte 2 is 1 for the humidity type. TypeName keeps the result so that
                        // SaveSetting writes the same type byte back.
                        if (bytes[2] == 1)
                        {
                            this.TypeName = "Temperature & humidity sensor";
                        }
                        else
                        {
                            this.TypeName = "NTC Sensor";
                        }
                        // A null from GetDeviceConfig is turned into the read-failure warning by
                        // ShowConfig's catch.
                        ShowConfig(GetDeviceConfig(bytes));
                    }));
                    CloseHandle(hDrive);
                }
                catch (Exception)
                {
                    MessageBox.Show("Не удалось прочитать настройки!", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                finally
                {
                    IsReading = false;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        btnRead.IsEnabled = true;
                        btnSave.IsEnabled = true;
                    }));
                }
            });
            _Task.Start();
        }
        /// <summary>
        /// Runs on the UI thread. It validates through GetConfig, encodes the config into a fresh
        /// 512-byte block at the offsets that GetDeviceConfig reads, and writes it to 0x18000. For
        /// Russian it also uploads the font file, and then CheckWrite reads the block back. Unused
        /// bytes stay 0. Any exception shows the save-failure warning, and the finally clears
        /// IsSetting and re-enables the buttons.
        /// </summary>
        private void SaveSetting()
        {
            if (IsSetting)
            {
                return;
            }
            var config = this.GetConfig();
            if (config == null)
            {
                return;
            }
            this.IsSetting = true;
            btnRead.IsEnabled = false;
            btnSave.IsEnabled = false;
            try
            {
                IntPtr hDrive = FindDevice(vendor, product, null);
                var result = false;
                #region 参数设置
                byte[] bytes = new byte[512];
                // The block starts with the two marker bytes 0x5A, 0xA5.
                bytes[0] = 0x5a;
                bytes[1] = 0xA5;
                if (this.TypeName == "Temperature & humidity sensor")
                {
                    bytes[2] = 0x01;
                }
                else
                {
                    bytes[2] = 0x02;
                }
                //温度单位
                if (config.TemperatureUnit == 1)
                {
                    bytes[3] = 0x01;
                }
                else
                {
                    bytes[3] = 0x0;
                }
                //保存时间间隔
                int interval = config.Interval;
                // The interval is written as little-endian 16 bits, low byte then high byte. 600
                // becomes 0x58, 0x02, and the 64800 maximum (0xFD20) still fits.
                bytes[0x0c] = (byte)(interval - interval / 256 * 256);
                bytes[0x0d] = (byte)(interval / 256);

                // The delay is stored as whole minutes in one byte. GetConfig caps it at 15240 s,
                // which is 254 minutes.
                short delay = Convert.ToInt16(config.DelayTime / 60);
                bytes[0x0e] = (byte)delay;


                //时区
                int timezoneHour = config.Timezone[0];
                // Negative hours are stored as 256 + h, so -5 becomes 0xFB. Zero takes the else
                // branch and becomes 0x100, which casts to 0x00. This matches the decoding in
                // GetDeviceConfig.
                if (timezoneHour > 0)
                {
                    bytes[0x0f] = (byte)timezoneHour;
                }
                else
                {
                    bytes[0x0f] = (byte)(0x100 + timezoneHour);
                }
                //重复启动
                if (Convert.ToInt32(this.FirmwareVersion, 16) >= Convert.ToInt32("0108", 16))
                {
                    // Byte 0x11 is written only for firmware 0x0108 and later; older firmware
                    // keeps 0 there.
                    if (config.RepeateStart == 1)
                    {
                        bytes[0x11] = 0x01;
                    }
                    else
                    {
                        bytes[0x11] = 0x00;
                    }
                }


                bytes[0x12] = 0x00;
                if (config.IsButtonStop)
                {
                    bytes[0x12] = 0x01;
                }

                bytes[0x13] = 0x00;
                if (config.PDFLanguage == "ru-RU")
                {
                    bytes[0x13] = 0x1e;
                }

                //时间
                DateTime timeConfig = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                // The device clock is written to bytes 0x14-0x19 with the year counted from 1980,
                // so 2024 is stored as 44.
                bytes[0x14] = (byte)(timeConfig.Year - 1980);
                bytes[0x15] = (byte)timeConfig.Month;
                bytes[0x16] = (byte)timeConfig.Day;
                bytes[0x17] = (byte)timeConfig.Hour;
                bytes[0x18] = (byte)timeConfig.Minute;
                bytes[0x19] = (byte)timeConfig.Second;

                // Writes the unsigned minute part of the offset that GetConfig stored.
                bytes[0x1c] = (byte)config.Timezone[1];

                bytes[0x1d] = 0x00;
                if (config.TimeFormat == 1)
                {
                    bytes[0x1d] = 0x1a;

                }
                bytes[0x1e] = 0x00;
                if (config.ChartSet == 1)
                {
                    bytes[0x1e] = 0x1A;

                }


                // The calibration is written in tenths as a signed little-endian 16-bit value at
                // 0x20-0x21; -1.0 becomes -10, or 0xF6, 0xFF.
                short temperatureCalibration = Convert.ToInt16(Convert.ToInt32(config.TemperatureCalibration * 10));
                //温度补偿
                bytes[0x20] = (byte)temperatureCalibration;
                bytes[0x21] = (byte)((temperatureCalibration) >> 8);

                // The start date is written only for a positive StartTime. For -1 the bytes stay
                // 0, and the flag at 0x2B is set to 0, so a later read reports -1.
                if (config.StartTime > 0)
                {
                    timeConfig = DateTimeUtil.GetDateTime(config.StartTime);
                    bytes[0x24] = (byte)(timeConfig.Year - 1980);
                    bytes[0x25] = (byte)timeConfig.Month;
                    bytes[0x26] = (byte)timeConfig.Day;
                    bytes[0x27] = (byte)timeConfig.Hour;
                    bytes[0x28] = (byte)timeConfig.Minute;
                    bytes[0x29] = (byte)timeConfig.Second;
                }

                if (config.LCD > -1)
                {
                    // The LCD time fits one byte because GetConfig limits it to 240 seconds.
                    bytes[0x2a] = (byte)config.LCD;
                }
                bytes[0x2b] = config.StartTime > -1 ? (byte)0x01 : (byte)0x00;
                #endregion

                #region 描述
                // The description is encoded with the same language rule as GetDeviceConfig and
                // copied from 0x30. GetConfig limits it to 55 bytes, so at least one of the 56
                // bytes that are read back stays 0.
                byte[] buf = null;
                if (config.PDFLanguage == "zh-CN")
                {
                    buf = Encoding.Default.GetBytes(config.Description);
                }
                else if (config.PDFLanguage == "ru-RU")
                {
                    buf = Encoding.GetEncoding("windows-1251").GetBytes(config.Description);
                }
                else
                {
                    buf = Encoding.ASCII.GetBytes(config.Description);
                }

                if (buf != null)
                {
                    for (var i = 0; i < buf.Length; i++)
                    {
                        bytes[0x30 + i] = buf[i];
                    }
                }
                #endregion

                #region 警报设置

                if (config.TemperatureAlarmList != null)
                {
                    if (config.TemperatureAlarmList.Count > 0)
                    {
                        var temperatureAlarm = config.TemperatureAlarmList[0];

                        // Thresholds, alarm types and delays are written only for an enabled side;
                        // a disabled side keeps zeros. Thresholds are rounded to tenths, so -12.34
                        // becomes -123, or 0x85, 0xFF. A threshold of -1000 leaves its bytes at 0.
                        if (temperatureAlarm.H_Enable == true)
                        {
                            bytes[0x114] = 0x1A;
                            bytes[0x118] = (byte)(temperatureAlarm.H_AlarmType == 1 ? 0x1A : 0x0);
                            byte[] delayH1 = BitConverter.GetBytes((int)temperatureAlarm.H_DelayTime);
                            bytes[0x104] = delayH1[0];
                            bytes[0x105] = delayH1[1];
                            bytes[0x106] = delayH1[2];
                            bytes[0x107] = delayH1[3];
                            if (temperatureAlarm.H != -1000)
                            {
                                var temperature = Convert.ToInt16(Math.Round(temperatureAlarm.H * 10, 0));
                                bytes[0x04] = (byte)temperature;
                                bytes[0x05] = (byte)(temperature >> 8);
                            }
                        }

                        if (temperatureAlarm.L_Enable == true)
                        {
                            bytes[0x116] = 0x1A;
                            bytes[0x11a] = (byte)(temperatureAlarm.L_AlarmType == 1 ? 0x1A : 0x0);
                            byte[] delayL1 = BitConverter.GetBytes((int)temperatureAlarm.L_DelayTime);
                            bytes[0x10c] = delayL1[0];
                            bytes[0x10d] = delayL1[1];
                            bytes[0x10e] = delayL1[2];
                            bytes[0x10f] = delayL1[3];
                            if (temperatureAlarm.L != -1000)
                            {
                                var temperature = Convert.ToInt16(Math.Round(temperatureAlarm.L * 10, 0));
                                bytes[0x06] = (byte)temperature;
                                bytes[0x07] = (byte)(temperature >> 8);
                            }
                        }
                    }
                    // The second level uses the parallel offsets: thresholds at 0x100-0x103, H2
                    // and L2 delays at 0x108 and 0x110, flags at 0x115 and 0x117, and types at
                    // 0x119 and 0x11B.
                    if (config.TemperatureAlarmList.Count > 1)
                    {
                        var temperatureAlarm = config.TemperatureAlarmList[1];

                        if (temperatureAlarm.H_Enable == true)
                        {
                            bytes[0x115] = 0x1A;
                            bytes[0x119] = (byte)(temperatureAlarm.H_AlarmType == 1 ? 0x1A : 0x0);
                            byte[] delayH2 = BitConverter.GetBytes((int)temperatureAlarm.H_DelayTime);
                            bytes[0x108] = delayH2[0];
                            bytes[0x109] = delayH2[1];
                            bytes[0x10a] = delayH2[2];
                            bytes[0x10b] = delayH2[3];
                            if (temperatureAlarm.H != -1000)
                            {
                                var temperature = Convert.ToInt16(Math.Round(temperatureAlarm.H * 10, 0));
                                bytes[0x100] = (byte)(temperature);
                                bytes[0x101] = (byte)(temperature >> 8);
                            }
                        }

                        if (temperatureAlarm.L_Enable == true)
                        {
                            bytes[0x117] = 0x1a;
                            bytes[0x11b] = (byte)(temperatureAlarm.L_AlarmType == 1 ? 0x1A : 0x0);
                            byte[] delayL2 = BitConverter.GetBytes((int)temperatureAlarm.L_DelayTime);
                            bytes[0x110] = delayL2[0];
                            bytes[0x111] = delayL2[1];
                            bytes[0x112] = delayL2[2];
                            bytes[0x113] = delayL2[3];
                            if (temperatureAlarm.L != -1000)
                            {
                                var temperature = Convert.ToInt16(Math.Round(temperatureAlarm.L * 10, 0));
                                bytes[0x102] = (byte)(temperature);
                                bytes[0x103] = (byte)(temperature >> 8);
                            }
                        }
                    }
                }
                #endregion
                // result reflects only this settings write. The font chunks below do not change
                // it.
                result = SendHWriteData(hDrive, 0xCE, bytes, bytes.Length, 0X00018000);


                if (config.PDFLanguage == "ru-RU")
                {
                    byte[] _FontData = this.GetDeviceFont(config.PDFLanguage);
                    // The font is written in 4096-byte chunks from this address. A file of 10000
                    // bytes gives count 3 and chunk sizes 4096, 4096 and 1808, written at pos, pos
                    // + 4096 and pos + 8192.
                    int pos = 0x13DC000;
                    if (_FontData != null)
                    {
                        int onelen = 4096;
                        int count = _FontData.Length / onelen;
                        if (_FontData.Length % onelen > 0)
                        {
                            count = count + 1;
                        }
                        for (int i = 0; i < count; i++)
                        {
                            int index = i * onelen;
                            int len = index + onelen > _FontData.Length ? _FontData.Length - index : onelen;
                            byte[] pData = BytesUtil.CloneRange<byte>(_FontData, index, len);
                            SendHWriteData(hDrive, 0xCE, pData, pData.Length, pos);
                            pos = pos + len;
                        }
                    }
                }
                CloseHandle(hDrive);
                // Success needs both the write result and a matching read-back. CheckWrite opens
                // its own handle, which is why this one is closed first.
                if (!result || !this.CheckWrite(config))
                {
                    MessageBox.Show("Не удалось сохранить настройки!", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                MessageBox.Show("Успешно сохранено!", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception)
            {
                MessageBox.Show("Не удалось сохранить настройки!", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                this.IsSetting = false;
                btnRead.IsEnabled = true;
                btnSave.IsEnabled = true;
            }
        }
        /// <summary>
        /// Reads the settings block back through a new handle, decodes it with GetDeviceConfig, and
        /// compares it field by field with the config that was written. The first difference
        /// returns false, and any exception, such as a null decode, also returns false.
        /// </summary>
        public bool CheckWrite(DeviceConfig config)
        {
            try
            {
                IntPtr hDrive = FindDevice(vendor, product, null);
                byte[] bytesConfig = new byte[512];
                if (!SendHReadData(hDrive, 0xEC, bytesConfig, bytesConfig.Length, 0X00018000))
                {
                    CloseHandle(hDrive);
                    return false;
                }
                else
                {
                    CloseHandle(hDrive);
                }
                // The type byte must still match TypeName: 1 for the humidity sensor and 2 for the
                // other type.
                if (TypeName == "Temperature & humidity sensor" && bytesConfig[2] != 1)
                {
                    return false;
                }
                else if (TypeName == "NTC Sensor" && bytesConfig[2] != 2)
                {
                    return false;
                }

                var _DeviceConfig = GetDeviceConfig(bytesConfig);
                if (_DeviceConfig.TemperatureUnit != config.TemperatureUnit)
                {
                    return false;
                }

                if (_DeviceConfig.TemperatureAlarmList != null)
                {
                    // Each alarm level is compared only when both the read-back list and the
                    // written list have that entry. The comparison itself is done by
                    // AlarmSetting.IsSame.
                    if (_DeviceConfig.TemperatureAlarmList.Count > 0)
                    {
                        var temperatureAlarm = _DeviceConfig.TemperatureAlarmList[0];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                        {
                            if (!temperatureAlarm.IsSame(config.TemperatureAlarmList[0]))
                            {
                                return false;
                            }
                        }
                    }
                    if (_DeviceConfig.TemperatureAlarmList.Count > 1)
                    {
                        var temperatureAlarm = _DeviceConfig.TemperatureAlarmList[1];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 1)
                        {
                            if (!temperatureAlarm.IsSame(config.TemperatureAlarmList[1]))
                            {
                                return false;
                            }
                        }
                    }
                }

                if (_DeviceConfig.Interval != config.Interval)
                {
                    return false;
                }
                if (_DeviceConfig.DelayTime != config.DelayTime)
                {
                    return false;
                }
                if (_DeviceConfig.Timezone[0] != config.Timezone[0] || _DeviceConfig.Timezone[1] != config.Timezone[1])
                {
                    return false;
                }
                if (_DeviceConfig.AlarmDelayTime != config.AlarmDelayTime)
                {
                    return false;
                }
                if (_DeviceConfig.IsButtonStop != config.IsButtonStop)
                {
                    return false;
                }
                // The device clock keeps running between GetConfig and this read, so it only has
                // to match within 5 * 1000 timestamp units. Every other field must match exactly.
                if (Math.Abs(_DeviceConfig.DeviceDateTime - config.DeviceDateTime) > 5 * 1000)
                {
                    return false;
                }
                if (_DeviceConfig.TimeFormat != config.TimeFormat)
                {
                    return false;
                }
                if (_DeviceConfig.PDFLanguage != config.PDFLanguage)
                {
                    return false;
                }
                if (_DeviceConfig.ChartSet != config.ChartSet)
                {
                    return false;
                }
                if (_DeviceConfig.TemperatureCalibration != config.TemperatureCalibration)
                {
                    return false;
                }
                if (_DeviceConfig.StartTime != config.StartTime)
                {
                    return false;
                }
                if (_DeviceConfig.LCD != config.LCD)
                {
                    return false;
                }
                if (_DeviceConfig.Description != config.Description)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }
        #endregion


        #region Click事件
        /// <summary>
        /// Read and Save both go through ReadHardware, so the hardware version and the enabled
        /// controls are refreshed before each settings read or write.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            ReadHardware(1);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            this.ReadHardware(2);
        }

        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            About aboutWindow = new About();
            aboutWindow.ShowDialog();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region 窗口事件
        /// <summary>
        /// Yes ends the process with Environment.Exit(0), which also stops the timer thread and any
        /// running task. No cancels the close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var result = MessageBox.Show("Вы хотите выйти?", "Подсказки", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                e.Cancel = false;
                System.Environment.Exit(0);
            }
            else if (result == MessageBoxResult.No)
            {
                e.Cancel = true;
            }
        }
        #endregion

        #region TimeZone
        /// <summary>
        /// Reparses the hour offset from item text such as "+3", "-5" or "UTC" and gives the minute
        /// offset the same sign. With -5 and minute 30, _TimeZone_Min becomes -30, and the clock is
        /// redrawn at once.
        /// </summary>
        private void cbbTimeZone_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var timeZoneStr = this.cbbTimeZone.SelectedValue.ToString();
                if (timeZoneStr == "UTC")
                {
                    timeZoneStr = "0";
                }
                timeZoneStr = timeZoneStr.Replace("+", "");
                this._TimeZone = Convert.ToDouble(timeZoneStr);
                if (this._TimeZone >= 0)
                {
                    // Zero counts as non-negative, so "UTC" keeps positive minutes.
                    this._TimeZone_Min = Math.Abs(_TimeZone_Min);

                }
                else
                {
                    this._TimeZone_Min = Math.Abs(_TimeZone_Min) * -1;
                }
                this.txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(this.TimeFormat);
            }
            catch (Exception)
            {

            }
        }
        private void cbbTimeZoneMinute_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Takes the new minute value and signs it by the current hour offset, the same
                // rule the hour handler uses, before redrawing the clock.
                this._TimeZone_Min = Convert.ToInt32(this.cbbTimeZoneMinute.SelectedValue.ToString());
                if (this._TimeZone >= 0)
                {
                    this._TimeZone_Min = Math.Abs(_TimeZone_Min);

                }
                else
                {
                    this._TimeZone_Min = Math.Abs(_TimeZone_Min) * -1;
                }
                this.txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(this.TimeFormat);
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region TemperatureUnit

        /// <summary>
        /// Records the unit that the four alarm text boxes currently use. The unit handlers convert
        /// only when the unit really changes, and GetConfig chooses its valid range from this
        /// field, not from the radio buttons.
        /// </summary>
        private int TemperatureUnit = 0;
        /// <summary>
        /// Converts the four thresholds from Fahrenheit to Celsius, rounded to one decimal: 140
        /// becomes (140 - 32) / 1.8 = 60.0. If any text fails to parse, the boxes not yet converted
        /// stay as they were, but the unit still switches to 0.
        /// </summary>
        private void rbtTemperatureUnit1_Checked(object sender, RoutedEventArgs e)
        {
            if (!(this.TemperatureUnit == 0))
            {
                try
                {
                    var lt = Convert.ToDouble(this.txtLT.Text);
                    var ht = Convert.ToDouble(this.txtHT.Text);
                    this.txtLT.Text = Math.Round((lt - 32) / 1.8, 1).ToString();
                    this.txtHT.Text = Math.Round((ht - 32) / 1.8, 1).ToString();

                    var lt2 = Convert.ToDouble(this.txtLT2.Text);
                    var ht2 = Convert.ToDouble(this.txtHT2.Text);
                    this.txtLT2.Text = Math.Round((lt2 - 32) / 1.8, 1).ToString();
                    this.txtHT2.Text = Math.Round((ht2 - 32) / 1.8, 1).ToString();
                }
                catch (Exception)
                {

                }
                this.TemperatureUnit = 0;
            }
        }
        /// <summary>
        /// Converts the four thresholds from Celsius to Fahrenheit, rounded to one decimal: -30
        /// becomes -30 * 1.8 + 32 = -22.0. A parse failure leaves the remaining boxes unchanged,
        /// but the unit still becomes 1.
        /// </summary>
        private void rbtTemperatureUnit2_Checked(object sender, RoutedEventArgs e)
        {
            if (!(this.TemperatureUnit == 1))
            {
                try
                {
                    var lt = Convert.ToDouble(this.txtLT.Text);
                    var ht = Convert.ToDouble(this.txtHT.Text);
                    this.txtLT.Text = Math.Round(lt * 1.8 + 32, 1).ToString();
                    this.txtHT.Text = Math.Round(ht * 1.8 + 32, 1).ToString();

                    var lt2 = Convert.ToDouble(this.txtLT2.Text);
                    var ht2 = Convert.ToDouble(this.txtHT2.Text);
                    this.txtLT2.Text = Math.Round(lt2 * 1.8 + 32, 1).ToString();
                    this.txtHT2.Text = Math.Round(ht2 * 1.8 + 32, 1).ToString();
                }
                catch (Exception)
                {

                }
                this.TemperatureUnit = 1;
            }
        }
        #endregion

        #region Time Format

        private void cbbTimeFormat_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Index 0 selects the month-first format and any other index the day-first format. The
            // new format is used from the next clock update onward.
            this.TimeFormat = this.cbbTimeFormat.SelectedIndex == 0 ? "MM/dd/yy HH:mm:ss" : "dd/MM/yy HH:mm:ss";
        }
        #endregion

        #region LCD
        /// <summary>
        /// With the first LCD radio, GetConfig stores LCD as -1 and skips the 10 to 240 second
        /// check, so the time combos are disabled.
        /// </summary>
        private void rbtLCD1_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.cbbLCD_m.IsEnabled = false;
                this.cbbLCD_s.IsEnabled = false;
            }
            catch (Exception)
            {

            }
        }
        private void rbtLCD2_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.cbbLCD_m.IsEnabled = true;
                this.cbbLCD_s.IsEnabled = true;
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region 
        /// <summary>
        /// An immediate start uses the delay combos, so they are enabled and the start-date combos
        /// disabled.
        /// </summary>
        private void rbtStartup1_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                cbbStartTime_y.IsEnabled = false;
                cbbStartTime_mm.IsEnabled = false;
                cbbStartTime_d.IsEnabled = false;
                cbbStartTime_h.IsEnabled = false;
                cbbStartTime_m.IsEnabled = false;

                cbbDelayTime_h.IsEnabled = true;
                cbbDelayTime_m.IsEnabled = true;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A scheduled start enables the date combos and resets the delay to 00:00, so GetConfig
        /// stores a delay of 0 for it.
        /// </summary>
        private void rbtStartup2_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                cbbStartTime_y.IsEnabled = true;
                cbbStartTime_mm.IsEnabled = true;
                cbbStartTime_d.IsEnabled = true;
                cbbStartTime_h.IsEnabled = true;
                cbbStartTime_m.IsEnabled = true;

                cbbDelayTime_h.IsEnabled = false;
                cbbDelayTime_m.IsEnabled = false;
                cbbDelayTime_h.SelectedIndex = 0;
                cbbDelayTime_m.SelectedIndex = 0;
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region 初始化下拉框的参数

        //年
        private void SetComboBoxYear(System.Windows.Controls.ComboBox cbb, int begin, int end)
        {
            // Holds end - begin + 1 items, from begin upward, so 2018 to 2030 gives 13 items and
            // the index is year - begin.
            var list = new string[end - begin + 1];

            for (var i = 0; i <= end - begin; i++)
            {
                list[i] = (begin + i).ToString().PadLeft(4, '0');
            }
            cbb.ItemsSource = list;
            cbb.SelectedIndex = 0;
        }
        //月
        private void SetComboBoxMonth(System.Windows.Controls.ComboBox cbb)
        {
            // The month items are "01" to "12", so a month's index is month - 1.
            var list = new string[12];
            for (var i = 0; i < 12; i++)
            {
                list[i] = (i + 1).ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = list;
            cbb.SelectedIndex = 0;
        }
        //日
        private void SetComboBoxDay(System.Windows.Controls.ComboBox cbb)
        {
            // Always 31 day items. GetConfig's date parse rejects days that the chosen month does
            // not have.
            var list = new string[31];
            for (var i = 0; i < 31; i++)
            {
                list[i] = (i + 1).ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = list;
            cbb.SelectedIndex = 0;
        }
        private void SetComboBox(System.Windows.Controls.ComboBox cbb, int max)
        {
            // Items run "00" to max, so index and value are the same number. For example, max 59
            // gives 60 items.
            var list = new string[max + 1];
            for (var i = 0; i <= max; i++)
            {
                list[i] = i.ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = list;
            cbb.SelectedIndex = 0;
        }
        #endregion

        #region 时间格式处理方法
        /// <summary>
        /// Splits a count of seconds into [hours, minutes, seconds] by integer division: 3725 gives
        /// [1, 2, 5]. The hour part is not wrapped, so 356400 gives [99, 0, 0].
        /// </summary>
        public int[] GetTime(int t)
        {
            var times = new int[3];
            times[0] = t / 60 / 60;
            times[1] = (t - times[0] * 60 * 60) / 60;
            times[2] = t - times[0] * 60 * 60 - times[1] * 60;
            return times;
        }
        /// <summary>
        /// Formats GetTime's parts as zero-padded "hh:mm:ss", so 64800 becomes "18:00:00".
        /// GetConfig uses it to build its range messages.
        /// </summary>
        public string GetTimeString(int t)
        {
            var times = GetTime(t);
            return times[0].ToString().PadLeft(2, '0') + ":" + times[1].ToString().PadLeft(2, '0') + ":" + times[2].ToString().PadLeft(2, '0');
        }
        #endregion

        #region 温度警报2
        /// <summary>
        /// Sets whether the H2 controls are enabled and always unchecks H2. Callers therefore reset
        /// the second-level high alarm each time they call it.
        /// </summary>
        public void HT2(bool enable)
        {
            this.ccbHT2.IsEnabled = enable;
            this.ccbHT2.IsChecked = false;
            this.txtHT2.IsEnabled = enable;
            this.cbbAlarmTypeHT2.IsEnabled = enable;
            this.cbbHT2_h.IsEnabled = enable;
            this.cbbHT2_m.IsEnabled = enable;
        }
        /// <summary>
        /// The same for L2: the enabled state follows the flag, and the checkbox is always cleared.
        /// </summary>
        public void LT2(bool enable)
        {
            this.ccbLT2.IsEnabled = enable;
            this.ccbLT2.IsChecked = false;
            this.txtLT2.IsEnabled = enable;
            this.cbbAlarmTypeLT2.IsEnabled = enable;
            this.cbbLT2_h.IsEnabled = enable;
            this.cbbLT2_m.IsEnabled = enable;
        }
        /// <summary>
        /// The L1 and H1 checkboxes are kept equal. The second level is enabled (and reset to
        /// unchecked) only while the first level is on, and is disabled otherwise.
        /// </summary>
        private void ccbHT_Click(object sender, RoutedEventArgs e)
        {
            this.ccbLT.IsChecked = this.ccbHT.IsChecked;
            if (this.ccbHT.IsChecked == true)
            {
                this.HT2(true);
                this.LT2(true);
            }
            else
            {
                this.HT2(false);
                this.LT2(false);
            }
        }
        /// <summary>
        /// The mirror of ccbHT_Click, starting from the L1 checkbox. It gives the same coupled
        /// result.
        /// </summary>
        private void ccbLT_Click(object sender, RoutedEventArgs e)
        {
            this.ccbHT.IsChecked = this.ccbLT.IsChecked;
            if (this.ccbLT.IsChecked == true)
            {
                this.HT2(true);
                this.LT2(true);
            }
            else
            {
                this.HT2(false);
                this.LT2(false);
            }
        }
        #endregion

        #region Config
        /// <summary>
        /// Lists the folder again each time the drop-down opens, so templates saved in the meantime
        /// appear.
        /// </summary>
        private void cbbConfig_DropDownOpened(object sender, EventArgs e)
        {
            ShowConfigTemp();
        }
        /// <summary>
        /// Loads the named template as XML and shows it, with the device time replaced by the
        /// current time. It then derives the clock offsets again from the zone that ShowConfig
        /// selected. An empty name or a missing file returns silently, and the button is re-enabled
        /// in every case.
        /// </summary>
        private void btnConfigTempOpen_Click(object sender, RoutedEventArgs e)
        {
            btnConfigTempOpen.IsEnabled = false;
            try
            {
                string fpname = this.cbbConfig.Text.Trim();
                if (string.IsNullOrEmpty(fpname))
                {
                    return;
                }
                string fpath = ConfigTempFilePath + fpname + ".config";
                if (!File.Exists(fpath))
                {
                    return;
                }
                using (StreamReader reader = new StreamReader(fpath))
                {
                    // The reader is created with DTD processing prohibited and no XmlResolver, so
                    // the template must be plain XML without a DTD.
                    var config = (DeviceConfig)ConfigTempXmlConvert.Deserialize(XmlReader.Create(reader, new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                    reader.Close();
                    // A template's stored device time is replaced by the current time, because the
                    // logger's clock is set at save time, not taken from the template.
                    config.DeviceDateTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                    this.ShowConfig(config);
                    // Repeats the cbbTimeZone_SelectionChanged logic, so _TimeZone and the minute
                    // sign match the loaded zone before the clock is redrawn.
                    var timeZoneStr = this.cbbTimeZone.SelectedValue.ToString();
                    if (timeZoneStr == "UTC")
                    {
                        timeZoneStr = "0";
                    }
                    timeZoneStr = timeZoneStr.Replace("+", "");
                    this._TimeZone = Convert.ToDouble(timeZoneStr);
                    if (this._TimeZone >= 0)
                    {
                        this._TimeZone_Min = Math.Abs(_TimeZone_Min);

                    }
                    else
                    {
                        this._TimeZone_Min = Math.Abs(_TimeZone_Min) * -1;
                    }
                    this.txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(this.TimeFormat);
                    MessageBox.Show("Загружен успешно", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }

            }
            catch (Exception)
            {
                MessageBox.Show("Загрузка не удалась", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnConfigTempOpen.IsEnabled = true;
            }
        }
        /// <summary>
        /// Validates the controls through GetConfig and serializes the result into the Config
        /// folder, creating the folder first when needed. An existing file with the same name is
        /// overwritten, because append is false.
        /// </summary>
        private void btnConfigTemp_Click(object sender, RoutedEventArgs e)
        {
            btnConfigTemp.IsEnabled = false;
            try
            {
                var config = this.GetConfig();
                if (config == null)
                {
                    return;
                }
                if (!Directory.Exists(ConfigTempFilePath))
                {
                    Directory.CreateDirectory(ConfigTempFilePath);
                }
                // The file name embeds the first-level thresholds: L = 2 and H = 8 produce a name
                // ending in "L1_2C H1_8C.config".
                using (StreamWriter writer = new StreamWriter(ConfigTempFilePath + string.Format("Мои персональные настройки L1_{0}C H1_{1}C", config.TemperatureAlarmList[0].L, config.TemperatureAlarmList[0].H) + ".config", false))
                {
                    this.ConfigTempXmlConvert.Serialize(writer, config);
                    writer.Close();
                }
                MessageBox.Show("Сохранено успешно", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            catch (Exception)
            {
                MessageBox.Show("Сохранить не удалось", "Подсказки", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnConfigTemp.IsEnabled = true;
            }
        }
        #endregion
        #region Font
        /// <summary>
        /// Reads font_ru-RU.bin from the application folder into one buffer. Any error returns
        /// null, and SaveSetting then skips the font upload.
        /// </summary>
        public byte[] GetDeviceFont(string lan)
        {
            try
            {
                byte[] buffer = null;
                using (FileStream reader = new FileStream(AppDomain.CurrentDomain.BaseDirectory + "font_ru-RU.bin", FileMode.Open, FileAccess.Read))
                {
                    buffer = new byte[reader.Length];
                    reader.Read(buffer, 0, buffer.Length);
                    reader.Close();
                }
                return buffer;
            }
            catch (Exception)
            {

            }
            return null;
        }
        #endregion
    }
}
