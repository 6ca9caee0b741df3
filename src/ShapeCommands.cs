/*
 * Wraps edits to one worksheet shape as workbook commands. The abstract base keeps the target
 * shape and hands it to the nested commands through GetShape, and each nested command makes its
 * change in Execute. ShapeCommand copies an element's title and per-run character formatting into
 * the shape's text frame. SetNameCommand assigns a new name. Both report Ignore for undo and keep
 * no earlier state to restore.
 */
using SpreadsheetGear.Commands;

using SpreadsheetGear;

#region ShapeCommands
internal abstract class ShapeCommands : Command
{
    #region Instance Members (Internal)

    /// <summary>
    /// The base Command is bound to the workbook reached through shape.Sheet, so both the shape and
    /// its Sheet must be non-null here or construction throws.
    /// </summary>
    internal ShapeCommands(SpreadsheetGear.Shapes.IShape shape)
        : base(shape.Sheet.Workbook)
    {
        _shape = shape;
    }
    #endregion

    #region Instance Members (Protected)

    protected SpreadsheetGear.Shapes.IShape GetShape() { return _shape; }
    #endregion

    #region Instance Fields (Private)

    private SpreadsheetGear.Shapes.IShape _shape;
    #endregion


    #region Class ShapeCommand

    internal class ShapeCommand : ShapeCommands
    {
        #region Instance Members (Internal)

        internal ShapeCommand(SpreadsheetGear.Shapes.IShape shape, ShapeElement element, Axis axis)
            : base(shape)
        {
            _element = element;
            _axis = axis;
        }
        #endregion

        #region Base Class Overrides (SpreadsheetGear.Commands.Command)

        public override string DisplayText { get { return "Shape Entry"; } }
        public override CommandUndoSupport UndoSupport { get { return SpreadsheetGear.Commands.CommandUndoSupport.Ignore; } }
        /// <summary>
        /// Rebuilds the text frame in two passes. First the whole title is written, or the
        /// characters are deleted when the title is null or empty. Then each formatting run is
        /// written over its own span with its own font settings.
        /// </summary>
        protected override bool Execute()
        {
            CellStyle.CharacterRuns runs = Element.get_Formatting();
            string text = Element.get_Title();
            int characterCount = text != null ? text.Length : 0;
            SpreadsheetGear.ICharacters characters;
            if (characterCount > 0)
            {
                TextFrame.Characters.Text = text;
            }
            else
                TextFrame.Characters.Delete();

            // start is the offset of the next run's span and grows only by the lengths of
            // non-empty runs, so the spans follow one another without gaps. Example: runs "Hello "
            // and "world" format spans (0, 6) and (6, 5).
            int start = 0;
            for (int i = 0; i < runs.Count; i++)
            {
                CellStyle run = runs[i];
                string runText = run.DisplayText;
                int runLength = runText != null ? runText.Length : 0;
                // A run whose DisplayText is null or empty is skipped: it is not formatted and
                // does not move start.
                if (runLength > 0)
                {
                    characters = TextFrame.GetCharacters(start, runLength);
                    SpreadsheetGear.IFont font = characters.Font;
                    characters.Text = runText;
                    font.Bold = run.Bold;
                    font.Italic = run.Italic;
                    font.Name = run.FontName;
                    font.Size = run.FontSize;
                    font.Strikethrough = run.Strikethrough;
                    font.Underline = run.UnderlineStyle;
                    font.Color = run.FontColor;
                    start += runLength;
                }
            }

            return true;
        }
        #endregion

        #region Instance Properties (Private)

        private SpreadsheetGear.Shapes.ITextFrame TextFrame { get { return GetShape().TextFrame; } }
        private ShapeElement Element { get { return _element; } }
        #endregion

        #region Instance Fields (Private)

        private ShapeElement _element;
        private Axis _axis;
        #endregion
    }
    #endregion




    #region Class SetNameCommand

    /// <summary>
    /// Renames the shape to the string given at construction, passing it through with no checks
    /// here.
    /// </summary>
    internal class SetNameCommand : ShapeCommands
    {
        #region Instance Members (Internal)

        internal SetNameCommand(SpreadsheetGear.Shapes.IShape shape, string name)
            : base(shape)
        {
            _name = name;
        }
        #endregion

        #region Base Class Overrides (SpreadsheetGear.Commands.Command)

        public override string DisplayText { get { return "Rename Shape"; } }
        public override CommandUndoSupport UndoSupport { get { return SpreadsheetGear.Commands.CommandUndoSupport.Ignore; } }
        protected override bool Execute()
        {
            GetShape().Name = _name;
            return true;
        }
        #endregion

        #region Instance Fields (Private)

        private string _name;
        #endregion
    }
    #endregion
}
#endregion
