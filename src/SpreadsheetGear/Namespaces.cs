// Namespaces that files import with `using` but that hold no type of this assembly. Declaring them
// lets those using directives resolve.
namespace SpreadsheetGear.Atf { }
namespace SpreadsheetGear.AutoCorrect { }
namespace SpreadsheetGear.Dialogs { }
namespace SpreadsheetGear.Drawing.Charts { }
namespace SpreadsheetGear.Formatting { }
namespace SpreadsheetGear.Formulas { }
namespace SpreadsheetGear.Functions { }
namespace SpreadsheetGear.Windows.Controls { }
namespace SpreadsheetGear.Windows.Controls.Cells { }
namespace SpreadsheetGear.Windows.Printing { }
