using System;
using System.Collections.Generic;
using SpreadsheetGear;

internal partial class Worksheet2
{
    internal partial class ArrayFormulaLoader
    {
        /// <summary>
        /// One column of the AutoFilter: its criteria, whether its drop-down button is shown, and
        /// the button shape.
        /// </summary>
        internal partial class FilterColumn
        {
            /// <summary>
            /// The AutoFilter this column belongs to.
            /// </summary>
            internal ArrayFormulaLoader parentFilter;

            /// <summary>
            /// The offset of the column from the first column of the filter range.
            /// </summary>
            internal int int_0;

            private AutoFilterCriteria criteria;

            private bool showButton;

            private DrawingTypes.ShapeImpl button;

            internal FilterColumn(ArrayFormulaLoader owner, int index)
            {
                this.parentFilter = owner;
                this.int_0 = index;
                this.showButton = true;
            }

            public bool On
            {
                get { return this.criteria != null; }
            }

            public AutoFilterOperator Operator
            {
                get { return this.criteria != null ? this.criteria.GetOperator() : AutoFilterOperator.And; }
            }

            public object Criteria1
            {
                get { return this.criteria != null ? this.criteria.GetValue() : null; }
            }

            public object Criteria2
            {
                get
                {
                    CustomFilterModel custom = this.criteria as CustomFilterModel;
                    if (custom != null)
                    {
                        return custom.GetSecondValue();
                    }
                    CustomValuesModel values = this.criteria as CustomValuesModel;
                    if (values != null)
                    {
                        return values.GetDateGroups();
                    }
                    return null;
                }
            }

            /// <summary>
            /// Whether the shape is this column's drop-down button. A column without a button
            /// takes the shape as its button, as when the buttons are read from a file.
            /// </summary>
            internal bool method_0(DrawingTypes.ShapeImpl shape)
            {
                if (this.button == null && this.showButton)
                {
                    this.button = shape;
                }
                return this.button == shape;
            }

            /// <summary>
            /// Sets the column's offset after columns before it were removed.
            /// </summary>
            internal void method_2(int index)
            {
                this.int_0 = index;
            }

            /// <summary>
            /// The criteria of the column, null when the column is not filtered.
            /// </summary>
            internal AutoFilterCriteria method_3()
            {
                return this.criteria;
            }

            /// <summary>
            /// Whether the column shows its drop-down button.
            /// </summary>
            internal bool method_8()
            {
                return this.showButton;
            }

            /// <summary>
            /// Takes a copy of the criteria and the button setting of another column.
            /// </summary>
            internal void method_10(FilterColumn other)
            {
                this.criteria = other.criteria != null ? other.criteria.Clone(this) : null;
                this.showButton = other.showButton;
            }

            /// <summary>
            /// Hides the rows of the filter range whose cell in this column the criteria reject.
            /// </summary>
            internal void method_17()
            {
                if (this.criteria == null)
                {
                    return;
                }
                this.criteria.ComputeRange();
                CellRange range = this.parentFilter.filterRange;
                if (range.Top() < range.Bottom())
                {
                    this.parentFilter.worksheet.FilterColumn(range.Top() + 1, this.GetSheetColumn(), range.Bottom(), this.criteria);
                }
            }

            /// <summary>
            /// Removes the criteria; with showRows the rows of the filter range are shown again.
            /// </summary>
            internal void method_18(bool showRows)
            {
                bool filtered = this.criteria != null;
                this.criteria = null;
                if (showRows && filtered)
                {
                    this.parentFilter.ShowRows();
                }
            }

            internal void method_19(ElementReader reader)
            {
                TopItemModel model = new TopItemModel(this);
                model.ReadXml(reader);
                this.criteria = model;
            }

            internal void method_20(ElementReader reader)
            {
                CustomFilterModel model = new CustomFilterModel(this);
                model.ReadXml(reader);
                this.criteria = model;
            }

            internal void method_21(ElementReader reader)
            {
                DynamicFilter filter = new DynamicFilter(this);
                filter.ReadElement(reader);
                this.criteria = filter;
            }

            internal void method_22(ElementReader reader)
            {
                CellColorFilter filter = new CellColorFilter(this);
                filter.ReadFilter(reader);
                this.criteria = filter;
            }

            internal void method_24(ElementReader reader)
            {
                CustomValuesModel model = new CustomValuesModel(this);
                model.ReadXml(reader);
                this.criteria = model;
            }

            /// <summary>
            /// Reads the criteria element of a filterColumn element.
            /// </summary>
            internal void ReadCriteria(ElementReader reader)
            {
                FilterColumnReader children = new FilterColumnReader();
                children.Reader = reader;
                children.Column2 = this;
                reader.ReadChildren(children.ReadChild);
            }

            internal int GetSheetColumn()
            {
                return this.parentFilter.filterRange.FirstColumn() + this.int_0;
            }

            internal void SetCriteria(AutoFilterCriteria value)
            {
                this.criteria = value;
            }

            internal void SetShowButton(bool value)
            {
                this.showButton = value;
            }

