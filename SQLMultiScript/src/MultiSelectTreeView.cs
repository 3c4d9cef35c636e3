using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

/// <summary>
/// A TreeView that supports selecting multiple nodes
/// </summary>
internal sealed class MultiSelectTreeView : TreeView
{
	#region TreeNode colouring info class

	/// <summary>
	/// A class to store information on overridden foreground and background colours for nodes in a TreeView
	/// </summary>
	public sealed class ColorPair
	{
		/// <summary>The foreground color for overridden nodes</summary>
		public readonly Color ForeColor;
		/// <summary>The background color for overridden nodes</summary>
		public readonly Color BackColor;

		/// <summary>
		/// Creates a new ColorPair object with the specified foreground and background colours
		/// </summary>
		/// <param name="foreColor">The foreground colour</param>
		/// <param name="backColor">The background colour</param>
		public ColorPair(Color foreColor, Color backColor)
		{
			ForeColor = foreColor;
			BackColor = backColor;
		}
	}
	#endregion

	/// <summary>The node that currently has the focus</summary>
	private TreeNode focusedNode = null;
	/// <summary>The very first node clicked on with the shift key</summary>
	private TreeNode firstShiftSelectedNode;
	/// <summary>The last node clicked on with the shift key</summary>
	private TreeNode lastShiftSelectedNode;
	/// <summary>The last dragging node</summary>
	private TreeNode lastDragNode = null;
	/// <summary>True while a mouse button is held down after clicking outside an expand/collapse glyph</summary>
	private bool dragStarted;
	/// <summary>The currently selected nodes</summary>
	private Dictionary<TreeNode, object> selectedNodes = new Dictionary<TreeNode, object>();
	/// <summary>Overridden node colors, keyed on the nodes themselves</summary>
	private Dictionary<TreeNode, ColorPair> nodeColors = new Dictionary<TreeNode, ColorPair>();
	/// <summary>A sorted list of the nodes that are currently visible</summary>
	private LinkedList<TreeNode> visibleNodes = new LinkedList<TreeNode>();
	/// <summary>Background colour of selected nodes</summary>
	private Color activeSelectionColor = SystemColors.Highlight;
	/// <summary>Foreground colour of selected nodes</summary>
	private Color activeSelectionForeColor = SystemColors.HighlightText;
	/// <summary>Background colour of selected nodes when control doesn't have the focus</summary>
	private Color inactiveSelectionColor = SystemColors.Highlight;
	/// <summary>True if selection is multiple, false otherwise</summary>
	private bool multiSelectEnabled = true;
	/// <summary>Required designer variable.</summary>
	private System.ComponentModel.IContainer components = null;

	/// <summary>
	/// Constructor
	/// </summary>
	public MultiSelectTreeView()
	{
		// BeforeSelect is always cancelled, so the built-in single selection never happens; the
		// selection lives in selectedNodes and is shown only by node colours.
		InitializeComponent();

		MouseDown += new MouseEventHandler(this.OnMouseDown);
		MouseUp += new MouseEventHandler(this.OnMouseUp);
		BeforeSelect += new TreeViewCancelEventHandler(this.OnBeforeSelect);
		LostFocus += new EventHandler(this.OnLostFocus);
		GotFocus += new EventHandler(this.OnGotFocus);
		KeyDown += new KeyEventHandler(this.OnKeyDown);
		AfterExpand += new TreeViewEventHandler(this.OnAfterExpand);
		// Collapsing changes which nodes are visible just as expanding does, so both rebuild the
		// same list.
		AfterCollapse += new TreeViewEventHandler(this.OnAfterExpand);
		MouseMove += new MouseEventHandler(this.OnMouseMove);
	}

	/// <summary>
	/// True if multiple nodes may be selected, otherwise false
	/// </summary>
	public bool MultiSelectEnabled
	{
		get { return multiSelectEnabled; }
		set { multiSelectEnabled = value; }
	}

	/// <summary>Fired when the set of selected nodes changes</summary>
	public event EventHandler SelectionChanged;

