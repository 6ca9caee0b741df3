/*
 * Records which tree nodes are expanded or selected, serializes that record as an XML fragment and
 * later reapplies it to a TreeView. Nodes are matched at each level by both Name and Text. Each
 * XML element's tag is the node's Name, and the element carries text, expanded and selected
 * attributes. CaptureFrom adds to the existing record, so each capture needs a fresh instance.
 * ApplyTo only expands nodes and remembers the selected one for GetSelectedNode, leaving the
 * actual selection to the caller.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Windows.Forms;
using System.Xml.Schema;

internal class TreeViewState {
    private List<TreeViewState.NodeState> nodes;
    private TreeNode selectedNode;
    private const string TextAttribute = "text";
    private const string ExpandedAttribute = "expanded";
    private const string SelectedAttribute = "selected";

    internal TreeViewState() {
      nodes = new List<TreeViewState.NodeState>();
    }

    internal TreeNode GetSelectedNode() {
      return selectedNode;
    }

    /// <summary>
    /// Returns null for null or empty input and for any parse failure; otherwise nested elements
    /// become nested states.
    /// </summary>
    internal static TreeViewState FromXml(string xml) {
      if (xml != null && xml.Length > 0) {
        try {
          XmlDocument xmlDocument = new XmlDocument();
          // With no resolver set, no external resources are resolved while the fragment is parsed.
          xmlDocument.XmlResolver = null;
          XmlDocumentFragment fragment = xmlDocument.CreateDocumentFragment();
          fragment.InnerXml = xml;
          TreeViewState state = new TreeViewState();
          // ChildNodes of the fragment are the top-level elements here; a comment or declaration
          // node would fail the XmlElement cast and yield null.
          state.ReadNodes(fragment.ChildNodes, state.nodes);
          return state;
        }
        catch (Exception) {
        }
      }
      return null;
    }

    /// <summary>
    /// Any failure returns "", as does an empty state.
    /// </summary>
    internal string ToXml() {
      string result = "";
      try {
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.PreserveWhitespace = false;
        XmlDocumentFragment fragment = xmlDocument.CreateDocumentFragment();
        WriteNodes(xmlDocument, fragment, nodes);
        result = fragment.InnerXml;
      }
      catch (Exception) {
      }
      return result;
    }

    internal void ApplyTo(TreeView treeView) {
      ApplyNodes(treeView.Nodes, nodes);
    }

    internal void CaptureFrom(TreeView treeView) {
      CaptureNodes(treeView.Nodes, nodes);
    }

    private void WriteNodes(XmlDocument document, XmlNode parent, List<TreeViewState.NodeState> states) {
      for (int i = 0; i < states.Count; i++) {
        TreeViewState.NodeState state = states[i];
        // CreateElement throws for a name that is not a valid XML name, such as an empty node
        // Name, and ToXml then returns an empty string.
        XmlElement xmlElement = document.CreateElement(state.GetName());
        xmlElement.SetAttribute(TextAttribute, state.GetText());
        WriteFlag(xmlElement, ExpandedAttribute, state.GetExpanded());
        WriteFlag(xmlElement, SelectedAttribute, state.GetSelected());
        parent.AppendChild(xmlElement);
        if (state.GetChildren().Count > 0) {
          WriteNodes(document, xmlElement, state.GetChildren());
        }
      }
    }

    /// <summary>
    /// Each element's tag, text attribute and two flags fill a new state, and child elements
    /// recurse into that state's children list.
    /// </summary>
    private void ReadNodes(XmlNodeList xmlNodes, List<TreeViewState.NodeState> states) {
      for (int i = 0; i < xmlNodes.Count; i++) {
        XmlElement xmlElement = (XmlElement)xmlNodes[i];
        string name = xmlElement.Name;
        string attribute = xmlElement.GetAttribute(TextAttribute);
        bool flag = ReadFlag(xmlElement, ExpandedAttribute);
        bool flag2 = ReadFlag(xmlElement, SelectedAttribute);
        TreeViewState.NodeState state = new TreeViewState.NodeState();
        state.SetName(name);
        state.SetText(attribute);
        state.SetExpanded(flag);
        state.SetSelected(flag2);
        states.Add(state);
        if (xmlElement.ChildNodes.Count > 0) {
          ReadNodes(xmlElement.ChildNodes, state.GetChildren());
        }
      }
    }

    private bool ReadFlag(XmlElement element, string attributeName) {
      // A missing attribute reads as an empty string, so only the exact value "true" sets a flag.
      return element.GetAttribute(attributeName).Equals("true");
    }

    private void WriteFlag(XmlElement element, string attributeName, bool value) {
      element.SetAttribute(attributeName, value ? "true" : "false");
    }

    /// <summary>
    /// Walks the live nodes and looks each one up among the states at the same depth; unmatched
    /// nodes and their subtrees are left untouched. If several states are marked selected, the last
    /// one visited wins, and selectedNode keeps its earlier value when none of them matches.
    /// </summary>
    private void ApplyNodes(TreeNodeCollection treeNodes, List<TreeViewState.NodeState> states) {
      for (int i = 0; i < treeNodes.Count; i++) {
        TreeNode treeNode = treeNodes[i];
        TreeViewState.NodeState state = FindNode(states, treeNode);
        if (state != null) {
          if (state.GetExpanded()) {
            treeNode.Expand();
          }
          if (state.GetSelected()) {
            selectedNode = treeNode;
          }
          if (state.GetChildren().Count > 0) {
            ApplyNodes(treeNode.Nodes, state.GetChildren());
          }
        }
      }
    }

    /// <summary>
    /// The first match wins, so siblings sharing both Name and Text all take the first such state.
    /// </summary>
    private TreeViewState.NodeState FindNode(List<TreeViewState.NodeState> states, TreeNode treeNode) {
      for (int j = 0; j < states.Count; j++) {
        TreeViewState.NodeState state = states[j];
        if (string.Equals(state.GetName(), treeNode.Name) && string.Equals(state.GetText(), treeNode.Text)) {
          return state;
        }
      }
      return null;
    }

    /// <summary>
    /// Only expanded or selected nodes are recorded, and the walk descends only into expanded ones,
    /// so a selected node under a collapsed parent is not captured.
    /// </summary>
    private void CaptureNodes(TreeNodeCollection treeNodes, List<TreeViewState.NodeState> states) {
      for (int i = 0; i < treeNodes.Count; i++) {
        TreeNode treeNode = treeNodes[i];
        bool isExpanded = treeNode.IsExpanded;
        bool isSelected = treeNode.IsSelected;
        if (isExpanded || isSelected) {
          TreeViewState.NodeState state = new TreeViewState.NodeState();
          state.SetName(treeNode.Name);
          state.SetText(treeNode.Text);
          state.SetExpanded(isExpanded);
          state.SetSelected(isSelected);
          states.Add(state);
          if (treeNode.Nodes.Count > 0 & isExpanded) {
            CaptureNodes(treeNode.Nodes, state.GetChildren());
          }
        }
      }
    }

    /// <summary>
    /// Holds one recorded node. Its children list is created together with it and filled in place
    /// by ReadNodes and CaptureNodes.
    /// </summary>
    private class NodeState {
      private bool expanded;
      private bool selected;
      private string name;
      private string text;
      private List<TreeViewState.NodeState> children;

      internal NodeState() {
        children = new List<TreeViewState.NodeState>();
      }

      internal bool GetExpanded() {
        return expanded;
      }

      internal void SetExpanded(bool value) {
        expanded = value;
      }

      internal bool GetSelected() {
        return selected;
      }

      internal void SetSelected(bool value) {
        selected = value;
      }

      internal string GetName() {
        return name;
      }

      internal void SetName(string value) {
        name = value;
      }

      internal List<TreeViewState.NodeState> GetChildren() {
        return children;
      }

      internal string GetText() {
        return text;
      }

      internal void SetText(string value) {
        text = value;
      }
    }
}
