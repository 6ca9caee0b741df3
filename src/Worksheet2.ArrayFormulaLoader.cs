using System;
using SpreadsheetGear;

internal partial class Worksheet2
{
    internal partial class ArrayFormulaLoader
    {
        public IFilters Filters
        {
            get
            {
                this.worksheet.BeginAccess();
                return this.filterColumns;
            }
        }

        /// <summary>
        /// Applies the criteria of every column again, for example after the cell values changed.
        /// </summary>
        public void ApplyFilter()
        {
            this.worksheet.BeginAccess();
            this.ShowRows();
            this.worksheet.IsRecalcPending = false;
            this.filterColumns.ApplyAll();
            this.worksheet.RefreshAutoFilterState();
            this.method_12();
        }

        /// <summary>
        /// Removes the criteria of every column and shows all rows of the filter range.
        /// </summary>
        public void ShowAllData()
        {
            this.worksheet.BeginAccess();
            this.filterColumns.ResetAll();
            this.worksheet.RefreshAutoFilterState();
            this.method_12();
        }

        /// <summary>
        /// Sets the criteria of one column, field being the offset from the first column of the
        /// filter range, and filters the rows again.
        /// </summary>
        internal void ApplyFilter(int field, object criteria1, AutoFilterOperator filterOperator, object criteria2, bool visibleDropDown)
        {
            if (field < 0 || field >= this.filterColumns.Count)
            {
                throw new ArgumentOutOfRangeException("field", "The field must lie within the AutoFilter range.");
            }
            FilterColumn column = this.filterColumns[field];
            column.SetCriteria(column.CreateCriteria(criteria1, filterOperator, criteria2));
            column.SetShowButton(visibleDropDown);
            this.ShowRows();
            this.worksheet.IsRecalcPending = false;
            this.filterColumns.ApplyAll();
            this.worksheet.RefreshAutoFilterState();
        }

        /// <summary>
        /// Brings the drop-down buttons in line with the columns.
        /// </summary>
        internal void Commit()
        {
            int row = this.filterRange.Top();
            for (int i = 0; i < this.filterColumns.Count; i++)
            {
                this.filterColumns[i].UpdateButton(row, this.filterRange.FirstColumn() + i);
            }
        }

        /// <summary>
        /// The filter column at a column of the sheet, or null outside the filter range.
        /// </summary>
        internal FilterColumn GetColumn(int column)
        {
            if (!this.filterRange.ContainsColumn(column))
            {
                return null;
            }
            return this.filterColumns[column - this.filterRange.FirstColumn()];
        }

        internal CellArea GetRange()
        {
            return new CellArea(this.worksheet, this.filterRange);
        }

