namespace UsbLogger.Model
{
    /// <summary>
    /// One pair of temperature limits: L (low) and H (high), each with its alarm type
    /// (1 is cumulative) and its delay in seconds.
    /// </summary>
    public class AlarmSetting
    {
        public bool L_Enable { get; set; }
        public bool H_Enable { get; set; }
        public double L { get; set; }
        public double H { get; set; }
        public int L_AlarmType { get; set; }
        public int H_AlarmType { get; set; }
        public long L_DelayTime { get; set; }
        public long H_DelayTime { get; set; }

        public AlarmSetting()
        {
        }

        public AlarmSetting(bool lEnable, double l, bool hEnable, double h, int lAlarmType, long lDelayTime, int hAlarmType, long hDelayTime)
        {
            this.L_Enable = lEnable;
            this.L = l;
            this.H_Enable = hEnable;
            this.H = h;
            this.L_AlarmType = lAlarmType;
            this.L_DelayTime = lDelayTime;
            this.H_AlarmType = hAlarmType;
            this.H_DelayTime = hDelayTime;
        }

        /// <summary>
        /// The logger keeps a limit's threshold, type and delay only while that limit is enabled,
        /// so those values are compared for enabled limits alone.
        /// </summary>
        public bool IsSame(AlarmSetting other)
        {
            if (other == null || this.L_Enable != other.L_Enable || this.H_Enable != other.H_Enable)
            {
                return false;
            }
            if (this.L_Enable && !(this.L == other.L && this.L_AlarmType == other.L_AlarmType && this.L_DelayTime == other.L_DelayTime))
            {
                return false;
            }
            if (this.H_Enable && !(this.H == other.H && this.H_AlarmType == other.H_AlarmType && this.H_DelayTime == other.H_DelayTime))
            {
                return false;
            }
            return true;
        }
    }
}