	/// <summary>
	/// Gets or sets the selected nodes, in tree order
	/// </summary>
	public IList<TreeNode> SelectedNodes
	{
		get
		{
			// Dictionary order is not tree order, so the keys are sorted by CompareNodes. The
			// result is a new list, and changing it does not change the selection.
			TreeNode[] nodes = new TreeNode[selectedNodes.Count];
			int index = 0;
			foreach (TreeNode node in selectedNodes.Keys)
				nodes[index++] = node;

			Array.Sort(nodes, new Comparison<TreeNode>(CompareNodes));
			return new List<TreeNode>(nodes);
		}
		set
		{
			if (value == null)
			{
				DeselectNodes(new List<TreeNode>(selectedNodes.Keys));
				return;
			}

			// Only the differences are applied, so nodes that stay selected are not recoloured. A
			// node listed twice is added once, because SelectNode skips nodes already selected.
			List<TreeNode> nodesToDeselect = new List<TreeNode>(selectedNodes.Keys);
			List<TreeNode> nodesToSelect = new List<TreeNode>();
			foreach (TreeNode node in value)
			{
				if (selectedNodes.ContainsKey(node))
					nodesToDeselect.Remove(node);
				else
					nodesToSelect.Add(node);
			}
			DeselectNodes(nodesToDeselect);
			SelectNodes(nodesToSelect);

			if (value.Count > 0)
			{
				// The shift anchors follow the order of the given list, not tree order.
				firstShiftSelectedNode = value[0];
				lastShiftSelectedNode = value[value.Count - 1];
			}
			else
			{
				lastShiftSelectedNode = null;
				firstShiftSelectedNode = null;
			}
		}
	}

	/// <summary>
	/// Gets or sets the node that has the focus (null if it is no longer part of the tree)
	/// </summary>
	public TreeNode FocusedNode
	{
		get
		{
			// A node removed from the tree has a null TreeView, so the stale reference is dropped
			// here.
			if (focusedNode != null && focusedNode.TreeView != null)
				return focusedNode;

			focusedNode = null;
			return null;
		}
		set
		{
			if (focusedNode == value)
				return;

			// Both the old and the new focused node are recoloured from their selection state.
			if (focusedNode != null)
				ApplyNodeColors(focusedNode);
			if (value != null)
				ApplyNodeColors(value);

			focusedNode = value;
		}
	}

	/// <summary>
	/// Gives a node the selection colours if it is selected, otherwise its own colours
	/// </summary>
	/// <param name="node">The node to colour</param>
	private void ApplyNodeColors(TreeNode node)
	{
		if (selectedNodes.ContainsKey(node))
		{
			node.BackColor = SelectionBackColor;
			node.ForeColor = SelectionForeColor;
		}
		else
		{
			ColorPair colors = GetNodeColors(node);
			node.BackColor = colors.BackColor;
			node.ForeColor = colors.ForeColor;
		}
	}

	#region Event handlers

	/// <summary>
	/// MouseMove event
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnMouseMove(object sender, MouseEventArgs e)
	{
		// Drag-selection runs only on a plain left-button drag that began outside an
		// expand/collapse glyph.
		if (dragStarted
			&& e.Button == MouseButtons.Left
			&& ModifierKeys == Keys.None)
		{
			TreeNode node = GetNodeAt(e.Location);
			if (node == null)
				return;

			if (FocusedNode == null)
				FocusedNode = node;
			if (node != lastDragNode)
			{
				// On the first move only the focused node is kept. On later moves the range from
				// the previous drag end to this node is cleared, then focus-to-node is selected.
				// For example, with focus on A, dragging to D and back to B clears B..D and then
				// selects A..B.
				if (lastDragNode == null)
					DeselectAllOtherNodes(FocusedNode);
				else
					DeselectNodes(GetNodeListFromClicks(node, lastDragNode, true));

				SelectNodes(GetNodeListFromClicks(FocusedNode, node, false));
				lastDragNode = node;
				if(SelectionChanged != null)
					SelectionChanged(sender, new EventArgs());
			}
		}
	}

