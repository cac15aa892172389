using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace v275TrayApp
{
    /// <summary>
    /// The system server of the V275 program, polled for its list of nodes.
    /// </summary>
    public class SystemServer : V275Process
    {
        /// <summary>
        /// Polling period in milliseconds for the device list.
        /// </summary>
        const int DEVICE_CHECK_INTERVAL = 2000;

        V275Rest _restCmd = new V275Rest();

        /// <summary>
        /// Replaced, never changed, when a node is added, since the UI thread reads it meanwhile.
        /// </summary>
        List<Node> _nodes = new List<Node>();

        public event Action NodesUpdated;

        /// <summary>
        /// An empty image path takes the image that the service launches.
        /// </summary>
        public SystemServer(string imagePath)
        {
            Type = V275ProcType.ProcServer;
            PathRoot = String.IsNullOrEmpty(imagePath) ? V275App.V275Image : imagePath;

            Task.Run(CheckDevices);
        }

        public string PathRoot { get; private set; }

        public List<Node> Nodes
        {
            get { return _nodes; }
        }

        private async Task CheckDevices()
        {
            while (true)
            {
                HttpResponseMessage response = await _restCmd.Send(HttpMethod.Get, "devices");
                IsRunning = response.IsSuccessStatusCode;
                if (IsRunning)
                {
                    try
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        UpdateNodes(Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceListJson>(content));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"Exception thrown while de-serializing the Device List: {e.Message}");
                    }
                }
                FireNodesUpdated();

                await Task.Delay(DEVICE_CHECK_INTERVAL);
            }
        }

        /// <summary>
        /// Known nodes, matched by enumeration, are updated; new ones are added.
        /// </summary>
        private void UpdateNodes(DeviceListJson deviceList)
        {
            List<Node> nodes = _nodes;
            foreach (NodeDeviceJson nodeJson in deviceList.nodes ?? new NodeDeviceJson[0])
            {
                Node node = nodes.FirstOrDefault(n => n.Enumeration == nodeJson.enumeration);
                if (node != null)
                {
                    node.Update(nodeJson);
                }
                else
                {
                    node = new Node(nodeJson);
                    node.StatusChanged += enumeration => FireNodesUpdated();
                    nodes = new List<Node>(nodes) { node };
                }
            }
            _nodes = nodes;
        }

        /// <summary>
        /// Runs on the polling task or a node's callback, so a handler's exception, such as that of
        /// a form whose window is not made yet, is logged here rather than ending either.
        /// </summary>
        void FireNodesUpdated()
        {
            try
            {
                if (NodesUpdated != null)
                {
                    NodesUpdated();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Exception thrown while reporting the nodes: {e.Message}");
            }
        }
    }
}
