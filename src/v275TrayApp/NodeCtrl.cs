/*
 * User control showing a label and a Restart button; the Node-taking constructor stores that node
 * in _node.
 */
using System.Windows.Forms;
using System.Net.Http;

namespace v275TrayApp
{
    public partial class NodeCtrl : UserControl
    {
        
        Node _node;
        public NodeCtrl()
        {
            InitializeComponent();
        }

        public NodeCtrl(Node node)
        {
            InitializeComponent();
            _node = node;
        }
    }
}
