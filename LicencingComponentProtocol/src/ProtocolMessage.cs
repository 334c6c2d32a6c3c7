/*
 * Defines the message type enum and the common base of every message, which stores the direction
 * and the type; the direction picks the separator used when the type attribute is written.
 */
using System;
using System.Runtime.InteropServices;

namespace LicencingComponent.Protocol
{
	public enum ProtocolMessageType
	{
		PMT_REGISTER_REQUEST,
		PMT_REGISTER_RESPONSE,
		PMT_LICENCE_FILE,
		PMT_CHANGE_REG_REQUEST,
		PMT_CHECK_LIC_REQUEST,
		PMT_CHECK_LIC_RESPONSE,
		PMT_UNREGISTER_REQUEST,
		PMT_UNREGISTER_RESPONSE,

		/// <summary>
		/// Count of the types above, not a message type itself.
		/// </summary>
		PMT_NUMBER_OF_TYPES
	}

	public abstract class ProtocolMessage : IDisposable
	{
		protected bool _isRequest;
		protected ProtocolMessageType _type;

		public ProtocolMessage(bool isRequest, ProtocolMessageType type)
		{
			_isRequest = isRequest;
			_type = type;
		}

		public abstract void Parse(string str);

		public virtual void ToString(ref string output)
		{
			MessageParser.WriteAttribute(ref output, "type", MessageParser.MESSAGE_TYPE_NAMES[(int)_type], _isRequest);
		}

		public bool IsRequest()
		{
			return _isRequest;
		}

		public bool IsResponse()
		{
			return !_isRequest;
		}

		/// <summary>
		/// Empty hook that message constructors call when their parsing throws.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.Bool)]bool b)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
	}
}
