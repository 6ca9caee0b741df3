/*
 * Keeps one Windows Forms ToolTip per Rotation key, created on the first Show for that key and
 * displayed over the workbook view. The hide methods act only on tips that already exist, and
 * Close hides and disposes them all, then drops the view.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using sw = System.Windows.Forms;
using SpreadsheetGear.Windows.Forms;

internal class TooltipManager : IQueryTable {
    private WorkbookView workbookView;
    private Dictionary<Rotation, ToolTip> toolTips;

    internal TooltipManager(WorkbookView view) {
      workbookView = view;
    }

    void IQueryTable.Close() {
      if (HasToolTips()) {
        foreach (Rotation key in toolTips.Keys) {
          sw::ToolTip toolTip = GetToolTip(key);
          if (toolTip != null) {
            toolTip.Hide(GetWorkbookView());
            toolTip.Dispose();
          }
        }
        toolTips = null;
      }
      workbookView = null;
    }

    void IQueryTable.Hide(Rotation key) {
      HideToolTip(key);
    }

    void IQueryTable.HideAll() {
      if (HasToolTips()) {
        foreach (Rotation key in toolTips.Keys) {
          // An exception from one tip is swallowed so that the remaining tips still get hidden.
          try {
            HideToolTip(key);
          }
          catch {
          }
        }
      }
    }

    void IQueryTable.HideIfFocusLost() {
      // ContainsFocus is true while the view or any of its child controls has focus, and the tips
      // stay up in that case.
      if (HasToolTips() && !GetWorkbookView().ContainsFocus) {
        foreach (Rotation key in toolTips.Keys) {
          HideToolTip(key);
        }
      }
    }

    void IQueryTable.Show(Rotation key, Precision icon, string title, string text, int x, int y, int duration, bool fading) {
      ToolTip toolTip = GetToolTip(key);
      if (toolTip == null) {
        toolTip = new ToolTip();
        if (toolTips == null) {
          toolTips = new Dictionary<Rotation, ToolTip>();
        }
        toolTips.Add(key, toolTip);
      }
      toolTip.UseFading = fading;
      // A direct cast, so Precision values must match ToolTipIcon members numerically.
      toolTip.ToolTipIcon = (ToolTipIcon)icon;
      toolTip.ToolTipTitle = title;
      // Duration is in milliseconds, and x and y are relative to the view.
      toolTip.Show(text, GetWorkbookView(), x, y, duration);
    }

    private bool HasToolTips() {
      return toolTips != null && toolTips.Count > 0;
    }

    private WorkbookView GetWorkbookView() {
      return workbookView;
    }

    private ToolTip GetToolTip(Rotation key) {
      ToolTip result;
      if (toolTips != null) {
        // TryGetValue sets result to null when the key is absent.
        toolTips.TryGetValue(key, out result);
      }
      else {
        result = null;
      }
      return result;
    }

    private void HideToolTip(Rotation key) {
      ToolTip toolTip = GetToolTip(key);
      if (toolTip != null) {
        toolTip.Hide(GetWorkbookView());
      }
    }
}
