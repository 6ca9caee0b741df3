/*
 * Exercises the worksheet's shape model: adding each kind of shape, position and size in points,
 * fill, line and text frames with runs of characters, shape ranges over several shapes, z-order,
 * comments, selection, pictures and form controls. It also checks how shapes follow their cells
 * when rows or cells are inserted or deleted, or when a row grows. Each test builds its own
 * workbook, so no shapes carry over between tests. Positions are compared to six decimal places.
 * Cell positions come from WindowInfo's ColumnToPoints and RowToPoints, which turn zero-based,
 * possibly fractional, column and row indexes into points.
 */
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using Xunit;

namespace Spreadsheet.Tests.Drawing
{
    public class ShapeTests
    {
        public ShapeTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void ShapesOfEveryKindAreAddedToTheSheet()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IShapes shapes = sheet.Shapes;
            // Left, top, width and height are in points; a line is given by its two end points, so
            // a line from 0,0 to 50,40 is 50 wide and 40 high.
            IShape rect = shapes.AddShape(AutoShapeType.Rectangle, 10, 20, 100, 50);
            IShape line = shapes.AddLine(0, 0, 50, 40);
            IShape box = shapes.AddTextBox(200, 20, 80, 30);
            IShape button = shapes.AddFormControl(FormControlType.CheckBox, 300, 20, 60, 20);

            // The four calls add four shapes, and the index follows the order in which they were
            // added, so shapes[0] is the rectangle.
            Assert.Equal(4, shapes.Count);
            Assert.Equal(ShapeType.AutoShape, rect.Type);
            Assert.Equal(AutoShapeType.Rectangle, rect.AutoShapeType);
            Assert.Equal(ShapeType.Line, line.Type);
            Assert.Equal(ShapeType.TextBox, box.Type);
            Assert.Equal(ShapeType.FormControl, button.Type);
            Assert.Equal(FormControlType.CheckBox, button.FormControlType);
            Assert.Equal(10, rect.Left, 6);
            Assert.Equal(20, rect.Top, 6);
            Assert.Equal(100, rect.Width, 6);
            Assert.Equal(50, rect.Height, 6);
            Assert.Equal(50, line.Width, 6);
            Assert.Equal(40, line.Height, 6);
            // Same checks reference identity: the shape's Sheet is the very sheet object it was
            // added to.
            Assert.Same(sheet, rect.Sheet);
            Assert.Equal(rect.Name, shapes[0].Name);
        }

        [Fact]
        public void AShapeMovesSizesAndKeepsItsCells()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IWorksheetWindowInfo info = sheet.WindowInfo;
            IShape rect = sheet.Shapes.AddShape(AutoShapeType.Oval, 0, 0, 10, 10);
            // Column 2.5 is halfway into C and column 4.5 halfway into E; row 2.5 is halfway into
            // row 3 and row 3.5 halfway into row 4, so the shape starts in C3 and ends in E4.
            rect.Left = info.ColumnToPoints(2.5);
            rect.Top = info.RowToPoints(2.5);
            rect.Width = info.ColumnToPoints(4.5) - rect.Left;
            rect.Height = info.RowToPoints(3.5) - rect.Top;
            rect.Name = "Ball";

