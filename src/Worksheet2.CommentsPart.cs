using System.Collections.Generic;
using System.Globalization;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal partial class Worksheet2
{
	/// <summary>
	/// The comments of a worksheet in an Open XML package: the comments part (authors and the
	/// text of each comment by cell) and the legacy drawing part that shows them as notes.
	/// </summary>
	internal static class CommentsPart
	{
		/// <summary>
		/// Only comment shapes that carry a note are kept, in shape order; that order also sets the
		/// shape ids in the VML part. A sheet without shapes gives an empty list.
		/// </summary>
		private const string CommentsRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments";

		private const string CommentsContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.comments+xml";

		private const string VmlRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/vmlDrawing";

		private const string VmlContentType = "application/vnd.openxmlformats-officedocument.vmlDrawing";

		private const string VmlNamespace = "urn:schemas-microsoft-com:vml";

		private const string OfficeNamespace = "urn:schemas-microsoft-com:office:office";

		private const string ExcelNamespace = "urn:schemas-microsoft-com:office:excel";

		private static List<ShapeNote> GetNotes(Worksheet2 sheet)
		{
			List<ShapeNote> notes = new List<ShapeNote>();
			if (sheet.shapes != null)
			{
				for (int i = 0; i < sheet.shapes.Count; i++)
				{
					DrawingTypes.ShapeImpl shape = sheet.shapes.GetAt(i);
					if (shape.Type == ShapeType.Comment && shape.Note != null)
					{
						notes.Add(shape.Note);
					}
				}
			}
			return notes;
		}

		/// <summary>
		/// The legacyDrawing element of a sheet with comments, with the comments and legacy
		/// drawing parts related to the sheet.
		/// </summary>
		internal static void Write(Worksheet2 sheet, ElementWriter2 writer)
		{
			List<ShapeNote> notes = GetNotes(sheet);
			// A sheet without notes writes neither part nor a legacyDrawing element.
			if (notes.Count == 0)
			{
				return;
			}
			// Both parts are numbered from the sheet position, so the first sheet writes
			// comments1.xml and vmlDrawing1.vml.
			string number = (sheet.Index + 1).ToString(CultureInfo.InvariantCulture);
			writer.AddPart(NameScope.WorkbookFolder + "comments" + number + ".xml", CommentsRelationshipType, CommentsContentType, writer.NextRelationshipId(), part => WriteComments(part, notes));
			// The legacyDrawing r:id and the VML part's relationship share this one id; the
			// comments part took its own id just before.
			string id = writer.NextRelationshipId();
			writer.WriteStartElement("legacyDrawing");
			writer.Writer().WriteAttributeString("r", "id", null, id);
			writer.CloseElement();
			writer.AddPart(NameScope.WorkbookFolder + "drawings/vmlDrawing" + number + ".vml", VmlRelationshipType, VmlContentType, id, part => WriteVml(part, notes, sheet.Index + 1));
		}

		private static void WriteComments(ElementWriter2 writer, List<ShapeNote> notes)
		{
			System.Xml.XmlWriter xml = writer.Writer();
			// Each author is listed once, in order of first use; a comment's authorId is that
			// author's place in this list.
			List<string> authors = new List<string>();
			foreach (ShapeNote note in notes)
			{
				if (!authors.Contains(note.Author))
				{
					authors.Add(note.Author);
				}
			}
			xml.WriteStartElement("comments", NameScope.SpreadsheetMlNamespaceFive);
			xml.WriteStartElement("authors");
			foreach (string author in authors)
			{
				xml.WriteElementString("author", author);
			}
			xml.WriteEndElement();
			xml.WriteStartElement("commentList");
			foreach (ShapeNote note in notes)
			{
				xml.WriteStartElement("comment");
				// The note keeps its cell with the names swapped: GetColumn gives the row.
				xml.WriteAttributeString("ref", CellName(note.GetColumn(), note.GetRow()));
				xml.WriteAttributeString("authorId", authors.IndexOf(note.Author).ToString(CultureInfo.InvariantCulture));
				xml.WriteStartElement("text");
				xml.WriteStartElement("t");
				// Keeps leading and trailing spaces and line breaks of the text when it is read
				// back.
				xml.WriteAttributeString("xml", "space", null, "preserve");
				xml.WriteString(((IComment)note).Shape.TextFrame.Characters.Text);
				xml.WriteEndElement();
				xml.WriteEndElement();
				xml.WriteEndElement();
			}
			xml.WriteEndElement();
			xml.WriteEndElement();
		}

		/// <summary>
		/// One hidden note shape a comment, anchored beside its cell.
		/// </summary>
		private static void WriteVml(ElementWriter2 writer, List<ShapeNote> notes, int drawingId)
		{
			System.Xml.XmlWriter xml = writer.Writer();
			xml.WriteStartElement("xml");
			xml.WriteAttributeString("xmlns", "v", null, VmlNamespace);
			xml.WriteAttributeString("xmlns", "o", null, OfficeNamespace);
			xml.WriteAttributeString("xmlns", "x", null, ExcelNamespace);
			xml.WriteStartElement("o", "shapelayout", OfficeNamespace);
			xml.WriteAttributeString("v", "ext", VmlNamespace, "edit");
			xml.WriteStartElement("o", "idmap", OfficeNamespace);
			xml.WriteAttributeString("v", "ext", VmlNamespace, "edit");
			// The idmap data and the shape ids below come from the same drawing number.
			xml.WriteAttributeString("data", drawingId.ToString(CultureInfo.InvariantCulture));
			xml.WriteEndElement();
			xml.WriteEndElement();
			xml.WriteStartElement("v", "shapetype", VmlNamespace);
			// Declared once and referenced by every shape as "#_x0000_t202"; the two strings must
			// match.
			xml.WriteAttributeString("id", "_x0000_t202");
			xml.WriteAttributeString("coordsize", "21600,21600");
			xml.WriteAttributeString("o", "spt", OfficeNamespace, "202");
			xml.WriteAttributeString("path", "m,l,21600r21600,l21600,xe");
			xml.WriteEndElement();
			for (int i = 0; i < notes.Count; i++)
			{
				ShapeNote note = notes[i];
				// Same swap as the ref attribute, so these hold the cell's real zero-based row and
				// column.
				int row = note.GetColumn();
				int column = note.GetRow();
				xml.WriteStartElement("v", "shape", VmlNamespace);
				// Each drawing gets its own block of 1024 shape ids: the third note of drawing 2
				// is _x0000_s2051.
				xml.WriteAttributeString("id", "_x0000_s" + (drawingId * 1024 + i + 1).ToString(CultureInfo.InvariantCulture));
				xml.WriteAttributeString("type", "#_x0000_t202");
				// Hidden unless the note is shown; the Visible element below must agree with this
				// style.
				xml.WriteAttributeString("style", note.Visible ? "position:absolute" : "position:absolute;visibility:hidden");
				xml.WriteAttributeString("fillcolor", "#ffffe1");
				xml.WriteStartElement("v", "textbox", VmlNamespace);
				xml.WriteEndElement();
				xml.WriteStartElement("x", "ClientData", ExcelNamespace);
				xml.WriteAttributeString("ObjectType", "Note");
				// Left column and offset, top row and offset, right column and offset, bottom row
				// and offset. A note at zero-based row 4, column 2 (C5) gives "3, 15, 4, 10, 5,
				// 15, 8, 4": a box two columns wide and four rows high, starting one column right
				// of its cell.
				xml.WriteElementString("x", "Anchor", ExcelNamespace, string.Format(CultureInfo.InvariantCulture, "{0}, 15, {1}, 10, {2}, 15, {3}, 4", column + 1, row, column + 3, row + 4));
				xml.WriteElementString("x", "AutoFill", ExcelNamespace, "False");
				xml.WriteElementString("x", "Row", ExcelNamespace, row.ToString(CultureInfo.InvariantCulture));
				xml.WriteElementString("x", "Column", ExcelNamespace, column.ToString(CultureInfo.InvariantCulture));
				if (note.Visible)
				{
					xml.WriteElementString("x", "Visible", ExcelNamespace, "");
				}
				xml.WriteEndElement();
				xml.WriteEndElement();
			}
			xml.WriteEndElement();
		}

		/// <summary>
		/// Columns become letters with no zero digit: 0 gives A, 25 Z, 26 AA, 701 ZZ. Rows count
		/// from 1, so (4, 2) gives C5.
		/// </summary>
		private static string CellName(int row, int column)
		{
			string letters = "";
			for (int n = column + 1; n > 0; n = (n - 1) / 26)
			{
				letters = (char)('A' + (n - 1) % 26) + letters;
			}
			return letters + (row + 1).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The comments of the comments part related to the sheet the reader stands on, added to
		/// their cells with their authors.
		/// </summary>
		internal static void Read(Worksheet2 sheet, ElementReader sheetReader)
		{
			// With object reading off, comments are not read at all.
			if (!sheet.workbookSet.ReadObjects)
			{
				return;
			}
			ElementReader reader = sheetReader.OpenRelatedPartByType(CommentsRelationshipType);
			if (reader == null)
			{
				return;
			}
			using (reader)
			{
				// Filled from the authors element before commentList uses it, since both are read
				// in document order; an authorId with no author read yet falls outside the list.
				List<string> authors = new List<string>();
				reader.ReadRootElement("comments", NameScope.SpreadsheetMlNamespaceFive, delegate
				{
					if (reader.GetLocalName() == "authors")
					{
						reader.ReadChildren(delegate { authors.Add(reader.ReadElementText()); });
					}
					else if (reader.GetLocalName() == "commentList")
					{
						reader.ReadChildren(delegate { ReadComment(sheet, reader, authors); });
					}
					else
					{
						reader.SkipElement();
					}
				});
			}
		}

		private static void ReadComment(Worksheet2 sheet, ElementReader reader, List<string> authors)
		{
			string reference = reader.GetReader().GetAttribute("ref");
			int authorId;
			// A missing or unreadable authorId leaves 0, the first author.
			int.TryParse(reader.GetReader().GetAttribute("authorId"), NumberStyles.Integer, CultureInfo.InvariantCulture, out authorId);
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			// The children are read before the ref check, so the whole comment element is consumed
			// even when it is dropped.
			reader.ReadChildren(delegate
			{
				if (reader.GetLocalName() == "text")
				{
					ReadText(reader, text);
				}
				else
				{
					reader.SkipElement();
				}
			});
			// A comment without a cell is reported and dropped.
			if (reference == null)
			{
				reader.ReportError();
				return;
			}
			ShapeNote note = (ShapeNote)((IWorksheet)sheet).Cells[reference].AddComment(text.ToString());
			// An out-of-range id keeps the author AddComment gave the note.
			if (authorId >= 0 && authorId < authors.Count)
			{
				note.Author = authors[authorId];
			}
		}

		/// <summary>
		/// The text of the t elements, alone or in runs.
		/// </summary>
		private static void ReadText(ElementReader reader, System.Text.StringBuilder text)
		{
			reader.ReadChildren(delegate
			{
				// Run text is appended in order without its formatting; run properties and any
				// other elements are skipped.
				switch (reader.GetLocalName())
				{
					case "t":
						text.Append(reader.ReadElementText());
						break;
					case "r":
						ReadText(reader, text);
						break;
					default:
						reader.SkipElement();
						break;
				}
			});
		}
	}
}
