// Замена Infragistics UltraWinTree (stubs/Infragistics): UltraTree на настоящем System.Windows.Forms.TreeView.
// Каждый UltraTreeNode владеет своим TreeNode (узлы живут и вне дерева, с детьми), флажки через
// Override.NodeStyle = CheckBox и CheckedState с событием AfterCheck, картинки из Override.NodeAppearance.Image
// и LeftImages, выделение, правка подписи, вырезание/копирование/вставка узлов.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win;

namespace Infragistics.Win.UltraWinTree
{
    public enum NodeStyle { Default, Standard, CheckBox, CheckBoxTriState, OptionButton, Synchronized }
    public enum ScrollBounds { ScrollToLastItem, ScrollToFill }
    public enum UltraTreeAction { DeleteSelectedNodes, EnterEditMode, ExitEditModeAndSaveChanges, ExitEditModeAndDiscardChanges, ExpandNode, CollapseNode }

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(UltraTreeNode node) { TreeNode = node; }
        public UltraTreeNode TreeNode { get; private set; }
    }

    public delegate void AfterNodeChangedEventHandler(object sender, NodeEventArgs e);

    /// <summary>Настройки узлов (уровня дерева или отдельного узла).</summary>
    public class Override
    {
        Appearance nodeAppearance;
        NodeStyle nodeStyle;
        internal event EventHandler Changed;
        void OnChanged(object s, EventArgs e) { var h = Changed; if (h != null) h(this, EventArgs.Empty); }

        public Appearance NodeAppearance
        {
            get { if (nodeAppearance == null) NodeAppearance = new Appearance(); return nodeAppearance; }
            set
            {
                if (nodeAppearance != null) nodeAppearance.Changed -= OnChanged;
                nodeAppearance = value ?? new Appearance();
                nodeAppearance.Changed += OnChanged;
                OnChanged(this, EventArgs.Empty);
            }
        }
        internal object Image { get { return nodeAppearance != null ? nodeAppearance.Image : null; } }
        public NodeStyle NodeStyle { get { return nodeStyle; } set { nodeStyle = value; OnChanged(this, EventArgs.Empty); } }
        public DefaultableBoolean AllowCopy { get; set; }
        public DefaultableBoolean AllowCut { get; set; }
        public DefaultableBoolean AllowDelete { get; set; }
        public DefaultableBoolean AllowPaste { get; set; }
    }

    /// <summary>Картинки слева от текста узла (показывается первая).</summary>
    public class ImagesCollection : IEnumerable
    {
        readonly List<object> list = new List<object>();
        readonly UltraTreeNode node;
        internal ImagesCollection(UltraTreeNode node) { this.node = node; }
        public int Count { get { return list.Count; } }
        public object this[int index] { get { return list[index]; } set { list[index] = value; node.UpdateImage(); } }
        public int Add(object image) { list.Add(image); node.UpdateImage(); return list.Count - 1; }
        public void Remove(object image) { list.Remove(image); node.UpdateImage(); }
        public void Clear() { list.Clear(); node.UpdateImage(); }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class UltraTreeNode
    {
        internal readonly TreeNode TvNode;
        readonly TreeNodesCollection nodes;
        string key, text;
        CheckState checkedState;
        Override nodeOverride;
        ImagesCollection leftImages;
        bool expanded;
        internal TreeNodesCollection OwnerCollection;

        public UltraTreeNode() : this(null, null) { }
        public UltraTreeNode(string key) : this(key, null) { }
        public UltraTreeNode(string key, string text)
        {
            TvNode = new TreeNode { Tag = this };
            nodes = new TreeNodesCollection(this, TvNode.Nodes);
            this.key = key;
            this.text = text;
            UpdateText();
        }

        public string Key { get { return key; } set { key = value; UpdateText(); } }
        /// <summary>Текст узла; пока не задан, показывается и возвращается ключ.</summary>
        public string Text { get { return text ?? key ?? string.Empty; } set { text = value; UpdateText(); } }
        public object Tag { get; set; }
        public TreeNodesCollection Nodes { get { return nodes; } }
        public bool HasNodes { get { return nodes.Count > 0; } }
        public UltraTreeNode Parent { get { return OwnerCollection != null ? OwnerCollection.OwnerNode : null; } }
        public TreeNodesCollection ParentNodesCollection { get { return OwnerCollection; } }
        public int Index { get { return OwnerCollection != null ? OwnerCollection.IndexOf(this) : -1; } }
        public UltraTree Control { get { return OwnerCollection != null ? OwnerCollection.Tree : null; } }
        public int Level { get { var p = Parent; return p == null ? 0 : p.Level + 1; } }
        public string FullPath { get { var p = Parent; return p == null ? Text : p.FullPath + "\\" + Text; } }

        public Override Override
        {
            get
            {
                // A node's own Override only triggers an image and colour refresh. Its NodeStyle
                // is never read, since only the tree-level style sets CheckBoxes, whereas the
                // library applies a node's style to that node.
                if (nodeOverride == null) { nodeOverride = new Override(); nodeOverride.Changed += delegate { UpdateImage(); }; }
                return nodeOverride;
            }
        }
        public ImagesCollection LeftImages { get { return leftImages ?? (leftImages = new ImagesCollection(this)); } }

        public bool Expanded
        {
            get { return TvNode.TreeView != null ? TvNode.IsExpanded : expanded; }
            set
            {
                expanded = value;
                if (TvNode.TreeView == null) return;
                if (value) TvNode.Expand(); else TvNode.Collapse();
            }
        }

        public bool Selected
        {
            get { var t = Control; return t != null && t.SelectedNode == TvNode; }
            set
            {
                var t = Control;
                if (t == null) return;
                if (value) t.SelectedNode = TvNode;
                else if (t.SelectedNode == TvNode) t.SelectedNode = null;
            }
        }

        /// <summary>Состояние флажка; изменение (из кода или мышью) поднимает UltraTree.AfterCheck.</summary>
        public CheckState CheckedState
        {
            get { return checkedState; }
            set
            {
                if (checkedState == value) return;
                checkedState = value;
                var t = Control;
                if (t != null) t.SyncCheck(this);
                if (t != null) t.RaiseAfterCheck(this);
            }
        }
        internal void SetCheckedFromUser(bool value)
        {
            var state = value ? CheckState.Checked : CheckState.Unchecked;
            if (checkedState == state) return;
            checkedState = state;
            var t = Control;
            if (t != null) t.RaiseAfterCheck(this);
        }

        public bool IsInEditMode { get { return TvNode.IsEditing; } }

        public void Remove() { if (OwnerCollection != null) OwnerCollection.Remove(this); }

        /// <summary>Перемещает узел в коллекцию nodes на позицию index.</summary>
        public void Reposition(TreeNodesCollection nodes, int index)
        {
            if (nodes == null) throw new ArgumentNullException("nodes");
            var t = Control;
            bool wasSelected = t != null && t.SelectedNode == TvNode;
            Remove();
            nodes.Insert(index, this);
            if (wasSelected && nodes.Tree != null) nodes.Tree.SelectedNode = TvNode;
        }

        public void BringIntoView() { BringIntoView(false); }
        public void BringIntoView(bool includeChildren)
        {
            if (TvNode.TreeView == null) return;
            TvNode.EnsureVisible();
            if (includeChildren && TvNode.IsExpanded && TvNode.LastNode != null) { TvNode.LastNode.EnsureVisible(); TvNode.EnsureVisible(); }
        }

        public void BeginEdit()
        {
            var t = Control;
            if (t == null) return;
            t.LabelEdit = true;
            TvNode.BeginEdit();
        }
        public void EndEdit(bool cancel) { if (TvNode.IsEditing) TvNode.EndEdit(cancel); }

        internal void UpdateText() { TvNode.Text = Text; }

        internal object CurrentImage
        {
            get
            {
                if (leftImages != null && leftImages.Count > 0 && leftImages[0] != null) return leftImages[0];
                if (nodeOverride != null && nodeOverride.Image != null) return nodeOverride.Image;
                var t = Control;
                return t != null ? t.Override.Image : null;
            }
        }

        internal void UpdateImage()
        {
            var t = Control;
            if (t == null) return;
            var key = t.ImageKeyFor(CurrentImage);
            TvNode.ImageKey = key;
            TvNode.SelectedImageKey = key;
            var a = nodeOverride != null ? nodeOverride.NodeAppearance : null;
            TvNode.ForeColor = a != null && a.HasForeColor ? a.ForeColor : Color.Empty;
            TvNode.BackColor = a != null && a.HasBackColor ? a.BackColor : Color.Empty;
        }

        /// <summary>Узел попал в дерево: переносит на TreeNode отложенные состояния (картинка, флажок, раскрытие).</summary>
        internal void OnAttached()
        {
            var t = Control;
            if (t == null) return;
            UpdateImage();
            t.SyncCheck(this);
            foreach (var child in nodes) child.OnAttached();
            if (expanded) TvNode.Expand();
        }

        /// <summary>Глубокая копия (для копирования/вставки).</summary>
        internal UltraTreeNode Clone()
        {
            var n = new UltraTreeNode(key, text) { Tag = Tag, checkedState = checkedState, expanded = expanded };
            if (nodeOverride != null && nodeOverride.Image != null) n.Override.NodeAppearance.Image = nodeOverride.Image;
            if (leftImages != null) foreach (var img in leftImages) n.LeftImages.Add(img);
            foreach (var child in nodes) n.Nodes.Add(child.Clone());
            return n;
        }

        public override string ToString() { return Text; }
    }

    public class TreeNodesCollection : IEnumerable<UltraTreeNode>
    {
        readonly UltraTree tree;
        readonly UltraTreeNode ownerNode;
        readonly TreeNodeCollection tvNodes;

        internal TreeNodesCollection(UltraTree tree, TreeNodeCollection tvNodes) { this.tree = tree; this.tvNodes = tvNodes; }
        internal TreeNodesCollection(UltraTreeNode owner, TreeNodeCollection tvNodes) { ownerNode = owner; this.tvNodes = tvNodes; }

        internal UltraTreeNode OwnerNode { get { return ownerNode; } }
        internal UltraTree Tree { get { return tree ?? (ownerNode != null ? ownerNode.Control : null); } }
        public UltraTreeNode ParentNode { get { return ownerNode; } }

        public int Count { get { return tvNodes.Count; } }
        public UltraTreeNode this[int index] { get { return (UltraTreeNode)tvNodes[index].Tag; } }
        public UltraTreeNode this[string key]
        {
            get
            {
                foreach (TreeNode tn in tvNodes)
                    if (((UltraTreeNode)tn.Tag).Key == key) return (UltraTreeNode)tn.Tag;
                return null;
            }
        }
        public int IndexOf(UltraTreeNode node)
        {
            for (int i = 0; i < tvNodes.Count; i++) if (tvNodes[i].Tag == node) return i;
            return -1;
        }
        public bool Contains(UltraTreeNode node) { return IndexOf(node) >= 0; }

        /// <summary>Добавляет узел (вместе с его детьми) и возвращает его индекс.</summary>
        public int Add(UltraTreeNode node) { int i = tvNodes.Count; Insert(i, node); return i; }
        public UltraTreeNode Add() { return Add(null, null); }
        public UltraTreeNode Add(string key) { return Add(key, null); }
        public UltraTreeNode Add(string key, string text) { var n = new UltraTreeNode(key, text); Add(n); return n; }
        public UltraTreeNode Insert(int index, string key, string text) { var n = new UltraTreeNode(key, text); Insert(index, n); return n; }
        public void AddRange(UltraTreeNode[] nodes) { foreach (var n in nodes) Add(n); }

        public void Insert(int index, UltraTreeNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            for (var p = ownerNode; p != null; p = p.Parent)
                if (p == node) throw new ArgumentException("Узел нельзя поместить внутрь самого себя");
            if (node.OwnerCollection != null) node.OwnerCollection.Remove(node);
            else if (node.TvNode.Parent != null || node.TvNode.TreeView != null) node.TvNode.Remove();
            index = Math.Max(0, Math.Min(index, tvNodes.Count));
            tvNodes.Insert(index, node.TvNode);
            node.OwnerCollection = this;
            node.OnAttached();
        }

        public void Remove(UltraTreeNode node)
        {
            if (node == null || node.OwnerCollection != this) return;
            var t = Tree;
            node.TvNode.Remove();
            node.OwnerCollection = null;
            if (t != null) t.OnNodeRemoved(node);
        }
        public void RemoveAt(int index) { Remove(this[index]); }

        public void Clear()
        {
            foreach (var n in this) n.OwnerCollection = null;
            tvNodes.Clear();
            var t = Tree;
            if (t != null) t.OnNodeRemoved(null);
        }

        /// <summary>Перечисляет снимок коллекции: узлы можно удалять и переносить во время обхода.</summary>
        public IEnumerator<UltraTreeNode> GetEnumerator()
        {
            var snapshot = new List<UltraTreeNode>(tvNodes.Count);
            foreach (TreeNode tn in tvNodes) snapshot.Add((UltraTreeNode)tn.Tag);
            return snapshot.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SelectedNodesCollection : IEnumerable<UltraTreeNode>
    {
        readonly UltraTree tree;
        internal SelectedNodesCollection(UltraTree tree) { this.tree = tree; }
        UltraTreeNode Node { get { return tree.ActiveNode; } }
        /// <summary>
        /// Holds at most the active node, because the stub keeps a single selection. The library's
        /// tree can select several nodes at once when its selection settings allow it.
        /// </summary>
        public int Count { get { return Node != null ? 1 : 0; } }
        public UltraTreeNode this[int index]
        {
            get { if (index != 0 || Node == null) throw new ArgumentOutOfRangeException("index"); return Node; }
        }
        public object[] All { get { return Node != null ? new object[] { Node } : new object[0]; } }
        public void Clear() { tree.ActiveNode = null; }
        public IEnumerator<UltraTreeNode> GetEnumerator() { return ((IEnumerable<UltraTreeNode>)(Node != null ? new[] { Node } : new UltraTreeNode[0])).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Дерево на основе TreeView; Nodes и AfterCheck заменены своими (узлы UltraTreeNode).</summary>
    public class UltraTree : TreeView, ISupportInitialize
    {
        readonly TreeNodesCollection nodes;
        readonly SelectedNodesCollection selectedNodes;
        readonly ImageList images = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
        readonly Dictionary<object, string> imageKeys = new Dictionary<object, string>();
        Override treeOverride;
        bool syncing;
        List<UltraTreeNode> clipboard;
        bool clipboardCut;
        const string NoImage = "\u0001none";

        public UltraTree()
        {
            nodes = new TreeNodesCollection(this, base.Nodes);
            selectedNodes = new SelectedNodesCollection(this);
            images.Images.Add(NoImage, new Bitmap(16, 16));
            ImageList = images;
            ImageKey = NoImage;
            SelectedImageKey = NoImage;
            HideSelection = false;
            Override = new Override();
        }

        /// <summary>
        /// The new modifier hides TreeView.Nodes: code that reaches this control as a TreeView sees
        /// the raw TreeNode collection. The library's UltraTree does not derive from TreeView at
        /// all.
        /// </summary>
        public new TreeNodesCollection Nodes { get { return nodes; } }
        public SelectedNodesCollection SelectedNodes { get { return selectedNodes; } }
        public new event AfterNodeChangedEventHandler AfterCheck;

        public Override Override
        {
            get { return treeOverride; }
            set
            {
                if (treeOverride != null) treeOverride.Changed -= OverrideChanged;
                treeOverride = value ?? new Override();
                treeOverride.Changed += OverrideChanged;
                OverrideChanged(this, EventArgs.Empty);
            }
        }

        void OverrideChanged(object sender, EventArgs e)
        {
            // CheckBoxTriState gets plain two-state TreeView boxes, and OptionButton gets no boxes
            // at all. The library draws a third, indeterminate state and radio buttons for these
            // styles.
            bool check = treeOverride.NodeStyle == NodeStyle.CheckBox || treeOverride.NodeStyle == NodeStyle.CheckBoxTriState;
            if (CheckBoxes != check) CheckBoxes = check;
            foreach (var n in AllNodes()) { n.UpdateImage(); SyncCheck(n); }
        }

        public UltraTreeNode ActiveNode
        {
            get { return SelectedNode != null ? SelectedNode.Tag as UltraTreeNode : null; }
            set { SelectedNode = value != null && value.Control == this ? value.TvNode : null; }
        }

        public UltraTreeNode GetNodeFromPoint(Point point) { return GetNodeFromPoint(point.X, point.Y); }
        public UltraTreeNode GetNodeFromPoint(int x, int y)
        {
            var tn = GetNodeAt(x, y);
            return tn != null ? tn.Tag as UltraTreeNode : null;
        }

        public UltraTreeNode GetNodeByKey(string key)
        {
            foreach (var n in AllNodes()) if (n.Key == key) return n;
            return null;
        }

        // Настройки дизайнера без влияния на вид.
        public Color ImageTransparentColor { get; set; }
        public Color NodeConnectorColor { get; set; }
        public ScrollBounds ScrollBounds { get; set; }

        public void BeginInit() { }
        public void EndInit() { OverrideChanged(this, EventArgs.Empty); }

        IEnumerable<UltraTreeNode> AllNodes()
        {
            var stack = new Stack<UltraTreeNode>(nodes);
            while (stack.Count > 0)
            {
                var n = stack.Pop();
                yield return n;
                foreach (var c in n.Nodes) stack.Push(c);
            }
        }

        internal string ImageKeyFor(object value)
        {
            if (value == null) return NoImage;
            string key;
            if (imageKeys.TryGetValue(value, out key)) return key;
            var img = Appearance.ResolveImage(value, null);
            if (img == null) return NoImage;
            key = "img" + imageKeys.Count;
            images.Images.Add(key, img);
            imageKeys[value] = key;
            return key;
        }

        internal void SyncCheck(UltraTreeNode node)
        {
            // Indeterminate shows as an empty box, because only Checked maps to a ticked TreeView
            // box.
            bool value = node.CheckedState == CheckState.Checked;
            if (node.TvNode.Checked == value) return;
            syncing = true;
            try { node.TvNode.Checked = value; }
            finally { syncing = false; }
        }

        internal void RaiseAfterCheck(UltraTreeNode node)
        {
            var h = AfterCheck;
            if (h != null) h(this, new NodeEventArgs(node));
        }

        internal void OnNodeRemoved(UltraTreeNode node) { }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            base.OnAfterCheck(e);
            if (syncing || e.Node == null) return;
            var n = e.Node.Tag as UltraTreeNode;
            if (n != null) n.SetCheckedFromUser(e.Node.Checked);
        }

        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            var n = e.Node != null ? e.Node.Tag as UltraTreeNode : null;
            if (!e.CancelEdit && e.Label != null && n != null) n.Text = e.Label;
        }

        // ---------------------------------------------------------------- правка

        bool Allowed(DefaultableBoolean v) { return v != DefaultableBoolean.False; }

        public void CutSelectedNodes()
        {
            if (ActiveNode == null || !Allowed(treeOverride.AllowCut)) return;
            clipboard = new List<UltraTreeNode>(selectedNodes);
            clipboardCut = true;
        }

        public void CopySelectedNodes()
        {
            if (ActiveNode == null || !Allowed(treeOverride.AllowCopy)) return;
            clipboard = new List<UltraTreeNode>(selectedNodes);
            clipboardCut = false;
        }

        /// <summary>Вставляет вырезанные/скопированные узлы в выбранный узел (или в корень).</summary>
        public void PasteNodes()
        {
            if (clipboard == null || clipboard.Count == 0 || !Allowed(treeOverride.AllowPaste)) return;
            var target = ActiveNode;
            var collection = target != null ? target.Nodes : nodes;
            foreach (var n in clipboard)
            {
                if (clipboardCut)
                {
                    bool inside = false;
                    for (var p = target; p != null; p = p.Parent) if (p == n) inside = true;
                    if (!inside) collection.Add(n);
                }
                else collection.Add(n.Clone());
            }
            if (clipboardCut) clipboard = null;
            if (target != null) target.Expanded = true;
        }

        /// <summary>
        /// The shift and control arguments are ignored here. In the library they make the action
        /// behave as if those keys were held, for example to extend a selection.
        /// </summary>
        public bool PerformAction(UltraTreeAction action, bool shift, bool control)
        {
            var node = ActiveNode;
            switch (action)
            {
                case UltraTreeAction.DeleteSelectedNodes:
                    if (node == null || !Allowed(treeOverride.AllowDelete)) return false;
                    node.Remove();
                    return true;
                case UltraTreeAction.EnterEditMode:
                    if (node == null) return false;
                    node.BeginEdit();
                    return true;
                case UltraTreeAction.ExitEditModeAndSaveChanges:
                case UltraTreeAction.ExitEditModeAndDiscardChanges:
                    if (node == null) return false;
                    node.EndEdit(action == UltraTreeAction.ExitEditModeAndDiscardChanges);
                    return true;
                case UltraTreeAction.ExpandNode:
                    if (node == null) return false;
                    node.Expanded = true;
                    return true;
                case UltraTreeAction.CollapseNode:
                    if (node == null) return false;
                    node.Expanded = false;
                    return true;
            }
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) images.Dispose();
            base.Dispose(disposing);
        }
    }
}
