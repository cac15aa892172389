/*
 * Tracks one V275 node: it holds the node's device-list JSON, sends connect, disconnect and status
 * requests through V275Rest, and sets the inherited IsConnected and IsRunning flags in the
 * response callbacks. Every callback ends by raising StatusChanged with the node's enumeration, so
 * one listener can tell which node changed. Building from a NodeDeviceJson, or passing one to
 * Update, replaces the snapshot and at once asks for the current connection status.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace v275TrayApp
{
    public class Node : V275Process
    {
        NodeDeviceJson _nodeJson = new NodeDeviceJson();
        V275Rest restCmd = new V275Rest();
        public event Action<int> StatusChanged;

        public Node(EnumeratedNode newNode)
        {
            _nodeJson.cameraMac = newNode.cameraMAC;
            _nodeJson.enumeration = newNode.enumeration;
            Type = V275ProcType.ProcNode;
        }

        public Node(NodeDeviceJson newNode)
        {
            _nodeJson = newNode;
            CheckConnectionStatus();
        }

        public override int Enumeration
        {
            get { return _nodeJson.enumeration; }
        }

        public override string CameraMac
        {
            get { return _nodeJson.cameraMac; }
        }

        public override string IpAddress
        {
            get { return _nodeJson.ipAddress; }
        }

        public override int Port
        {
            get { return _nodeJson.port; }
        }

        public override string ManagerStatus
        {
            get { return _nodeJson.managerStatus; }
        }

        public override string PrinterModel
        {
            get { return _nodeJson.printerModel; }
        }

        /// <summary>
        /// Reports the connected flag from the last device-list snapshot; the callbacks set the
        /// separate inherited IsConnected instead.
        /// </summary>
        public override bool Connected
        {
            get { return _nodeJson.connected; }
        }

        /// <summary>
        /// Always returns true; the request's outcome is applied in HandleConnect, not returned
        /// here.
        /// </summary>
        public bool Connect()
        {
            restCmd.Connect(Enumeration, HandleConnect);
            return true;
        }
        void HandleConnect(HttpResponseMessage response)
        {
            IsConnected = response.IsSuccessStatusCode;
            FireNodeStatusChanged();
        }

        public bool Disconnect()
        {
            restCmd.Disconnect(Enumeration, HandleDisconnect);
            return true;
        }

        void HandleDisconnect(HttpResponseMessage response)
        {
            // A successful disconnect means not connected, and a failed one leaves the node
            // treated as still connected.
            IsConnected = !response.IsSuccessStatusCode;
            FireNodeStatusChanged();
        }

        public void Update(NodeDeviceJson updatedNode)
        {
            _nodeJson = updatedNode;
            CheckConnectionStatus();
        }

        private void CheckConnectionStatus()
        {
            restCmd.IsConnected(_nodeJson.enumeration, HandleNodeStatus);
        }

        /// <summary>
        /// Any success status marks the node running even if the body then fails to deserialize. In
        /// that case IsConnected keeps its previous value and the event still fires.
        /// </summary>
        private async void HandleNodeStatus(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                IsRunning = true;
                var content = await response.Content.ReadAsStringAsync();
                try
                {
                    var nodeStat = Newtonsoft.Json.JsonConvert.DeserializeObject<NodeStatus>(content);
                    UpdateStatus(nodeStat);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Exception thrown while de-serializing the Device List: {e.Message}");
                }
            }
            else
            {
                IsRunning = false;
            }
            FireNodeStatusChanged();
        }

        void FireNodeStatusChanged()
        {
            if(StatusChanged != null)
            {
                StatusChanged(_nodeJson.enumeration);
            }
        }

        void UpdateStatus(NodeStatus nodeStat)
        {
            IsConnected = nodeStat.connected;
        }
    }
}
