/*
 * Holds one bus alarm as settable properties (bus number, text, embedded state, severity, label);
 * its string form is just the alarm text.
 */
namespace SyroLio.Core.Pcl
{
    /// <summary>
    /// Alarme d'un bus
    /// </summary>
    public class AlarmStruct
    {
        public int BusNumber { get; set; }

        public string AlarmText { get; set; }

        public AlarmState EmbeddedAlarmState { get; set; }

        public int AlarmSeverity { get; set; }

        public string AlarmLabel { get; set; }

        public override string ToString()
        {
            return AlarmText;
        }
    }
}
