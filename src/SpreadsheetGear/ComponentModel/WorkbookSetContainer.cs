/*
 * Stores a workbook set as a byte array or Base64 string made of tagged records, each a
 * little-endian Int32 token, an Int32 payload length in bytes, then the payload. SaveToMemory
 * writes a Flags record, then for each workbook a Workbook record holding its saved file bytes
 * followed by a WorkbookName record with its full name, and closes with an End record.
 * ReadFromMemory walks the same records, opening each Workbook payload into the held set and
 * giving the next name record to the workbook just opened, so a name must follow its workbook. The
 * byte-array constructor makes a new set before reading.
 */
using System;
using System.Text;
using System.IO;

namespace SpreadsheetGear.ComponentModel
{
	internal class WorkbookSetContainer : IDisposable
	{
		IWorkbookSet _workbookSet;

		internal WorkbookSetContainer(IWorkbookSet workbookSet)
		{
			_workbookSet = workbookSet;
		}

		internal WorkbookSetContainer(byte[] data)
		{
			_workbookSet = Factory.GetWorkbookSet();
			ReadFromMemory(data);
		}

		internal IWorkbookSet WorkbookSet
		{
			get { return _workbookSet; }
			set { _workbookSet = value; }
		}

		/// <summary>
		/// Disposes the held set and clears the field, so a second call does nothing.
		/// </summary>
		void IDisposable.Dispose()
		{
			if (_workbookSet != null)
			{
				_workbookSet.Dispose();
				_workbookSet = null;
			}
		}

		private enum Flags
		{
			None = 0x00,
		}

		private enum Token
		{
			Flags,
			Workbook,
			WorkbookName,
			End
		}

		internal void ReadFromMemory(byte[] data)
		{
			Stream stream = ChunkReader.Create(new MemoryStream(data), false, -1L, data.Length);
			IWorkbook workbook = null;
			StringBuilder sb = new StringBuilder();

			while (true)
			{
				// Every record header is read before the switch, so the End record still needs its
				// zero length.
				Token token = (Token)ReadInt32(stream);
				int count = ReadInt32(stream);
				switch (token)
				{
					case Token.Flags:
						ReadInt32(stream);
						break;

					case Token.Workbook:
						workbook = _workbookSet.Workbooks.OpenFromMemory(ReadBytes(stream, count));
						break;

					case Token.WorkbookName:
						sb.Length = 0;
						// The length counts bytes, two per character, so a name of five characters
						// has length 10 and runs this loop five times.
						for (; count != 0; count -= 2)
							sb.Append(ReadChar(stream));
						((Workbook2)workbook).method_30().Path = sb.ToString();
						break;

					case Token.End:
						return;

					// Unknown tokens are skipped by reading their payload length, which keeps the
					// reader aligned on the next header.
					default:
						ReadBytes(stream, count);
						break;
				}
			}
		}

		internal void ReadFromBase64String(string base64)
		{
			ReadFromMemory(Convert.FromBase64String(base64));
		}

		internal byte[] SaveToMemory()
		{
			ChunkStream2 ms = new ChunkStream2( );
			Stream stream = StreamWrapper.Create( ms );
			WriteInt32( stream, (int)Token.Flags );
			WriteInt32( stream, 4 );
			WriteInt32( stream, (int)Flags.None );
			for( int i = 0; i < _workbookSet.Workbooks.Count; i++ )
			{
				Workbook2 workbook = (Workbook2)_workbookSet.Workbooks[i];
				ChunkStream2 wbDataStream = new ChunkStream2( );
				// When the workbook has an encryption key, it is swapped for Positions.DefaultKey
				// just for this save; the finally block restores it together with the link state
				// captured here, even if the save throws.
				RecordSource oldCalcEngine = workbook.encryptionKey;
				bool truncateChecksLastSetValue = workbook.HasPendingLinkState();
				if( RecordSource.NotEquals( oldCalcEngine, null ) )
					workbook.encryptionKey = Positions.DefaultKey;
				try
				{
					workbook.SaveToStream( wbDataStream, workbook.fileFormat );
				}
				finally
				{
					// No matter what, we must restore the workbook's original state.
					workbook.RestoreLinkState(oldCalcEngine, truncateChecksLastSetValue);
				}
				WriteInt32( stream, (int)Token.Workbook );
				WriteInt32( stream, (int)wbDataStream.Length );
				wbDataStream.WriteContentsTo( stream, true );
				WriteInt32( stream, (int)Token.WorkbookName );
				string fullName = workbook.FullName;
				// Byte length, not character count, to match the read loop at two bytes per
				// character.
				WriteInt32( stream, fullName.Length * 2 );
				for( int j = 0; j < fullName.Length; j++ )
				{
					WriteChar( stream, fullName[ j ] );
				}
			}
			WriteInt32( stream, (int)Token.End );
			WriteInt32( stream, 0 );
			stream.Close( );
			return ms.ToArray( );
		}

		internal string SaveToBase64String()
		{
			return Convert.ToBase64String(SaveToMemory());
		}

		private static byte[] ReadBytes(Stream deflateStream, int count)
		{
			byte[] array = new byte[count];
			deflateStream.Read( array, 0, count );
			return array;
		}

		private static char ReadChar( Stream stream )
		{
			int num = stream.ReadByte( );
			int num2 = stream.ReadByte( );
			return( char )( num | ( num2 << 8 ) );
		}

		private static int ReadInt32( Stream stream )
		{
			int num = stream.ReadByte( );
			int num2 = stream.ReadByte( );
			int num3 = stream.ReadByte( );
			int num4 = stream.ReadByte( );
			// Little-endian: bytes 0x01, 0x02, 0x00, 0x00 give 0x0201, which is 513.
			return (num | (num2 << 8)) | (num3 << 0x10) | (num4 << 0x18);
		}

		private static void WriteBytes( Stream stream, byte[] buffer )
		{
			stream.Write( buffer, 0, buffer.Length );
		}

		private static void WriteChar( Stream stream, char ch )
		{
			stream.WriteByte( ( byte )( ch & 0xff ) );
			stream.WriteByte( ( byte )( ( ch >> 8 ) & 0xff ) );
		}

		private static void WriteInt32( Stream stream, int i )
		{
			stream.WriteByte( ( byte )( i & 0xff ) );
			stream.WriteByte( ( byte )( ( i >> 8 ) & 0xff ) );
			stream.WriteByte( ( byte )( ( i >> 0x10 ) & 0xff ) );
			stream.WriteByte( ( byte )( ( i >> 0x18 ) & 0xff ) );
		}
	}
}