	/// <summary>
	/// MouseDown event
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnMouseDown(object sender, MouseEventArgs e)
	{
		TreeNode node = GetNodeAt(e.Location);
		// A click on the expand/collapse glyph neither starts a drag nor moves the focus.
		if (HitTest(e.Location).Location != TreeViewHitTestLocations.PlusMinus)
		{
			dragStarted = true;
			FocusedNode = node;
		}
		// A right-click on a node that is already selected leaves the current selection as it is.
		if (e.Button == MouseButtons.Right && SelectedNodes.Contains(node))
			return;
		OnBeforeSelect(sender, node);
	}

	private void OnMouseUp(object sender, MouseEventArgs e)
	{
		dragStarted = false;
	}

	/// <summary>
	/// AfterExpand/AfterCollapse event handler
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnAfterExpand(object sender, TreeViewEventArgs e)
	{
		visibleNodes = GetVisibleNodes();
	}

	/// <summary>
	/// KeyDown event handler
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnKeyDown(object sender, KeyEventArgs e)
	{
		// Keyboard handling needs at least one node; focus falls back to the first root node.
		if (Nodes.Count == 0)
			return;

		if (FocusedNode == null)
			FocusedNode = Nodes[0];

		// Nodes added without an expand or collapse are missing from visibleNodes, so it is
		// rebuilt here. A focused node hidden by a collapse is not in it either, so the focus
		// moves up to its nearest visible ancestor.
		visibleNodes = GetVisibleNodes();
		while (visibleNodes.Find(FocusedNode) == null)
			FocusedNode = FocusedNode.Parent;
		LinkedListNode<TreeNode> currentNode = visibleNodes.Find(FocusedNode);
		TreeNode nextNode = null;

		switch (e.KeyCode)
		{
			case Keys.Down:
				// Ctrl+Down and Ctrl+Up do not move the focus.
				if (currentNode.Next != null && (e.Modifiers & Keys.Control) != Keys.Control)
					nextNode = currentNode.Next.Value;
				break;

			case Keys.Up:
				if (currentNode.Previous != null && (e.Modifiers & Keys.Control) != Keys.Control)
					nextNode = currentNode.Previous.Value;
				break;

			case Keys.Right:
				FocusedNode.Expand();
				return;

			case Keys.Home:
				nextNode = visibleNodes.First.Value;
				break;

			case Keys.End:
				nextNode = visibleNodes.Last.Value;
				break;

			case Keys.Next:
				{
					LinkedListNode<TreeNode> last = currentNode;
					// Moves VisibleCount rows, or stops at the last visible node. With
					// VisibleCount 10 and only 4 nodes below, it lands on the last node.
					for (int i = 0; i < VisibleCount && last.Next != null; i++, last = last.Next) ;
					nextNode = last.Value;
					break;
				}

			case Keys.Prior:
				{
					LinkedListNode<TreeNode> first = currentNode;
					for (int i = 0; i < VisibleCount && first.Previous != null; i++, first = first.Previous) ;
					nextNode = first.Value;
					break;
				}

			case Keys.Left:
				FocusedNode.Collapse();
				return;

			case Keys.A:
				// Only visible nodes are deselected and then selected, so hidden nodes that were
				// already selected stay selected, and collapsed children are not added.
				if (Control.ModifierKeys == Keys.Control && MultiSelectEnabled)
				{
					DeselectNodes(visibleNodes);
					if (visibleNodes.Count > 0)
						FocusedNode = visibleNodes.First.Value;
					else
						FocusedNode = null;
					SelectNodes(visibleNodes);
					if (SelectionChanged != null)
						SelectionChanged(sender, e);
				}
				return;
		}

		if (nextNode != null)
		{
			FocusedNode = nextNode;
			// With Ctrl held, navigation moves only the focus and leaves the selection alone.
			if (e.KeyCode == Keys.Space || Control.ModifierKeys != Keys.Control)
				OnBeforeSelect(sender, nextNode);

			nextNode.EnsureVisible();
		}
	}

