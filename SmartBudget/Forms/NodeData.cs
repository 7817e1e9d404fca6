using Infragistics.Win.UltraWinTree;

namespace LanvoNo.SmartBudget.Forms
{
    /// <summary>
    /// Данные узла дерева менеджера кэша: путь, допустимые и показываемые состояния, текущее состояние.
    /// Состояние, заданное узлу, передается связанным дочерним узлам (BindChilds).
    /// </summary>
    internal class NodeData
    {
        #region Поля

        private readonly UltraTreeNode m_node;
        private readonly NodeState m_allowedStates;
        private NodeState m_state = NodeState.None;
        private event NodeStateHandler m_stateChanged;

        #endregion

        public NodeData(UltraTreeNode node, string path, bool isFile, NodeState allowedStates, NodeState visibleStates)
        {
            m_node = node;
            Path = path;
            IsFile = isFile;
            m_allowedStates = allowedStates;
            VisibleStates = visibleStates;
        }

        #region Свойства

        public string Path { get; private set; }

        public bool IsFile { get; private set; }

        public NodeState VisibleStates { get; private set; }

        /// <summary>
        /// Состояние узла: принимается, если допустимо для узла, и передается дочерним узлам
        /// </summary>
        public NodeState State
        {
            get { return m_state; }
            set
            {
                // Accepted only when every flag of the new state is allowed. For example, with
                // allowed A|B, A is accepted and A|C is rejected. None always passes.
                if ((m_allowedStates & value) == value)
                {
                    m_state = value;
                    FormSelectTemporary.EvalIcon(m_node);
                }
                // The value reaches bound children even when this node rejected it, so each child
                // applies its own allowed-state check.
                if (m_stateChanged != null)
                {
                    m_stateChanged(m_node, value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Связать состояние дочерних узлов с состоянием этого узла
        /// </summary>
        public void BindChilds()
        {
            foreach (UltraTreeNode child in m_node.Nodes)
            {
                var data = child.Tag as NodeData;
                if (data != null)
                {
                    // Each call adds one more handler per child. Calling this twice makes every
                    // child receive each state twice.
                    m_stateChanged += (node, state) => data.State = state;
                }
            }
        }
    }
}