            Assert.Equal(info.ColumnToPoints(2.5), rect.Left, 6);
            Assert.Equal(info.RowToPoints(2.5), rect.Top, 6);
            // The right edge, Left + Width, must land back on column 4.5.
            Assert.Equal(info.ColumnToPoints(4.5), rect.Left + rect.Width, 6);
            Assert.Equal("Ball", sheet.Shapes[0].Name);
            Assert.Equal("$C$3", rect.TopLeftCell.Address);
            Assert.Equal("$E$4", rect.BottomRightCell.Address);
        }

        [Fact]
        public void FillLineAndTextOfAShape()
        {
            IShape rect = Factory.GetWorkbook().Worksheets[0].Shapes.AddShape(AutoShapeType.Rectangle, 0, 0, 100, 50);
            // Setting a fore colour makes the fill solid.
            rect.Fill.ForeColor.RGB = Color.FromArgb(255, 0, 0);
            rect.Line.Weight = 3;
            rect.Line.DashStyle = LineDashStyle.Dash;
            rect.Line.ForeColor.RGB = Color.FromArgb(0, 0, 255);
            rect.TextFrame.Characters.Text = "Hello";
            rect.TextFrame.HorizontalAlignment = HAlign.Center;

            Assert.Equal(FillType.Solid, rect.Fill.Type);
            // Colours are compared through ToArgb, because Color equality also compares how a
            // colour was created and not only its components.
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), rect.Fill.ForeColor.RGB.ToArgb());
            Assert.Equal(3, rect.Line.Weight);
            Assert.Equal(LineDashStyle.Dash, rect.Line.DashStyle);
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), rect.Line.ForeColor.RGB.ToArgb());
            Assert.Equal("Hello", rect.TextFrame.Characters.Text);
            Assert.Equal(HAlign.Center, rect.TextFrame.HorizontalAlignment);
            // Hiding the fill keeps the shape, and Fill.Visible then reads false.
            rect.Fill.Visible = false;
            Assert.False(rect.Fill.Visible);
        }

        [Fact]
        public void DeletingCharactersThatStartARunLeavesTheRestReadable()
        {
            IShape box = Factory.GetWorkbook().Worksheets[0].Shapes.AddTextBox(0, 0, 100, 50);
            // GetCharacters takes a zero-based start and a length: efgh is made bold with (4, 4),
            // then (2, 4) deletes cdef, which includes the start of that bold run, leaving abgh
            // with ab not bold.
            box.TextFrame.Characters.Text = "abcdefgh";
            box.TextFrame.GetCharacters(4, 4).Font.Bold = true;
            box.TextFrame.GetCharacters(2, 4).Delete();

            Assert.Equal("abgh", box.TextFrame.Characters.Text);
            Assert.False(box.TextFrame.GetCharacters(0, 2).Font.Bold);
        }

        [Fact]
        public void ReplacingCharactersAfterTheStartKeepsTheRunsOfTheNewText()
        {
            IShape box = Factory.GetWorkbook().Worksheets[0].Shapes.AddTextBox(0, 0, 100, 50);
            box.TextFrame.Characters.Text = "abcdefgh";
            // gh is made bold, then fg at (5, 2) is replaced with XYZ, giving abcdeXYZh; the
            // inserted X is not bold, and the remaining h, now at index 8, is still bold.
            box.TextFrame.GetCharacters(6, 2).Font.Bold = true;
            box.TextFrame.GetCharacters(5, 2).Text = "XYZ";

            Assert.Equal("abcdeXYZh", box.TextFrame.Characters.Text);
            Assert.False(box.TextFrame.GetCharacters(5, 1).Font.Bold);
            Assert.True(box.TextFrame.GetCharacters(8, 1).Font.Bold);
        }

        [Fact]
        public void CharactersPastTheEndOfTheTextCountNone()
        {
            IShape box = Factory.GetWorkbook().Worksheets[0].Shapes.AddTextBox(0, 0, 100, 50);
            box.TextFrame.Characters.Text = "abc";

            // From index 1 only b and c remain, so a length of 5 counts 2; a start past the end
            // counts none.
            Assert.Equal(2, box.TextFrame.GetCharacters(1, 5).Count);
            Assert.Equal(0, box.TextFrame.GetCharacters(10, 5).Count);
        }

        [Fact]
        public void AShapeRangeMovesAndDeletesItsShapes()
        {
            IShapes shapes = Factory.GetWorkbook().Worksheets[0].Shapes;
            IShape a = shapes.AddShape(AutoShapeType.Rectangle, 10, 10, 20, 20);
            IShape b = shapes.AddShape(AutoShapeType.Oval, 50, 10, 20, 20);
            shapes.AddTextBox(100, 100, 20, 20);
            // The range holds a and b but not the text box.
            IShapeRange range = shapes.GetShapeRange(new[] { a, b });

            Assert.Equal(2, range.Count);
            // TopDefined is true because both tops are 10; the lefts, 10 and 50, differ, so
            // LeftDefined is false.
            Assert.True(range.TopDefined);
            Assert.False(range.LeftDefined);
            // IncrementLeft moves each shape by 5, to 15 and 55, and setting Width gives each
            // shape a width of 30.
            range.IncrementLeft(5);
            range.Width = 30;
            Assert.Equal(15, a.Left, 6);
            Assert.Equal(55, b.Left, 6);
            Assert.Equal(30, b.Width, 6);
            // Deleting the range removes both of its shapes and leaves only the text box.
            range.Delete();
            Assert.Equal(1, shapes.Count);
        }

        [Fact]
        public void AShapeRangeOfOneGradientStyleInOtherColorsReportsThatStyle()
        {
            IShapes shapes = Factory.GetWorkbook().Worksheets[0].Shapes;
            IShape a = shapes.AddShape(AutoShapeType.Rectangle, 10, 10, 20, 20);
            IShape b = shapes.AddShape(AutoShapeType.Oval, 50, 10, 20, 20);
            a.Fill.ForeColor.RGB = Color.FromArgb(255, 0, 0);
            b.Fill.ForeColor.RGB = Color.FromArgb(0, 0, 255);
            IShapeRange range = shapes.GetShapeRange(new[] { a, b });
            // The two shapes have different fore colours, yet after the one-colour gradient is
            // applied the range still reports the style it was given and the one-colour type.
            GradientStyle horizontal = (GradientStyle)6;
            range.Fill.OneColorGradient(horizontal, 0.3);

            Assert.Equal(horizontal, range.Fill.GradientStyle);
            Assert.Equal(GradientColorType.OneColor, range.Fill.GradientColorType);
        }

        [Fact]
        public void AShapeIsDeletedAndAnotherBroughtToFront()
        {
            IShapes shapes = Factory.GetWorkbook().Worksheets[0].Shapes;
            IShape a = shapes.AddShape(AutoShapeType.Rectangle, 10, 10, 20, 20);
            IShape b = shapes.AddShape(AutoShapeType.Oval, 20, 10, 20, 20);
            IShape c = shapes.AddTextBox(30, 10, 20, 20);

            // The index follows z-order from back to front: once b is deleted, a is at the back
            // and c is in front, and bringing a to the front makes the order c, a.
            b.Delete();
            a.BringToFront();
            Assert.Equal(2, shapes.Count);
            Assert.Same(c, shapes[0]);
            Assert.Same(a, shapes[1]);
        }

        [Fact]
        public void ACommentIsAShapeOnItsCell()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            // AddComment returns the comment, whose shape is on the same worksheet and holds the
            // note's text.
            IComment comment = cells["B2"].AddComment("Note");

            Assert.Same(comment.Shape.Sheet, cells.Worksheet);
            Assert.Equal(ShapeType.Comment, comment.Shape.Type);
            Assert.Equal("Note", comment.Shape.TextFrame.Characters.Text);
            Assert.NotNull(cells["B2"].Comment);
            // ClearComments removes the comment, and the cell's Comment then reads null.
            cells["B2"].ClearComments();
            Assert.Null(cells["B2"].Comment);
        }

        [Fact]
        public void ShapesSelectedTogetherFormTheSheetsShapeSelection()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IShape a = sheet.Shapes.AddShape(AutoShapeType.Rectangle, 0, 0, 20, 20);
            IShape b = sheet.Shapes.AddTextBox(40, 0, 20, 20);
            sheet.Shapes.AddLine(0, 50, 50, 50);

            // Select(true) replaces the sheet's shape selection and Select(false) adds to it, so
            // the selection holds a and then b.
            a.Select(true);
            b.Select(false);
            IShapeRange selection = sheet.WindowInfo.ShapeSelection;
            Assert.Equal(2, selection.Count);
            Assert.Same(a, selection[0]);
            Assert.Same(b, selection[1]);
            // Selecting a range with replace leaves only the line, the third shape added.
            sheet.Shapes.GetShapeRange(new[] { sheet.Shapes[2] }).Select(true);
            Assert.Equal(ShapeType.Line, sheet.WindowInfo.ShapeSelection[0].Type);
            Assert.Equal(1, sheet.WindowInfo.ShapeSelection.Count);
        }

        [Fact]
        public void APictureIsReadFromItsFile()
        {
            // A 40 by 30 pixel lime PNG is written to a temporary file.
            string file = System.IO.Path.GetTempFileName();
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(40, 30))
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                    graphics.Clear(System.Drawing.Color.Lime);
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            IShape picture = Factory.GetWorkbook().Worksheets[0].Shapes.AddPicture(file, 5, 5, 30, 22.5);
            // The file is deleted right after the picture is added, so the checks below read the
            // image the workbook keeps.
            System.IO.File.Delete(file);

            Assert.Equal(ShapeType.Picture, picture.Type);
            // The stored image keeps its size of 40 by 30 pixels, although the shape is placed at
            // 30 by 22.5 points.
            using (System.Drawing.Image image = SpreadsheetGear.Drawing.Image.GetImage(picture.PictureFormat))
                Assert.Equal(new System.Drawing.Size(40, 30), image.Size);
            // The drawn shape must show lime at the centre of the bitmap.
            using (System.Drawing.Bitmap drawn = new SpreadsheetGear.Drawing.Image(picture).GetBitmap())
                Assert.Equal(System.Drawing.Color.Lime.ToArgb(), drawn.GetPixel(drawn.Width / 2, drawn.Height / 2).ToArgb());
        }

        [Fact]
        public void AFormControlKeepsItsSettingsAndLinkedCell()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IShape scroll = sheet.Shapes.AddFormControl(FormControlType.ScrollBar, 0, 0, 100, 15);
            IControlFormat control = scroll.ControlFormat;
            control.Min = 10;
            control.Max = 50;
            control.SmallChange = 2;
            // With B1 linked, setting Value to 30 writes 30.0 into that cell.
            control.LinkedCell = "B1";
            control.Value = 30;

            Assert.Equal(10, control.Min);
            Assert.Equal(50, control.Max);
            Assert.Equal(2, control.SmallChange);
            Assert.Equal(30, control.Value);
            Assert.Equal(30.0, sheet.Cells["B1"].Value);
        }

        [Fact]
        public void RaisingAScrollBarMinimumAboveItsMaximumRaisesTheMaximumAndValue()
        {
            IControlFormat control = Factory.GetWorkbook().Worksheets[0].Shapes.AddFormControl(FormControlType.ScrollBar, 0, 0, 100, 15).ControlFormat;
            control.Max = 50;
            // Raising Min to 80, above Max at 50, raises Max to 80 as well, and the value becomes
            // 80.
            control.Min = 80;

            Assert.Equal(80, control.Min);
            Assert.Equal(80, control.Max);
            Assert.Equal(80, control.Value);
        }

        [Fact]
        public void OrderScaleAndAspectOfAShapeRange()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            // Both rectangles cover the same 60 by 40 points; red is added first, so it starts at
            // index 0, behind blue.
            IShape red = sheet.Shapes.AddShape(AutoShapeType.Rectangle, 0, 0, 60, 40);
            IShape blue = sheet.Shapes.AddShape(AutoShapeType.Rectangle, 0, 0, 60, 40);
            red.Fill.ForeColor.RGB = Color.FromArgb(255, 0, 0);
            blue.Fill.ForeColor.RGB = Color.FromArgb(0, 0, 255);
            IShapeRange first = sheet.Shapes.GetShapeRange(new[] { red });

            // After BringToFront, red is last in the collection and is drawn on top: the picture
            // of A1:D4 must show red at pixel 40, 26.
            first.BringToFront();
            Assert.Same(red, sheet.Shapes[1]);
            using (System.Drawing.Bitmap bitmap = new SpreadsheetGear.Drawing.Image(sheet.Cells["A1:D4"]).GetBitmap())
                Assert.Equal(System.Drawing.Color.Red.ToArgb(), bitmap.GetPixel(40, 26).ToArgb());
            first.SendToBack();
            Assert.Same(red, sheet.Shapes[0]);

            // Scaling by 1.5 from the top-left gives a width of 60 × 1.5 = 90, and Left stays 0.
            first.ScaleWidth(1.5, false, ScaleFrom.TopLeft);
            Assert.Equal(90, red.Width, 6);
            Assert.Equal(0, red.Left, 6);
            // With the aspect ratio locked, doubling the height from 40 to 80 also doubles the
            // width, from 90 to 180.
            red.LockAspectRatio = true;
            red.Height = 80;
            Assert.Equal(180, red.Width, 6);
        }

        [Fact]
        public void InsertedRowsMoveTheShapesBelowThemDown()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IWorksheetWindowInfo info = sheet.WindowInfo;
            // above starts at the top of row 2, and below starts at the top of row 6.
            IShape above = sheet.Shapes.AddShape(AutoShapeType.Rectangle, 0, info.RowToPoints(1), 20, 10);
            IShape below = sheet.Shapes.AddShape(AutoShapeType.Rectangle, 0, info.RowToPoints(5), 20, 10);
            // The height of three rows, the same number of rows that is inserted next.
            double height = info.RowToPoints(3) - info.RowToPoints(0);

            // Inserting rows 3 to 5 leaves above, which is in row 2, where it was, and moves below
            // down by that height, from row 6 to row 9.
            sheet.Cells["A3:A5"].EntireRow.Insert();
            Assert.Equal(info.RowToPoints(1), above.Top, 6);
            Assert.Equal(info.RowToPoints(5) + height, below.Top, 6);
            Assert.Equal("$A$9", below.TopLeftCell.Address);
            // Shifting only A1:C1 down one cell also moves below, which is at the left of column
            // A, down one row, to the top of row index 9.
            sheet.Cells["A1:C1"].Insert(InsertShiftDirection.Down);
            Assert.Equal(info.RowToPoints(9), below.Top, 6);
            // Deleting rows 3 to 5 moves it from row 10 back to row 7, and its height of 10 points
            // is unchanged.
            sheet.Cells["A3:A5"].EntireRow.Delete();
            Assert.Equal("$A$7", below.TopLeftCell.Address);
            Assert.Equal(10, below.Height, 6);
        }

        [Fact]
        public void ShapesKeepTheirCellsWhenARowGrowsAndMoveRightWithInsertedCells()
        {
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            IWorksheetWindowInfo info = sheet.WindowInfo;
            // The shape starts at the top of C6.
            IShape shape = sheet.Shapes.AddShape(AutoShapeType.Rectangle, info.ColumnToPoints(2), info.RowToPoints(5), 20, 10);
            double top = shape.Top;
            // A 30-point font with text in A2 makes row 2 taller, so the top of row 6 moves down
            // and the shape moves with it, staying in C6.
            sheet.Cells["A2"].Font.Size = 30;
            sheet.Cells["A2"].Value = "Tall";

            Assert.True(info.RowToPoints(5) > top);
            Assert.Equal(info.RowToPoints(5), shape.Top, 6);
            Assert.Equal("$C$6", shape.TopLeftCell.Address);
            // Inserting two cells into row 6 and shifting right moves the shape two columns, from
            // C6 to E6.
            sheet.Cells["A6:B6"].Insert(InsertShiftDirection.Right);
            Assert.Equal("$E$6", shape.TopLeftCell.Address);
            // The same insert in row 7 leaves the shape in E6.
            sheet.Cells["A7:B7"].Insert(InsertShiftDirection.Right);
            Assert.Equal("$E$6", shape.TopLeftCell.Address);
        }
    }
}