	/// <summary>
	/// GotFocus event handler
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnGotFocus(object sender, EventArgs e)
	{
		// Only the background is switched; selected nodes keep the selection foreground colour.
		foreach (TreeNode node in selectedNodes.Keys)
			node.BackColor = SelectionBackColor;
	}

	/// <summary>
	/// LostFocus event handler
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnLostFocus(object sender, EventArgs e)
	{
		foreach (TreeNode node in selectedNodes.Keys)
			node.BackColor = inactiveSelectionColor;
	}

	/// <summary>
	/// BeforeSelect event handler
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void OnBeforeSelect(object sender, TreeViewCancelEventArgs e)
	{
		e.Cancel = true;
	}

	private void OnBeforeSelect(object sender, TreeNode nextNode)
	{
		// Clearing the built-in selection keeps its highlight from showing next to the custom
		// colouring.
		SelectedNode = null;

		// These are exact matches, so Ctrl+Shift counts as neither and acts like a plain click.
		bool shifted = (Control.ModifierKeys == Keys.Shift);
		bool controlled = (Control.ModifierKeys == Keys.Control);

		if (shifted || controlled)
		{
			if (controlled)
			{
				// A Ctrl-click makes the clicked node the new anchor for a following Shift-click.
				firstShiftSelectedNode = nextNode;
				lastShiftSelectedNode = null;
				ToggleNode(nextNode);
			}
			else if (shifted)
			{
				// The previous shift range (from the last shift node to the new one) is undone
				// first, then anchor-to-new is selected. The range can then shrink when the user
				// shift-clicks back toward the anchor.
				if (lastShiftSelectedNode != null && lastShiftSelectedNode.TreeView != null)
					DeselectNodes(GetNodeListFromClicks(lastShiftSelectedNode, nextNode, true));

				lastShiftSelectedNode = nextNode;
				if (firstShiftSelectedNode != null && firstShiftSelectedNode.TreeView != null)
				{
					DeselectNodes(new TreeNode[] { firstShiftSelectedNode }); // in case the last path didn't include the first node, deselect it anyway
					SelectNodes(GetNodeListFromClicks(firstShiftSelectedNode, nextNode, false));
				}
				else
				{
					// Without an anchor still in the tree, a Shift-click acts like a plain click.
					firstShiftSelectedNode = nextNode;
					DeselectAllOtherNodes(nextNode);
				}
			}
		}
		else
		{
			firstShiftSelectedNode = nextNode;
			lastShiftSelectedNode = null;

			DeselectAllOtherNodes(nextNode);
		}
		if (SelectionChanged != null)
			SelectionChanged(sender, new EventArgs());
	}
	#endregion

	/// <summary>
	/// Selects the specified node
	/// </summary>
	/// <param name="node">The node to select</param>
	private void SelectNode(TreeNode node)
	{
		// Selecting a node that is already selected changes nothing.
		if (!selectedNodes.ContainsKey(node))
		{
			selectedNodes.Add(node, null);
			node.BackColor = SelectionBackColor;
			node.ForeColor = SelectionForeColor;
		}
	}

	/// <summary>
	/// Selects a group of nodes
	/// </summary>
	/// <param name="nodesToSelect">Nodes to be selected</param>
	private void SelectNodes(ICollection<TreeNode> nodesToSelect)
	{
		foreach (TreeNode node in nodesToSelect)
			SelectNode(node);
	}

	/// <summary>
	/// Deselects a group of nodes
	/// </summary>
	/// <param name="nodesToDeselect">The nodes to be deselected</param>
	private void DeselectNodes(ICollection<TreeNode> nodesToDeselect)
	{
		foreach (TreeNode node in nodesToDeselect)
		{
			if (selectedNodes.ContainsKey(node))
				selectedNodes.Remove(node);

			// Colours are reset even for nodes that were not selected, so callers may pass any
			// nodes.
			ColorPair colors = GetNodeColors(node);
			node.BackColor = colors.BackColor;
			node.ForeColor = colors.ForeColor;
		}
	}

