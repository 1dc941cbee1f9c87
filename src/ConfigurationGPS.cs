/*
 * Configuration hook whose only non-empty step runs after hardware detection. It walks the child
 * nodes of the node held in MalNode and registers the same fixed set of 21 named components on
 * each. The host must assign MalNode before PostDetectHardware runs. Every other lifecycle hook is
 * empty and has no effect.
 */
using IPETRONIK.IPEmotion.Acquisition.MalApi;

namespace GPS
{
    public class ConfigurationGPS : IMalConfigurationExtensionV3
    {
        /// <summary>
        /// Backing field for MalNode. It stays null until the host assigns it, so
        /// PostDetectHardware depends on that assignment.
        /// </summary>
        private IMalNode malNode;

        public IMalNode MalNode
        {
            get { return malNode; }
            set { malNode = value; }
        }

        public void InitAfterUserCreate()
        {
        }

        public void InitAfterLoad()
        {
        }

        public void CleanupBeforeUserDelete()
        {
        }

        public void PreDetectHardware()
        {

        }

        public void PostDetectHardware()
        {
            // Each child gets the full list, in this order. The names match the TypeName strings
            // that PacketGPSChannel switches on to set special tasks and decimal digits. An empty
            // child list adds nothing.
            foreach (IMalNode child in malNode.ChildMalNodeList)
            {
                child.AddComponent("Latitude");
                child.AddComponent("Longitude");
                child.AddComponent("Speed");
                child.AddComponent("TrackAngle");
                child.AddComponent("MagneticVariation");
                child.AddComponent("UTCDay");
                child.AddComponent("UTCMonth");
                child.AddComponent("UTCYear");
                child.AddComponent("UTCHours");
                child.AddComponent("UTCMinutes");
                child.AddComponent("UTCSeconds");
                child.AddComponent("FixStatus");
                child.AddComponent("FixQuality");
                child.AddComponent("TrackedSats");
                child.AddComponent("HDOP");
                child.AddComponent("Altitude");
                child.AddComponent("GeoidHeight");
                child.AddComponent("FixType");
                child.AddComponent("PDOP");
                child.AddComponent("VDOP");
                child.AddComponent("VisibleSats");
            }
        }

        public void PreInitHardware()
        {
        }

        public void PostInitHardware()
        {
        }

        public void PreResetHardware()
        {
        }

        public void PostResetHardware()
        {
        }

        public void PreSyncHardware()
        {
        }

        public void PostSyncHardware()
        {
        }

        public void PreExitConfiguration()
        {
        }

        public void PostExitConfiguration()
        {
        }

        public void PreStartAcquisition()
        {
        }

        public void PostStartAcquisition()
        {
        }

        public void PreStopAcquisition()
        {
        }

        public void PostStopAcquisition()
        {
        }
    }
}
