/*
 * Converts bytes to Base64 text and back with the framework encoder, then swaps the three
 * non-alphanumeric Base64 characters for the substitutes held in the static fields. Encode and
 * Decode apply the swap in opposite directions, so both ends must use the same field values.
 * ToDefault and FromDefault only swap characters in existing text, and return false without
 * touching it when no substitute differs from the standard character.
 */
using System;

namespace LicencingComponent.Protocol
{
	public class Base64
	{
		/// <summary>
		/// Shared mutable static: changing it at run time alters every later Encode, Decode,
		/// ToDefault and FromDefault call in the process.
		/// </summary>
		public static char CHAR_63 = '*'; // '+'
		public static char CHAR_64 = '-'; // '/'
		public static char CHAR_PAD = '('; // '='

		public static int Encode(byte[] inData, int dataLength, ref string outCode)
		{
			outCode = System.Convert.ToBase64String(inData);

			if (CHAR_63 != '+')
			{
				outCode = outCode.Replace('+', CHAR_63);
			}
			if (CHAR_64 != '/')
			{
				outCode = outCode.Replace('/', CHAR_64);
			}
			if (CHAR_PAD != '=')
			{
				outCode = outCode.Replace('=', CHAR_PAD);
			}

			return outCode.Length;
		}

		public static int Decode(string inCode, int codeLength, ref byte[] outData)
		{
			if (CHAR_63 != '+')
			{
				inCode = inCode.Replace(CHAR_63, '+');
			}
			if (CHAR_64 != '/')
			{
				inCode = inCode.Replace(CHAR_64, '/');
			}
			if (CHAR_PAD != '=')
			{
				inCode = inCode.Replace(CHAR_PAD, '=');
			}

			byte[] decBytes = System.Convert.FromBase64String(inCode);
			outData = decBytes;
			return decBytes.Length;
		}

		public static bool ToDefault(ref string inoutCode)
		{
			if (CHAR_63 != '+' || CHAR_64 != '/' || CHAR_PAD != '=')
			{
				if (CHAR_63 != '+')
				{
					inoutCode = inoutCode.Replace(CHAR_63, '+');
				}
				if (CHAR_64 != '/')
				{
					inoutCode = inoutCode.Replace(CHAR_64, '/');
				}
				if (CHAR_PAD != '=')
				{
					inoutCode = inoutCode.Replace(CHAR_PAD, '=');
				}
				return true;
			}
			return false;
		}

		public static bool FromDefault(ref string inoutCode)
		{
			if (CHAR_63 != '+' || CHAR_64 != '/' || CHAR_PAD != '=')
			{
				if (CHAR_63 != '+')
				{
					inoutCode = inoutCode.Replace('+', CHAR_63);
				}
				if (CHAR_64 != '/')
				{
					inoutCode = inoutCode.Replace('/', CHAR_64);
				}
				if (CHAR_PAD != '=')
				{
					inoutCode = inoutCode.Replace('=', CHAR_PAD);
				}
				return true;
			}
			return false;
		}

		public static int GetDataLength(int codeLength)
		{
			// Removes one character in four, e.g. 8 gives 8 - 2 = 6, which is the byte count when
			// the text has no padding.
			return codeLength - (codeLength / 4);
		}

		public static int GetCodeLength(int dataLength)
		{
			// Example with 4 data bytes: one full group of 3, and the remainder makes n = 1, so 1
			// + 1 + 4 = 6; rounding up to a multiple of four gives 8, the padded Base64 length.
			int val = dataLength / 3;
			int n = (((dataLength - val * 3) == 0) ? 0 : 1);
			val = val + n + dataLength;
			int modulo = val % 4;
			if (modulo != 0)
			{
				val += 4 - modulo;
			}
			return val;
		}
	}
}