	/// <summary>
	/// Toggles the selection state of a node
	/// </summary>
	/// <param name="node">Node to be toggled</param>
	private void ToggleNode(TreeNode node)
	{
		if (node == null)
			return;

		if (!selectedNodes.ContainsKey(node))
		{
			selectedNodes.Add(node, null);
			node.BackColor = SelectionBackColor;
			node.ForeColor = SelectionForeColor;
		}
		else
		{
			selectedNodes.Remove(node);
			ColorPair colors = GetNodeColors(node);
			node.BackColor = colors.BackColor;
			node.ForeColor = colors.ForeColor;
		}
	}

	/// <summary>
	/// Deselects all nodes except the one specified, which is selected
	/// </summary>
	/// <param name="clickedNode">Node not to be deselected</param>
	private void DeselectAllOtherNodes(TreeNode clickedNode)
	{
		bool foundClicked = false;
		// A clicked node that is already selected keeps its colours and is not repainted.
		foreach (TreeNode node in selectedNodes.Keys)
		{
			if (!foundClicked && node == clickedNode)
			{
				foundClicked = true;
				continue;
			}

			ColorPair colors = GetNodeColors(node);
			node.BackColor = colors.BackColor;
			node.ForeColor = colors.ForeColor;
		}
		// The dictionary is cleared after the loop because it cannot change while it is being
		// enumerated. A null clickedNode leaves nothing selected.
		selectedNodes.Clear();

		if (clickedNode != null)
		{
			selectedNodes.Add(clickedNode, null);
			if (!foundClicked)
			{
				clickedNode.BackColor = SelectionBackColor;
				clickedNode.ForeColor = SelectionForeColor;
			}
		}
	}

	/// <summary>
	/// Gets the colours associated with a node
	/// </summary>
	/// <param name="node">The node to get the colours for</param>
	/// <returns>The node colours, or this tree view's colours if the node has no node color info</returns>
	private ColorPair GetNodeColors(TreeNode node)
	{
		ColorPair result = null;
		if (nodeColors.TryGetValue(node, out result))
			return result;

		// This fallback uses the tree's colours at the time of the call; it is never stored.
		return new ColorPair(ForeColor, BackColor);
	}

	/// <summary>
	/// Updates the color information for a node
	/// </summary>
	/// <param name="node">The node to update the colours for</param>
	/// <param name="colorInfo">The node's color info</param>
	public void SetOriginalColors(TreeNode node, ColorPair colorInfo)
	{
		if (node == null)
			return;

		if (colorInfo == null)
			colorInfo = new ColorPair(ForeColor, BackColor);

		// Stored colours take effect when the node is deselected. A selected node keeps the
		// selection colours until then.
		nodeColors[node] = colorInfo;
		if (selectedNodes.ContainsKey(node))
		{
			node.ForeColor = SelectionForeColor;
			node.BackColor = SelectionBackColor;
		}
		else
		{
			node.BackColor = colorInfo.BackColor;
			node.ForeColor = colorInfo.ForeColor;
		}
	}

	/// <summary>
	/// Reverts a node back to normal colors after it has been flagged with a particular color
	/// </summary>
	/// <param name="node">The node to be reverted</param>
	public void ResetOriginalColors(TreeNode node)
	{
		if (node == null)
			return;

		if (nodeColors.ContainsKey(node))
			nodeColors.Remove(node);

		if (selectedNodes.ContainsKey(node))
		{
			node.ForeColor = SelectionForeColor;
			node.BackColor = SelectionBackColor;
		}
		else
		{
			node.BackColor = BackColor;
			node.ForeColor = ForeColor;
		}
	}

	/// <summary>
	/// Remove selected nodes that are no longer a part of the tree
	/// </summary>
	public void RemoveDetachedNodes()
	{
		// The removals go to a copy, because the dictionary being enumerated cannot be changed.
		Dictionary<TreeNode, object> newSelectedNodes = new Dictionary<TreeNode, object>(selectedNodes);
		foreach (TreeNode node in selectedNodes.Keys)
		{
			if (node.TreeView == null)
				newSelectedNodes.Remove(node);
		}
		selectedNodes = newSelectedNodes;

		visibleNodes = GetVisibleNodes();
	}

