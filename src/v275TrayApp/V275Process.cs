namespace v275TrayApp
{
    /// <summary>
    /// ProcNode comes first, so a process whose Type is never set counts as a node.
    /// </summary>
    public enum V275ProcType
    {
        ProcNode,
        ProcServer
    }

    /// <summary>
    /// A process of the V275 program shown in the tree: the system server or one of its nodes.
    /// </summary>
    public abstract class V275Process
    {
        public V275ProcType Type { get; protected set; }

        /// <summary>
        /// Whether the process answers: set from its requests, and by the app context when the
        /// service changes state.
        /// </summary>
        public bool IsRunning { get; set; }

        public bool IsConnected { get; protected set; }

        public virtual int Enumeration
        {
            get { return 0; }
        }

        public virtual string CameraMac
        {
            get { return ""; }
        }

        public virtual string IpAddress
        {
            get { return ""; }
        }

        public virtual int Port
        {
            get { return 0; }
        }

        public virtual string ManagerStatus
        {
            get { return ""; }
        }

        public virtual string PrinterModel
        {
            get { return ""; }
        }

        public virtual bool Connected
        {
            get { return false; }
        }
    }
}
