/*
 * Reads and writes flat "name=value" attribute lists, with '&' between attributes in requests and
 * a newline in responses, and picks the message class for a received text. ParseMessage reads the
 * "type" attribute and passes the whole text to the matching constructor, which pulls out its own
 * fields through ReadAttribute. Message classes build their text by appending one WriteAttribute
 * call per field to a shared output string.
 */
using System;

namespace LicencingComponent.Protocol
{
	public class MessageParser
	{
		/// <summary>
		/// Indexed by the ordinal of ProtocolMessageType, so this order must stay in step with that
		/// enum.
		/// </summary>
		public static string[] MESSAGE_TYPE_NAMES = new string[]
		{
			"RegisterRequest",
			"RegisterResponse",
			"LicenceFile",
			"ChangeRegistrationRequest",
			"CheckLicenceRequest",
			"CheckLicenceResponse",
			"UnregisterRequest",
			"UnregisterResponse"
		};

		/// <summary>
		/// Returns null when the type attribute is missing or names no class for the given
		/// direction; a licence file is only recognised when request is false.
		/// </summary>
		public static ProtocolMessage ParseMessage(string str, bool request)
		{
			string buffer = null;
			ExtractStringValue(str, "type", ref buffer, request);

			if (request)
			{
				if (CompareStrings(buffer, MESSAGE_TYPE_NAMES[(int)ProtocolMessageType.PMT_CHECK_LIC_REQUEST]))
				{
					return new CheckLicenceRequestMessage(str);
				}
				if (CompareStrings(buffer, MESSAGE_TYPE_NAMES[(int)ProtocolMessageType.PMT_REGISTER_REQUEST]))
				{
					return new RegisterRequestMessage(str);
				}
				if (CompareStrings(buffer, MESSAGE_TYPE_NAMES[(int)ProtocolMessageType.PMT_CHANGE_REG_REQUEST]))
				{
					return new ChangeRegistrationRequestMessage(str);
				}
				if (CompareStrings(buffer, MESSAGE_TYPE_NAMES[(int)ProtocolMessageType.PMT_UNREGISTER_REQUEST]))
				{
					return new UnregisterRequestMessage(str);
				}
			}
			else
			{
				if (CompareStrings(buffer, MESSAGE_TYPE_NAMES[(int)ProtocolMessageType.PMT_CHECK_LIC_RESPONSE]))
				{
					return new CheckLicenceResponseMessage(str);
				}
				if (CompareStrings(buffer, MESSAGE_TYPE_NAMES[(int)ProtocolMessageType.PMT_REGISTER_RESPONSE]))
				{
					return new RegisterResponseMessage(str);
				}
				if (CompareStrings(buffer, MESSAGE_TYPE_NAMES[(int)ProtocolMessageType.PMT_UNREGISTER_RESPONSE]))
				{
					return new UnregisterResponseMessage(str);
				}
				if (CompareStrings(buffer, MESSAGE_TYPE_NAMES[(int)ProtocolMessageType.PMT_LICENCE_FILE]))
				{
					return new LicenceFile(str);
				}
			}

			return null;
		}

		public static void ReadAttribute(string textMessage, string attributeName, ref bool value, bool request)
		{
			string valueBuff = null;
			ExtractStringValue(textMessage, attributeName, ref valueBuff, request);
			// Anything but exactly "true", including a missing attribute, sets value to false.
			value = CompareStrings(valueBuff, "true");
		}
		public static void ReadAttribute(string textMessage, string attributeName, ref string value, bool request)
		{
			// Leaves value unchanged when the attribute is missing.
			ExtractStringValue(textMessage, attributeName, ref value, request);
		}
		public static void ReadAttribute(string textMessage, string attributeName, ref int value, bool request)
		{
			string valueBuff = null;
			ExtractStringValue(textMessage, attributeName, ref valueBuff, request);
			// int.TryParse writes 0 to value when the attribute is missing or not a number, so the
			// field's previous value is not kept.
			int.TryParse(valueBuff, out value);
		}

		public static void WriteAttribute(ref string textMessage, string attributeName, bool value, bool request)
		{
			string valueBuff;
			if (value)
			{
				valueBuff = "true";
			}
			else
			{
				valueBuff = "false";
			}

			WriteAttribute(ref textMessage, attributeName, valueBuff, request);
		}

		public static void WriteAttribute(ref string textMessage, string attributeName, string value, bool request)
		{
			// A null or empty value writes nothing, not even the name; the separator goes only
			// between attributes, never first.
			if (!string.IsNullOrEmpty(value))
			{
				if (!string.IsNullOrEmpty(textMessage))
				{
					textMessage += request ? '&' : '\n';
				}
				textMessage += attributeName;
				textMessage += '=';
				textMessage += value;
			}
		}

		public static void WriteAttribute(ref string textMessage, string attributeName, int value, bool request)
		{
			WriteAttribute(ref textMessage, attributeName, value.ToString(), request);
		}

		private static void TrimString(ref string str)
		{
			str = str.Trim();
		}

		/// <summary>
		/// Only the first match bounded on both sides by non-alphanumeric characters counts: in
		/// "licencetype=3\ntype=X", a search for "type" skips index 7, which follows 'e', and takes
		/// the later match, yielding "X".
		/// </summary>
		private static void ExtractStringValue(string textMessage, string attributeName, ref string outValue, bool request)
		{
			int index = textMessage.IndexOf(attributeName, 0);
			if (index != -1)
			{
				while (true)
				{
					// A match that reaches the end of the text leaves no room for a value, so the
					// search stops there.
					if (index + attributeName.Length >= textMessage.Length)
					{
						break;
					}
					if ((index == 0 || !char.IsLetterOrDigit(textMessage, index - 1)) && !char.IsLetterOrDigit(textMessage, attributeName.Length + index))
					{
						index = textMessage.IndexOf('=', index);
						if (index != -1)
						{
							// The value runs from just after the next '=' to the next separator or
							// the end of the text, and is then trimmed.
							int end = textMessage.IndexOf(request ? '&' : '\n', index);
							if (end == -1)
							{
								end = textMessage.Length;
							}
							string buff = textMessage.Substring(index + 1, end - index - 1);
							outValue = buff;
							outValue = buff.Trim();
						}
						break;
					}
					index = textMessage.IndexOf(attributeName, index + 1);
					if (index == -1)
					{
						break;
					}
				}
			}
		}

		private static bool CompareStrings(string str1, string str2)
		{
			return string.Compare(str1, str2) == 0;
		}
	}
}
