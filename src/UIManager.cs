internal class UIManager { }