	/// <summary>Gets the background colour of selected nodes</summary>
	public Color SelectionBackColor
	{
		get { return activeSelectionColor; }
		set { activeSelectionColor = value; }
	}

	/// <summary>Gets the foreground colour of selected nodes</summary>
	public Color SelectionForeColor
	{
		get { return activeSelectionForeColor; }
		set { activeSelectionForeColor = value; }
	}

	/// <summary>
	/// Inserts a node among its siblings before the first sibling that compares greater than it
	/// </summary>
	/// <param name="node">The node to insert</param>
	/// <param name="parent">The parent node, or null to insert at the root</param>
	/// <param name="comparison">Comparison used to order the siblings</param>
	public void InsertNodeSorted(TreeNode node, TreeNode parent, Comparison<TreeNode> comparison)
	{
		TreeNodeCollection siblings = (parent == null) ? Nodes : parent.Nodes;

		bool inserted = false;
		for (int i = 0; i < siblings.Count && !inserted; i++)
		{
			// The node goes in front of the first sibling that compares greater. Nodes that
			// compare equal therefore stay in insertion order, and an empty collection simply
			// receives the node.
			if (comparison(siblings[i], node) > 0)
			{
				siblings.Insert(i, node);
				inserted = true;
			}
		}
		if (!inserted)
			siblings.Add(node);

		// Refreshes visibleNodes so the new node can be reached by keys and ranges.
		RemoveDetachedNodes();
	}

	/// <summary>
	/// Returns a collection containing just the nodes between and inclusive of node1 and node2
	/// </summary>
	/// <param name="node1">First node</param>
	/// <param name="node2">Second node</param>
	/// <param name="includeContractedNodes">True to include all contracted nodes in the collection, 
	/// false to just return the path between the two nodes (including nodes that are expanded)</param>
	/// <returns>The set of nodes from node1 to node2</returns>
	private ICollection<TreeNode> GetNodeListFromClicks(TreeNode node1, TreeNode node2, bool includeContractedNodes)
	{
		List<TreeNode> nodeList = new List<TreeNode>();
		// Clicking the same node twice gives a range of just that node.
		if (node2 == node1)
			return new TreeNode[] { node1 };

		TreeNode firstNode, lastNode;
		if (CompareNodes(node1, node2) > 0)
		{
			firstNode = node2;
			lastNode = node1;
		}
		else
		{
			firstNode = node1;
			lastNode = node2;
		}

		// Walks visibleNodes from the earlier node. If the later node is not in the list, the walk
		// runs to the end.
		for (LinkedListNode<TreeNode> currentNode = visibleNodes.Find(firstNode);
			currentNode != null && currentNode.Value != lastNode;
			currentNode = currentNode.Next)
		{
			TreeNode node = currentNode.Value;
			// For selection, expanded nodes on the path are skipped; the last node is always
			// added.
			if (node != null && (includeContractedNodes || !node.IsExpanded))
				nodeList.Add(node);
		}
		nodeList.Add(lastNode);

		return nodeList;
	}

	/// <summary>
	/// Gets a (sorted) list of all of the visible nodes in this treeview
	/// </summary>
	/// <returns></returns>
	private LinkedList<TreeNode> GetVisibleNodes()
	{
		LinkedList<TreeNode> list = new LinkedList<TreeNode>();
		foreach (TreeNode node in Nodes)
		{
			AddVisibleNodes(node, list);
		}
		return list;
	}

	/// <summary>
	/// Adds node's visible nodes to a child (i.e. node + all of the children who are visible (and who in turn are visible) 
	/// </summary>
	/// <param name="node">Node to add nodes for</param>
	/// <param name="list">List to add nodes to</param>
	private static void AddVisibleNodes(TreeNode node, LinkedList<TreeNode> list)
	{
		// Pre-order, so a parent comes before its children, as on screen.
		list.AddLast(node);
		if (node.IsExpanded)
		{
			foreach (TreeNode child in node.Nodes)
			{
				AddVisibleNodes(child, list);
			}
		}
	}


