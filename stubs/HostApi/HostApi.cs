// Stand-in for the host program's plug-in API: the host is not here, so this holds only the
// members that the GPS plug-in and the example call, and one plain node class of the host's own.
using System;
using System.Collections.Generic;
using IPETRONIK.Shared.Types;

namespace IPETRONIK.Shared.Types
{
    public enum SpecialTask
    {
        None,
        Longitude,
        Latitude,
        Height,
        TimeStampYear,
        TimeStampMonth,
        TimeStampDay,
        TimeStampHour,
        TimeStampMinute,
        TimeStampSecond
    }
}

namespace IPETRONIK.IPEmotion.Acquisition.MalApi
{
    public interface IMalNode
    {
        string TypeName { get; }
        List<IMalNode> ChildMalNodeList { get; }
        List<IMalNodeExtension> ChildExtensionList { get; }
        void AddComponent(string typeName);
        object GetParameter(string name);
        void SetParameter(string name, object value);
        void AddStatusInformation(string text);
        void TraceInformation(string text);
    }

    public interface IMalChannel : IMalNode
    {
        SpecialTask SpecialTask { get; set; }
        int DigitsAfterDecimalPoint { get; set; }
    }

    public interface IMalNodeExtension
    {
        IMalNode MalNode { get; set; }
    }

    public interface IMalConfigurationExtensionV3 : IMalNodeExtension
    {
        void PostDetectHardware();
    }

    /// <summary>
    /// A node as the host keeps it: its extension, parameters, children with their extensions,
    /// and the status lines it was given; trace lines go to the console only. Components added to
    /// it get a new extension from the factory the host was given for this node.
    /// </summary>
    public class HostNode : IMalChannel
    {
        public HostNode(string typeName, IMalNodeExtension extension, Func<IMalNodeExtension> componentExtension)
        {
            TypeName = typeName;
            Extension = extension;
            ComponentExtension = componentExtension;
            extension.MalNode = this;
        }

        public string TypeName { get; }
        public IMalNodeExtension Extension { get; }
        public Func<IMalNodeExtension> ComponentExtension { get; }
        public List<IMalNode> ChildMalNodeList { get; } = new List<IMalNode>();
        public List<IMalNodeExtension> ChildExtensionList { get; } = new List<IMalNodeExtension>();
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public List<string> StatusInformation { get; } = new List<string>();
        public SpecialTask SpecialTask { get; set; }
        public int DigitsAfterDecimalPoint { get; set; }

        public void AddChild(HostNode child)
        {
            ChildMalNodeList.Add(child);
            ChildExtensionList.Add(child.Extension);
        }

        public void AddComponent(string typeName)
        {
            AddChild(new HostNode(typeName, ComponentExtension(), null));
        }

        public object GetParameter(string name)
        {
            object value;
            parameters.TryGetValue(name, out value);
            return value;
        }

        public void SetParameter(string name, object value)
        {
            parameters[name] = value;
        }

        public void AddStatusInformation(string text)
        {
            StatusInformation.Add(text);
            Console.WriteLine("[status] " + text);
        }

        public void TraceInformation(string text)
        {
            Console.WriteLine("[trace] " + text);
        }
    }
}
