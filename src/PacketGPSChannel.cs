/*
 * Gives each GPS channel node its role and display settings when the user creates it.
 * InitAfterUserCreate first assigns a SpecialTask and then a decimal digit count, both picked from
 * the node's TypeName. Both steps cast the node to IMalChannel only when the name matches a case,
 * so nodes with other names keep their current values. MalNode must be set before either method
 * runs.
 */
using IPETRONIK.IPEmotion.Acquisition.MalApi;

namespace GPS
{
    public class PacketGPSChannel : IMalNodeExtension
    {
        private IMalNode malNode;

        public void InitAfterUserCreate()
        {
            InitializeSpecialTask();
            InitializeDigitsAfterDecimalPoint();
        }

        public void InitAfterLoad()
        {
        }

        public void CleanupBeforeUserDelete()
        {
        }

        public IMalNode MalNode
        {
            get
            {
                return malNode;
            }
            set
            {
                malNode = value;
            }
        }

        /// <summary>
        /// Maps position and UTC time channel names to special tasks, e.g. "Altitude" becomes
        /// Height and "UTCSeconds" becomes TimeStampSecond. Names such as "Speed" or "FixStatus"
        /// match no case and are left alone.
        /// </summary>
        public void InitializeSpecialTask()
        {
            switch (malNode.TypeName)
            {
                case "Longitude":
                    ((IMalChannel)malNode).SpecialTask = IPETRONIK.Shared.Types.SpecialTask.Longitude;
                    break;
                case "Latitude":
                    ((IMalChannel)malNode).SpecialTask = IPETRONIK.Shared.Types.SpecialTask.Latitude;
                    break;
                case "Altitude":
                    ((IMalChannel)malNode).SpecialTask = IPETRONIK.Shared.Types.SpecialTask.Height;
                    break;
                case "UTCYear":
                    ((IMalChannel)malNode).SpecialTask = IPETRONIK.Shared.Types.SpecialTask.TimeStampYear;
                    break;
                case "UTCMonth":
                    ((IMalChannel)malNode).SpecialTask = IPETRONIK.Shared.Types.SpecialTask.TimeStampMonth;
                    break;
                case "UTCDay":
                    ((IMalChannel)malNode).SpecialTask = IPETRONIK.Shared.Types.SpecialTask.TimeStampDay;
                    break;
                case "UTCHours":
                    ((IMalChannel)malNode).SpecialTask = IPETRONIK.Shared.Types.SpecialTask.TimeStampHour;
                    break;
                case "UTCMinutes":
                    ((IMalChannel)malNode).SpecialTask = IPETRONIK.Shared.Types.SpecialTask.TimeStampMinute;
                    break;
                case "UTCSeconds":
                    ((IMalChannel)malNode).SpecialTask = IPETRONIK.Shared.Types.SpecialTask.TimeStampSecond;
                    break;
            }
        }

        /// <summary>
        /// Sets display precision by name: one digit for speeds, angles, heights and dilution
        /// values, two for "UTCSeconds", and six for "Latitude", "Longitude" and "GPSChannel". For
        /// example, "HDOP" shows one decimal, while "TrackedSats" matches no case and keeps its
        /// value.
        /// </summary>
        public void InitializeDigitsAfterDecimalPoint()
        {
            switch (malNode.TypeName)
            {
                case "Speed":
                case "TrackAngle":
                case "MagneticVariation":
                case "HDOP":
                case "Altitude":
                case "GeoidHeight":
                case "PDOP":
                case "VDOP":
                    ((IMalChannel)malNode).DigitsAfterDecimalPoint = 1;
                    break;
                case "UTCSeconds":
                    ((IMalChannel)malNode).DigitsAfterDecimalPoint = 2;
                    break;
                case "Latitude":
                case "Longitude":
                    ((IMalChannel)malNode).DigitsAfterDecimalPoint = 6;
                    break;
                case "GPSChannel":
                    ((IMalChannel)malNode).DigitsAfterDecimalPoint = 6;
                    break;
            }
        }

    }
}
