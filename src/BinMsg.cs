/*
 * Encode writes the three header bytes, then Write walks the value depth-first: a type byte before
 * each value, and for tables and lists a count followed by every element. Decode checks the header
 * and mirrors this through Read. Decode requires the message to fill the array exactly, so
 * trailing bytes are rejected.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

/// <summary>
/// Binary messages: lists (decoded as ArrayList), tables (decoded as Hashtable), strings, int, bool
/// and null, nested freely. Each value is a type byte and its data
/// (little-endian, strings UTF-8 with a length), after the header "BM" 1.
/// </summary>
public static class BinMsg
{
	/// <summary>
	/// Only these seven type bytes are written, and Read throws on any other.
	/// </summary>
	const byte NULL = 0, FALSE = 1, TRUE = 2, INT = 3, STRING = 7, LIST = 8, TABLE = 9;

	public static byte[] Encode(object data)
	{
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
		writer.Write((byte)'B');
		writer.Write((byte)'M');
		writer.Write((byte)1);
		Write(writer, data);
		writer.Flush();
		return stream.ToArray();
	}

	public static object Decode(byte[] bytes)
	{
		BinaryReader reader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8);
		// The length test short-circuits, so input under three bytes throws FormatException rather
		// than the reader's end-of-stream error. A message cut short later still ends in
		// EndOfStreamException.
		if (bytes.Length < 3 || reader.ReadByte() != 'B' || reader.ReadByte() != 'M' || reader.ReadByte() != 1)
			throw new FormatException("BinMsg: not a binary message");
		object result = Read(reader);
		if (reader.BaseStream.Position != bytes.Length)
			throw new FormatException("BinMsg: data after the message");
		return result;
	}

	static void Write(BinaryWriter writer, object value)
	{
		// bool and int are matched exactly, so long, float or byte values fall through to the
		// ArgumentException.
		if (value == null)
			writer.Write(NULL);
		else if (value is bool)
			writer.Write((bool)value ? TRUE : FALSE);
		else if (value is int)
		{
			writer.Write(INT);
			// Four bytes, little-endian: 5 becomes 03 05 00 00 00, counting the type byte.
			writer.Write((int)value);
		}
		else if (value is string)
		{
			writer.Write(STRING);
			// BinaryWriter puts the UTF-8 byte count first as a 7-bit varint, so "hi" is written
			// as 07 02 68 69.
			writer.Write((string)value);
		}
		else if (value is IDictionary)
		{
			// This test comes before IList, so a type that implements both is written as a table.
			IDictionary table = (IDictionary)value;
			writer.Write(TABLE);
			writer.Write(table.Count);
			foreach (DictionaryEntry entry in table)
			{
				Write(writer, entry.Key);
				Write(writer, entry.Value);
			}
		}
		else if (value is IList)
		{
			IList list = (IList)value;
			writer.Write(LIST);
			writer.Write(list.Count);
			foreach (object item in list)
				Write(writer, item);
		}
		else
			throw new ArgumentException("BinMsg: cannot encode " + value.GetType());
	}

	static object Read(BinaryReader reader)
	{
		byte type = reader.ReadByte();
		switch (type)
		{
		case NULL: return null;
		case FALSE: return false;
		case TRUE: return true;
		case INT: return reader.ReadInt32();
		case STRING: return reader.ReadString();
		case LIST:
		{
			int count = reader.ReadInt32();
			ArrayList list = new ArrayList();
			// A negative count skips the loop and gives an empty list.
			for (int i = 0; i < count; i++)
				list.Add(Read(reader));
			return list;
		}
		case TABLE:
		{
			int count = reader.ReadInt32();
			Hashtable table = new Hashtable();
			for (int i = 0; i < count; i++)
			{
				object key = Read(reader);
				// The indexer lets a repeated key overwrite the earlier value, while a null key
				// makes Hashtable throw.
				table[key] = Read(reader);
			}
			return table;
		}
		}
		throw new FormatException("BinMsg: unknown type " + type);
	}
}
