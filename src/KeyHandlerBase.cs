/// <summary>
/// Reaches the sheet's input handler, view host, view controller and active element through the
/// stored window, looking each one up again on every call, and leaves modifier-key and scroll-lock
/// state to subclasses. The dispatch helpers send a key state to the active element's command
/// handler first and then to the window's default input handler for cancel handling.
/// </summary>
internal abstract class KeyHandlerBase
{
  /// <summary>
  /// Set only by the constructor; every lookup below starts from it.
  /// </summary>
  private IApplicationWindow window;

  #region Overridables

  [System.Runtime.CompilerServices.SpecialName]
  internal abstract bool IsAltDown ();

  [System.Runtime.CompilerServices.SpecialName]
  internal abstract bool IsCtrlDown ();

  [System.Runtime.CompilerServices.SpecialName]
  internal abstract bool IsScrollLockOn ();

  [System.Runtime.CompilerServices.SpecialName]
  internal abstract bool IsShiftDown ();

  #endregion
  #region Constructor destructor

  internal KeyHandlerBase (IApplicationWindow window)
  {
    this.window = window;
  }

  #endregion
  #region Members

  [System.Runtime.CompilerServices.SpecialName]
  internal SheetInputHandler GetInputHandler ()
  {
    return this.GetWindow().GetDefaultInputHandler();
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal SheetViewHost GetViewHost ()
  {
    return this.GetWindow().GetViewHost();
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal ChartElementBase GetActiveElement ()
  {
    return this.GetViewController().GetCurrentView();
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal ViewControllerBase GetViewController ()
  {
    return this.GetWindow().GetViewController();
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal IApplicationWindow GetWindow ()
  {
    return this.window;
  }

  internal virtual void Deactivate ()
  {
  }

  #endregion
  #region Helpers

  /// <summary>
  /// On the key-down path PreProcessKeyDown runs before HandleCancel; DispatchAlternate keeps the
  /// same order with HandleKeyUp.
  /// </summary>
  internal void Dispatch (OptionsState state)
  {
    this.GetCommandHandler().PreProcessKeyDown(state);
    this.GetInputHandler().HandleCancel (state);
  }

  internal void NotifyCommand (TextState state)
  {
    this.GetCommandHandler().HandleMouseMove(state);
  }

  internal void DispatchAlternate (OptionsState state)
  {
    this.GetCommandHandler().HandleKeyUp(state);
    this.GetInputHandler().HandleCancel (state);
  }

  /// <summary>
  /// Resolved through the current view each time, so it follows whichever view is current.
  /// </summary>
  private WorkbookCommandHandler GetCommandHandler ()
  {
    return this.GetActiveElement().GetCommandHandler();
  }

  #endregion
}