	/// <summary>
	/// Compares two TreeNode objects
	/// </summary>
	/// <param name="left">First node to compare</param>
	/// <param name="right">Second node to compare</param>
	/// <returns>Negative if second > first, 0 if equal, positive if first > second</returns>
	/// <remarks>
	/// Where only one of the nodes is null, it is less, where both are null zero is returned (as 
	/// they are logically equal) and where they are not both null a depth first approach 
	/// is taken to determine which was added first (that is which is higher up in a tree
	/// - parents of left/right come before children; between those, earlier nodes come
	/// before later ones)
	/// </remarks>
	private static int CompareNodes(TreeNode left, TreeNode right)
	{
		// handle one or both being null
		if (left == null && right == null)
			return 0;
		if (left == null && right != null)
			return -1;
		if (left != null && right == null)
			return 1;

		// if either doesn't have a parent control, don't do anything (after nulls because those have null parent controls)
		if (left.TreeView == null || right.TreeView == null)
			return 0;

		List<TreeNode> lefts = new List<TreeNode>();
		lefts.Add(left);
		List<TreeNode> rights = new List<TreeNode>();
		rights.Add(right);
		// lefts and rights collect the ancestors walked through. Their last entries are the
		// ancestors directly under the common parent, and comparing those indexes orders the two
		// nodes.
		TreeNode parent = NearestCommonParent(left, right, lefts, rights);
		if (parent == null)
			return left.TreeView.Nodes.IndexOf(lefts[lefts.Count - 1]) - left.TreeView.Nodes.IndexOf(rights[rights.Count - 1]);
		// If right is an ancestor of left, right is not in parent.Nodes and IndexOf gives -1. A
		// child at index 2 then yields 2 - (-1) = 3, so the ancestor sorts first.
		return parent.Nodes.IndexOf(lefts[lefts.Count - 1]) -
			parent.Nodes.IndexOf(rights[rights.Count - 1]);
	}

	/// <summary>
	/// Gets the parents of two nodes that are closest to each other (i.e. it indentifies the highest 
	/// up both parents are in the hierarchy). Also gets the last nodes in the hierarchy that are
	/// the children of the common parent
	/// </summary>
	/// <param name="left">The first node to find the NCP with</param>
	/// <param name="right">The second node to find the NCP with</param>
	/// <param name="lefts">Add to this list the last node in the hierarchy between left and the common parent</param>
	/// <param name="rights">Add to this list the last node in the hierarchy between right and the common parent</param>
	/// <returns>The common parent of both of the nodes, or null if none could be found in the treeview hierarchy
	/// (note that left and right both being null counts as not finding a common parent)</returns>
	private static TreeNode NearestCommonParent(TreeNode left, TreeNode right, List<TreeNode> lefts, List<TreeNode> rights)
	{
		// handle one or both being null
		if (left == null && right != null)
			return right.Parent;
		if (right == null && left != null)
			return left.Parent;
		if (left == null && right == null)
			return null;

		// if the parents are the same, we're done early
		if (left.Parent == right.Parent)
			return left.Parent;

		// take the node at the greater level, move up the tree until the level is the same (unless we
		// find that the left/right node is the actual common parent found when going up the higher level one, 
		// in which case it is the common parent)
		if (left.Level >= right.Level)
		{
			// Reaching the other node while climbing means that node is the common parent.
			if (right == left.Parent)
				return right;
			lefts.Add(left.Parent);

			return NearestCommonParent(left.Parent, right, lefts, rights);
		}
		else
		{
			if (left == right.Parent)
				return left;
			rights.Add(right.Parent);

			return NearestCommonParent(left, right.Parent, lefts, rights);
		}
	}

	#region Component Designer generated code
	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			if (components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
	}
	#endregion
}
