using System.Collections.Generic;
using System.Windows.Forms;
using sw = System.Windows.Forms;
using SpreadsheetGear.Windows.Forms;

/// <summary>
/// Keeps one ToolTip per Rotation key, created lazily on first show, and all shown over the
/// workbook view.
/// </summary>
internal class TooltipManager : IQueryTable {
    private WorkbookView workbookView;
    private Dictionary<Rotation, ToolTip> toolTips;

    internal TooltipManager(WorkbookView view) {
      workbookView = view;
    }

    /// <summary>
    /// Hides and disposes every tooltip, then drops the view. Both references become null, so the
    /// manager is not usable afterwards.
    /// </summary>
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

    void IQueryTable.Hide(Rotation A_0) {
      HideToolTip(A_0);
    }

    void IQueryTable.HideAll() {
      if (HasToolTips()) {
        foreach (Rotation key in toolTips.Keys) {
          // Exceptions from hiding are swallowed, so one failing tooltip does not stop the rest.
          try {
            HideToolTip(key);
          }
          catch {
          }
        }
      }
    }

    void IQueryTable.HideIfFocusLost() {
      // Hides tooltips only when focus has left the workbook view.
      if (HasToolTips() && !GetWorkbookView().ContainsFocus) {
        foreach (Rotation key in toolTips.Keys) {
          HideToolTip(key);
        }
      }
    }

    void IQueryTable.Show(Rotation A_0, Precision A_1, string A_2, string A_3, int A_4, int A_5, int A_6, bool A_7) {
      ToolTip toolTip = GetToolTip(A_0);
      if (toolTip == null) {
        toolTip = new ToolTip();
        if (toolTips == null) {
          toolTips = new Dictionary<Rotation, ToolTip>();
        }
        toolTips.Add(A_0, toolTip);
      }
      toolTip.UseFading = A_7;
      // The Precision value is cast directly to ToolTipIcon, so their numeric values must line up.
      toolTip.ToolTipIcon = (ToolTipIcon)A_1;
      toolTip.ToolTipTitle = A_2;
      toolTip.Show(A_3, GetWorkbookView(), A_4, A_5, A_6);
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
