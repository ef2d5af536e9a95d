// Stand-in for the DIME part of Microsoft WSE 1.0 (Microsoft.Web.Services.Dime): no package
// registry serves WSE. Reads and writes plain DIME records, one unchunked record per payload.
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Microsoft.Web.Services.Dime
{
	public enum TypeFormatEnum
	{
		Unchanged = 0,
		MediaType = 1,
		AbsoluteUri = 2,
		Unknown = 3,
		None = 4
	}

	public class DimeAttachment
	{
		private string m_strId;
		private string m_strType;
		private TypeFormatEnum m_tfTypeFormat;
		private Stream m_stStream;

		public DimeAttachment(string vstrId, string vstrType, TypeFormatEnum vtfTypeFormat, Stream vstStream)
		{
			m_strId = vstrId;
			m_strType = vstrType;
			m_tfTypeFormat = vtfTypeFormat;
			m_stStream = vstStream;
		}

		public string Id { get { return m_strId; } }
		public string Type { get { return m_strType; } }
		public TypeFormatEnum TypeFormat { get { return m_tfTypeFormat; } }
		public Stream Stream { get { return m_stStream; } }
	}

	public class DimeAttachmentCollection : CollectionBase
	{
		public DimeAttachment this[int vintIndex] { get { return (DimeAttachment) List[vintIndex]; } }

		public int Add(DimeAttachment vobjAttachment)
		{
			return List.Add(vobjAttachment);
		}
	}

	public class DimeRecord
	{
		private const int VERSION = 1;

		private string m_strId;
		private string m_strType;
		private TypeFormatEnum m_tfTypeFormat;
		private Stream m_stBody;
		internal bool m_blnLast;

		public string Id { get { return m_strId; } }
		public string Type { get { return m_strType; } }
		public TypeFormatEnum TypeFormat { get { return m_tfTypeFormat; } }
		public Stream BodyStream { get { return m_stBody; } }

		//--------------------------------
		// Header: version, MB, ME and CF flags; type format; options, id, type and data
		// lengths (big-endian); then each field padded to a multiple of 4 bytes.
		internal static void Write(Stream vstOut, string vstrId, string vstrType, TypeFormatEnum vtfTypeFormat, byte[] varrbytData, bool vblnFirst, bool vblnLast)
		{
			byte[]		arrbytId = Encoding.ASCII.GetBytes(vstrId == null ? string.Empty : vstrId);
			byte[]		arrbytType = Encoding.ASCII.GetBytes(vstrType == null ? string.Empty : vstrType);
			byte[]		arrbytHeader = new byte[12];

			arrbytHeader[0] = (byte) ((VERSION << 3) | (vblnFirst ? 4 : 0) | (vblnLast ? 2 : 0));
			arrbytHeader[1] = (byte) ((int) vtfTypeFormat << 4);
			arrbytHeader[4] = (byte) (arrbytId.Length >> 8);
			arrbytHeader[5] = (byte) arrbytId.Length;
			arrbytHeader[6] = (byte) (arrbytType.Length >> 8);
			arrbytHeader[7] = (byte) arrbytType.Length;
			for (int intByte = 0; intByte < 4; intByte++)
				arrbytHeader[8 + intByte] = (byte) (varrbytData.Length >> (24 - 8 * intByte));

			vstOut.Write(arrbytHeader, 0, arrbytHeader.Length);
			WritePadded(vstOut, arrbytId);
			WritePadded(vstOut, arrbytType);
			WritePadded(vstOut, varrbytData);
		}

		private static void WritePadded(Stream vstOut, byte[] varrbytData)
		{
			vstOut.Write(varrbytData, 0, varrbytData.Length);
			vstOut.Write(new byte[4], 0, (4 - varrbytData.Length % 4) % 4);
		}

		internal static DimeRecord Read(Stream vstIn)
		{
			byte[]		arrbytHeader = ReadPadded(vstIn, 12);
			// A record with the chunk flag set throws here, unlike WSE's DIME reader, which joins
			// chunked records back into one payload; so a message whose parts arrive in chunks
			// cannot be read through this stub.
			if ((arrbytHeader[0] >> 3) != VERSION || (arrbytHeader[0] & 1) != 0)
				throw new InvalidDataException("The stream does not hold a supported DIME record.");

			int			intOptionsLength = (arrbytHeader[2] << 8) | arrbytHeader[3];
			int			intIdLength = (arrbytHeader[4] << 8) | arrbytHeader[5];
			int			intTypeLength = (arrbytHeader[6] << 8) | arrbytHeader[7];
			int			intDataLength = (arrbytHeader[8] << 24) | (arrbytHeader[9] << 16) | (arrbytHeader[10] << 8) | arrbytHeader[11];

			DimeRecord	objRecord = new DimeRecord();
			ReadPadded(vstIn, intOptionsLength);
			objRecord.m_strId = Encoding.ASCII.GetString(ReadPadded(vstIn, intIdLength));
			objRecord.m_strType = Encoding.ASCII.GetString(ReadPadded(vstIn, intTypeLength));
			objRecord.m_tfTypeFormat = (TypeFormatEnum) (arrbytHeader[1] >> 4);
			objRecord.m_stBody = new MemoryStream(ReadPadded(vstIn, intDataLength));
			objRecord.m_blnLast = (arrbytHeader[0] & 2) != 0;
			return objRecord;
		}

		private static byte[] ReadPadded(Stream vstIn, int vintLength)
		{
			byte[]		arrbytData = new byte[vintLength];
			int			intRead = 0;
			while (intRead < vintLength)
			{
				int		intCount = vstIn.Read(arrbytData, intRead, vintLength - intRead);
				if (intCount <= 0)	throw new EndOfStreamException("The DIME record ends early.");
				intRead += intCount;
			}
			for (int intPad = (4 - vintLength % 4) % 4; intPad > 0; intPad--)
				vstIn.ReadByte();
			return arrbytData;
		}
	}

	public class DimeReader
	{
		private Stream m_stIn;
		private bool m_blnDone = false;

		public DimeReader(Stream vstIn)
		{
			m_stIn = vstIn;
		}

		// Gives null once the record flagged as the message's last has been read.
		public DimeRecord ReadRecord()
		{
			if (m_blnDone)	return null;
			DimeRecord		objRecord = DimeRecord.Read(m_stIn);
			m_blnDone = objRecord.m_blnLast;
			return objRecord;
		}
	}
}
