/*
 * Plain classes that Newtonsoft.Json fills from V275 JSON bodies: the device list of nodes and
 * cameras, a node's status, and the enumerated-node list. Node keeps a NodeDeviceJson as its
 * state.
 */
namespace v275TrayApp
{
    public class DeviceListJson
    {
        public NodeDeviceJson[] nodes
        {
            get; set;
        }
        public CameraDeviceJson[] cameras { get; set; }
    }

    public class CameraDeviceJson
    {
        public string type { get; set; }
        public string gateway { get; set; }
        public string mac { get; set; }
        public string ip { get; set; }
        public string subnet { get; set; }
    }

    public class NodeDeviceJson
    {
        public int enumeration { get; set; }
        public string cameraMac { get; set; }
        public string ipAddress { get; set; }
        public int port { get; set; }
        public string managerStatus { get; set; }
        public string printerModel { get; set; }
        public bool connected { get; set; }

    }

    /// <summary>
    /// Node reads only connected from this when handling a status response.
    /// </summary>
    public class NodeStatus
    {
        public bool connected { get; set; }
        public bool communicating { get; set; }
        public string mac { get; set; }
    }

    public class EnumeratedNodes
    {
        public EnumeratedNode[] nodes { get; set; }
    }

    /// <summary>
    /// Node's constructor copies these two values into a fresh NodeDeviceJson, leaving its other
    /// fields at their defaults.
    /// </summary>
    public class EnumeratedNode
    {
        public int enumeration { get; set; }
        public string cameraMAC { get; set; }
    }

}