            /// <summary>
            /// Builds the criteria that IRange.AutoFilter describes. Null criteria (and no date
            /// groups for Values) clear the column.
            /// </summary>
            internal AutoFilterCriteria CreateCriteria(object criteria1, AutoFilterOperator filterOperator, object criteria2)
            {
                switch (filterOperator)
                {
                    case AutoFilterOperator.Values:
                        if (criteria1 == null && criteria2 == null)
                        {
                            return null;
                        }
                        return new CustomValuesModel(this, criteria1, criteria2);
                    case AutoFilterOperator.Top10Items:
                    case AutoFilterOperator.Bottom10Items:
                    case AutoFilterOperator.Top10Percent:
                    case AutoFilterOperator.Bottom10Percent:
                        if (criteria1 == null)
                        {
                            throw new ArgumentNullException("criteria1");
                        }
                        return new TopItemModel(this, Convert.ToDouble(criteria1), filterOperator == AutoFilterOperator.Top10Items || filterOperator == AutoFilterOperator.Top10Percent, filterOperator == AutoFilterOperator.Top10Percent || filterOperator == AutoFilterOperator.Bottom10Percent);
                    case AutoFilterOperator.CellColor:
                    case AutoFilterOperator.FontColor:
                        if (!(criteria1 is Color))
                        {
                            throw new ArgumentException("A color filter needs a color as criteria1.");
                        }
                        return new CellColorFilter(this, filterOperator, (Color)criteria1);
                    case AutoFilterOperator.NoFill:
                    case AutoFilterOperator.AutomaticFontColor:
                        return new CellColorFilter(this, filterOperator, default(Color));
                    case AutoFilterOperator.Dynamic:
                        if (!(criteria1 is DynamicFilterCriteria))
                        {
                            throw new ArgumentException("A dynamic filter needs a DynamicFilterCriteria as criteria1.");
                        }
                        return new DynamicFilter(this, (DynamicFilterCriteria)criteria1);
                    default:
                        if (criteria1 == null && criteria2 == null)
                        {
                            return null;
                        }
                        return new CustomFilterModel(this, criteria1, filterOperator, criteria2);
                }
            }

            /// <summary>
            /// Whether the criteria keep the row, judged on the value of the row's cell in this
            /// column. A column without criteria keeps every row.
            /// </summary>
            internal bool MatchesRow(int row)
            {
                if (this.criteria == null)
                {
                    return true;
                }
                int column = this.GetSheetColumn();
                object value = this.parentFilter.worksheet.GetCellValue(row, column);
                if (value == null)
                {
                    return this.criteria.IsMatch(row, column);
                }
                if (value is double)
                {
                    return this.criteria.IsMatch(row, column, (double)value);
                }
                if (value is string)
                {
                    CharBuffer text = new CharBuffer((string)value);
                    return this.criteria.IsMatch(row, column, text);
                }
                if (value is bool)
                {
                    return this.criteria.IsMatch(row, column, (bool)value);
                }
                if (value is ValueError)
                {
                    return this.criteria.IsMatch(row, column, (ValueError)value);
                }
                return this.criteria.IsMatch(row, column);
            }

            /// <summary>
            /// Shows, places or removes the drop-down button of the column, whose header cell is
            /// at row and column.
            /// </summary>
            internal void UpdateButton(int row, int column)
            {
                if (!this.showButton)
                {
                    this.DeleteButton();
                    return;
                }
                Worksheet2 sheet = this.parentFilter.worksheet;
                if (this.button == null)
                {
                    this.button = sheet.GetShapes().AddAutoFilterDropDown();
                }
                ColumnOutline outline = sheet.OutlineSettings;
                double size = 15.0;
                double rowTop = outline.RowToPoints(row);
                double rowHeight = sheet.SumRowHeightPoints(row, row);
                // The button sits in the bottom right corner of the header cell.
                this.button.Width = size;
                this.button.Height = Math.Min(size, Math.Max(rowHeight, 1.0));
                this.button.Left = Math.Max(0.0, outline.ColumnToPoints(column + 1) - size);
                this.button.Top = rowTop + Math.Max(0.0, rowHeight - this.button.Height);
                this.button.Visible = true;
            }

            internal void DeleteButton()
            {
                if (this.button != null)
                {
                    this.button.Delete();
                    this.button = null;
                }
            }

            /// <summary>
            /// Lets go of the button when it is no longer among the sheet's shapes.
            /// </summary>
            internal void ForgetDeletedButton()
            {
                if (this.button != null && this.parentFilter.worksheet.GetShapes().IndexOf(this.button) < 0)
                {
                    this.button = null;
                }
            }

            /// <summary>
            /// Writes the filterColumn element of the column; a column without criteria and with
            /// its button shown needs none.
            /// </summary>
            internal void WriteXml(ElementWriter2 writer)
            {
                if (this.criteria == null && this.showButton)
                {
                    return;
                }
                writer.WriteStartElement("filterColumn");
                writer.WriteIntAttribute("colId", this.int_0);
                writer.WriteTrueAttribute("hiddenButton", !this.showButton);
                if (this.criteria != null)
                {
                    this.criteria.WriteXml(writer);
                }
                writer.CloseElement();
            }

            /// <summary>
            /// Writes the AUTOFILTER record of the column, or its AUTOFILTER12 record for the
            /// criteria that need one.
            /// </summary>
            internal void WriteRecord(BiffRecordWriter writer)
            {
                if (this.criteria == null)
                {
                    return;
                }
                if (this.criteria.UsesFutureRecord())
                {
                    CellRange range = this.parentFilter.filterRange;
                    writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Record087E);
                    writer.WriteShort(2174);
                    writer.WriteShort(1);
                    writer.WriteShort(range.Top());
                    writer.WriteShort(range.Bottom());
                    writer.WriteShort(range.FirstColumn());
                    writer.WriteShort(range.LastColumn());
                    writer.WriteShort(this.int_0);
                    writer.WriteInt32(this.showButton ? 0 : 1);
                    this.criteria.WriteRecord(writer);
                    writer.FinishRecord();
                    return;
                }
                writer.WriteRecordHeader(BiffRecordWriter.RecordType2.AutoFilter);
                writer.WriteShort(this.int_0);
                this.criteria.WriteRecord(writer);
                writer.FinishRecord();
            }
        }
    }
}