        internal bool HasActiveFilters()
        {
            for (int i = 0; i < this.filterColumns.Count; i++)
            {
                if (this.filterColumns[i].On)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Makes the sheet's hidden _FilterDatabase name refer to the filter range and asks for the
        /// drop-down buttons.
        /// </summary>
        internal void Initialize()
        {
            string name = this.worksheet.GetFormatter().FilterDatabaseName;
            string refersTo = "=" + this.GetRange().GetAddress(true, true, ReferenceStyle.A1, true, null);
            IName reference = this.worksheet.Names[name];
            if (reference == null)
            {
                reference = this.worksheet.Names.Add(name, refersTo, ReferenceStyle.A1);
            }
            else
            {
                reference.RefersTo = refersTo;
            }
            ((FormulaNodes.CellReference3)reference).SetHidden(true);
            this.worksheet.SetFlag1();
        }

        internal bool Intersects(int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            return this.filterRange.Overlaps(firstRow, firstColumn, lastRow, lastColumn);
        }

        /// <summary>
        /// Whether the range names this filter: it lies inside the filter range and starts at its
        /// first column, so field offsets count from the same column.
        /// </summary>
        internal bool MatchesRange(CellRange range)
        {
            return this.filterRange.ContainsRange(range) && range.FirstColumn() == this.filterRange.FirstColumn();
        }

        internal bool Overlaps(CellArea area)
        {
            for (int i = 0; i < area.GetAreaCount(); i++)
            {
                if (this.filterRange.OverlapsRange(area.GetArea(i)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the filter off the sheet: with restore the filtered rows are shown again. The
        /// drop-down buttons are removed.
        /// </summary>
        internal void Remove(bool restore)
        {
            if (restore)
            {
                this.ShowRows();
            }
            this.method_27();
        }

        /// <summary>
        /// Writes the AUTOFILTERINFO record and the records of the filtered columns.
        /// </summary>
        internal void WriteFilter(BiffRecordWriter writer)
        {
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.AutoFilterInfo);
            writer.WriteShort(this.filterColumns.Count);
            writer.FinishRecord();
            for (int i = 0; i < this.filterColumns.Count; i++)
            {
                this.filterColumns[i].WriteRecord(writer);
            }
        }

        /// <summary>
        /// Tells the sheet that the filter changed: the buttons are brought up to date later and
        /// the filter range is redrawn.
        /// </summary>
        internal void method_12()
        {
            this.worksheet.SetFlag1();
            this.GetRange().CommitChange(CalcRequest.Visibility);
        }

        /// <summary>
        /// The filter range as a range object.
        /// </summary>
        internal IRange method_14()
        {
            return this.GetRange();
        }

        /// <summary>
        /// Called after cells of the area were cleared, which also removes the shapes in them: the
        /// buttons are made again.
        /// </summary>
        internal void method_22(CellArea area)
        {
            if (this.Overlaps(area))
            {
                for (int i = 0; i < this.filterColumns.Count; i++)
                {
                    this.filterColumns[i].ForgetDeletedButton();
                }
                this.worksheet.SetFlag1();
            }
        }

        /// <summary>
        /// Removes the drop-down buttons of the filter.
        /// </summary>
        internal void method_27()
        {
            for (int i = 0; i < this.filterColumns.Count; i++)
            {
                this.filterColumns[i].DeleteButton();
            }
        }

        /// <summary>
        /// Whether the row passes the criteria of every column but the given sheet column; these
        /// are the rows whose values the column's drop-down lists. The criteria are judged with
        /// the bounds worked out when they were last applied.
        /// </summary>
        internal bool method_28(int row, int column)
        {
            for (int i = 0; i < this.filterColumns.Count; i++)
            {
                FilterColumn filter = this.filterColumns[i];
                if (filter.GetSheetColumn() != column && filter.On)
                {
                    if (!filter.MatchesRow(row))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads an AUTOFILTER record: the simple criteria of one column.
        /// </summary>
        internal void method_31(BiffRecordWriter reader)
        {
            int index = reader.ReadUInt16();
            if (index >= this.filterColumns.Count)
            {
                return;
            }
            FilterColumn column = this.filterColumns[index];
            int flags = reader.ReadUInt16();
            if ((flags & 0x10) != 0)
            {
                FilterColumn.TopItemModel model = new FilterColumn.TopItemModel(column);
                model.ReadRecord(reader, flags);
                column.SetCriteria(model);
                return;
            }
            FilterColumn.CustomFilterModel custom = new FilterColumn.CustomFilterModel(column);
            if (custom.ReadRecord(reader, flags))
            {
                column.SetCriteria(custom);
            }
        }

        /// <summary>
        /// Reads an AUTOFILTER12 record: a color or dynamic filter of one column.
        /// </summary>
        internal void method_32(BiffRecordWriter reader)
        {
            // The frt header: record type, flags and the filter range.
            reader.SkipBytes(12);
            int index = reader.ReadUInt16();
            if (index >= this.filterColumns.Count)
            {
                return;
            }
            FilterColumn column = this.filterColumns[index];
            bool hideArrow = (reader.ReadInt32() & 1) != 0;
            int filterType = reader.ReadInt32();
            int dynamicType = reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadInt32();
            // Flags, an unused field, the list id and the view guid.
            reader.SkipBytes(26);
            column.SetShowButton(!hideArrow);
            if (filterType == 1 || filterType == 2)
            {
                FilterColumn.CellColorFilter filter = new FilterColumn.CellColorFilter(column);
                filter.LoadFromFormat(reader, filterType == 2);
                column.SetCriteria(filter);
            }
            else if (dynamicType != 0)
            {
                DynamicFilterCriteria criteria = FromDynamicType(dynamicType);
                if (criteria != default(DynamicFilterCriteria))
                {
                    column.SetCriteria(new FilterColumn.DynamicFilter(column, criteria));
                }
            }
        }

        /// <summary>
        /// Writes the autoFilter element of the sheet part.
        /// </summary>
        internal void method_33(ElementWriter2 writer)
        {
            writer.WriteStartElement("autoFilter");
            writer.WriteReferenceAttribute("ref", ref this.filterRange);
            for (int i = 0; i < this.filterColumns.Count; i++)
            {
                this.filterColumns[i].WriteXml(writer);
            }
            writer.CloseElement();
        }

        /// <summary>
        /// Reads a filterColumn element of the sheet part.
        /// </summary>
        internal void method_34(ElementReader reader)
        {
            ColumnFilterReader attributes = new ColumnFilterReader();
            attributes.Reader = reader;
            attributes.ColumnId = -1;
            attributes.ShowButton = true;
            reader.ReadAttributes(attributes.ReadAttributes);
            if (attributes.ColumnId < 0 || attributes.ColumnId >= this.filterColumns.Count)
            {
                reader.SkipElement();
                return;
            }
            FilterColumn column = this.filterColumns[attributes.ColumnId];
            column.SetShowButton(attributes.ShowButton && !attributes.HiddenButton);
            column.ReadCriteria(reader);
        }

        /// <summary>
        /// Unhides the rows of the filter range below its header row.
        /// </summary>
        internal void ShowRows()
        {
            for (int row = this.filterRange.Top() + 1; row <= this.filterRange.Bottom(); row++)
            {
                RowFlags flags = this.worksheet.GetRowFlags(row);
                if ((flags & RowFlags.Hidden) != 0)
                {
                    this.worksheet.SetRowFlags(row, flags & ~RowFlags.Hidden);
                }
            }
        }

        /// <summary>
        /// The dynamic filter type of an AUTOFILTER12 record for the criteria.
        /// </summary>
        internal static int smethod_2(DynamicFilterCriteria criteria)
        {
            switch (criteria)
            {
                case DynamicFilterCriteria.AboveAverage:
                    return 1;
                case DynamicFilterCriteria.BelowAverage:
                    return 2;
                case DynamicFilterCriteria.Tomorrow:
                    return 8;
                case DynamicFilterCriteria.Today:
                    return 9;
                case DynamicFilterCriteria.Yesterday:
                    return 10;
                case DynamicFilterCriteria.NextWeek:
                    return 11;
                case DynamicFilterCriteria.ThisWeek:
                    return 12;
                case DynamicFilterCriteria.LastWeek:
                    return 13;
                case DynamicFilterCriteria.NextMonth:
                    return 14;
                case DynamicFilterCriteria.ThisMonth:
                    return 15;
                case DynamicFilterCriteria.LastMonth:
                    return 16;
                case DynamicFilterCriteria.NextQuarter:
                    return 17;
                case DynamicFilterCriteria.ThisQuarter:
                    return 18;
                case DynamicFilterCriteria.LastQuarter:
                    return 19;
                case DynamicFilterCriteria.NextYear:
                    return 20;
                case DynamicFilterCriteria.ThisYear:
                    return 21;
                case DynamicFilterCriteria.LastYear:
                    return 22;
                case DynamicFilterCriteria.YearToDate:
                    return 23;
            }
            if (criteria >= DynamicFilterCriteria.AllDatesInPeriodQuarter1 && criteria <= DynamicFilterCriteria.AllDatesInPeriodDecember)
            {
                // The quarters and then the months follow each other from 24 on, as in the enum.
                return 24 + (criteria - DynamicFilterCriteria.AllDatesInPeriodQuarter1);
            }
            return 0;
        }

        private static DynamicFilterCriteria FromDynamicType(int type)
        {
            foreach (DynamicFilterCriteria criteria in Enum.GetValues(typeof(DynamicFilterCriteria)))
            {
                if (smethod_2(criteria) == type)
                {
                    return criteria;
                }
            }
            return default(DynamicFilterCriteria);
        }
    }
}
