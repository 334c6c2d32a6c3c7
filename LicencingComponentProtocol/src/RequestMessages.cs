/*
 * Request messages that a client sends and a server handles. Each concrete request writes its
 * fields as '&'-separated text and can be rebuilt from that text. Exec calls the ILicenceServer
 * method for its kind and returns that method's response. Licence key, product, version and host
 * travel in a shared LicenceRequestInfo, and the change-registration and unregister requests add
 * Base64-encoded user credentials.
 */
using System.Text;
using LicencingComponent.Protocol;

namespace LicencingComponent.Protocol
{
	public abstract class RequestMessage : ProtocolMessage
	{
		public RequestMessage(ProtocolMessageType type)
			: base(true, type)
		{
		}

		/// <summary>
		/// Lets a server run any parsed request through Exec without checking its concrete type.
		/// </summary>
		public abstract ResponseMessage Exec(ILicenceServer server);
	}

	public class LicenceRequestInfo
	{
		private string _licenceKey;
		private int _productID = 0;
		private int _versionID = 0;
		private string _hostID;

		public LicenceRequestInfo()
		{
		}

		/// <summary>
		/// Copies field by field, so later changes to rhs do not reach the new instance.
		/// </summary>
		public LicenceRequestInfo(LicenceRequestInfo rhs)
		{
			_licenceKey = rhs._licenceKey;
			_productID = rhs._productID;
			_versionID = rhs._versionID;
			_hostID = rhs._hostID;
		}

		public LicenceRequestInfo(string str)
		{
			Parse(str);
		}

		public LicenceRequestInfo(string licenceKey, int productID, int versionID, string hostID)
		{
			_licenceKey = licenceKey;
			_productID = productID;
			_versionID = versionID;
			_hostID = hostID;
		}

		public void ToString(ref string output)
		{
			// Product and version IDs are always written, even when 0; key and host are skipped
			// when null or empty.
			MessageParser.WriteAttribute(ref output, "licencekey", _licenceKey, true);
			MessageParser.WriteAttribute(ref output, "productid", _productID, true);
			MessageParser.WriteAttribute(ref output, "versionid", _versionID, true);
			MessageParser.WriteAttribute(ref output, "hostid", _hostID, true);
		}

		public void Parse(string str)
		{
			MessageParser.ReadAttribute(str, "licencekey", ref _licenceKey, true);
			// A missing productid or versionid becomes 0; a missing key or host keeps its current
			// value.
			MessageParser.ReadAttribute(str, "productid", ref _productID, true);
			MessageParser.ReadAttribute(str, "versionid", ref _versionID, true);
			MessageParser.ReadAttribute(str, "hostid", ref _hostID, true);
		}

		public string GetLicenceKey()
		{
			return _licenceKey;
		}

		public void SetLicenceKey(string key)
		{
			_licenceKey = key;
		}

		public int GetProductID()
		{
			return _productID;
		}

		public void SetProductID(int id)
		{
			_productID = id;
		}

		public int GetVersionID()
		{
			return _versionID;
		}

		public void SetVersionID(int id)
		{
			_versionID = id;
		}

		public string GetHostID()
		{
			return _hostID;
		}

		public void SetHostID(string id)
		{
			_hostID = id;
		}

		#region Operators

		/// <summary>
		/// Copies rhs's fields into this instance and returns it, so everyone holding this
		/// reference sees the new values.
		/// </summary>
		public LicenceRequestInfo op_Assign(LicenceRequestInfo rhs)
		{
			_licenceKey = rhs._licenceKey;
			_productID = rhs._productID;
			_versionID = rhs._versionID;
			_hostID = rhs._hostID;
			return this;
		}
		#endregion
	}

	#region LicencingRequest
	public abstract class LicencingRequestMessage : RequestMessage
	{
		/// <summary>
		/// Readonly reference: SetLicenceInfo copies into it rather than replacing it, and
		/// GetLicenceInfo returns this live instance, so edits made through it change the message.
		/// </summary>
		protected readonly LicenceRequestInfo _licenceInfo = new LicenceRequestInfo();

		public LicencingRequestMessage(ProtocolMessageType type)
			: base(type)
		{
		}

		/// <summary>
		/// Parse is virtual, so a subclass override runs here; if it throws, Dispose(true) runs and
		/// the exception still propagates.
		/// </summary>
		public LicencingRequestMessage(string str, ProtocolMessageType type)
			: base(type)
		{
			bool success = false;
			try
			{
				Parse(str);
				success = true;
			}
			finally
			{
				if (!success)
				{
					base.Dispose(true);
				}
			}
		}

		public LicencingRequestMessage(LicenceRequestInfo licenceInfo, ProtocolMessageType type)
			: base(type)
		{
			// Copies the caller's object so its later changes do not reach this message.
			_licenceInfo = new LicenceRequestInfo(licenceInfo);
		}

		public override void ToString(ref string output)
		{
			// The type is written last, e.g.
			// "licencekey=K&productid=1&versionid=2&hostid=H&type=CheckLicenceRequest".
			_licenceInfo.ToString(ref output);
			MessageParser.WriteAttribute(ref output, "type", MessageParser.MESSAGE_TYPE_NAMES[(int)_type], _isRequest);
		}

		public override void Parse(string str)
		{
			_licenceInfo.Parse(str);
		}

		public LicenceRequestInfo GetLicenceInfo()
		{
			return _licenceInfo;
		}

		public void SetLicenceInfo(LicenceRequestInfo info)
		{
			_licenceInfo.op_Assign(info);
		}
	}

	public class CheckLicenceRequestMessage : LicencingRequestMessage
	{
		public CheckLicenceRequestMessage()
			: base(ProtocolMessageType.PMT_CHECK_LIC_REQUEST)
		{
		}

		/// <summary>
		/// Parses here after the plain base constructor, so the text is parsed once.
		/// </summary>
		public CheckLicenceRequestMessage(string str)
			: base(ProtocolMessageType.PMT_CHECK_LIC_REQUEST)
		{
			bool success = false;
			try
			{
				Parse(str);
				success = true;
			}
			finally
			{
				if (!success)
				{
					base.Dispose(true);
				}
			}
		}

		public CheckLicenceRequestMessage(LicenceRequestInfo licenceInfo)
			: base(licenceInfo, ProtocolMessageType.PMT_CHECK_LIC_REQUEST)
		{
		}

		public override ResponseMessage Exec(ILicenceServer server)
		{
			return server.CheckLicence(this);
		}
	}
	#endregion

	#region RegisterRequest
	public class RegisterRequestMessage : LicencingRequestMessage
	{
		/// <summary>
		/// True only for objects built without text; parsing text that has no checkonline attribute
		/// sets it to false.
		/// </summary>
		protected bool _checkLicenceOnline = true;

		public RegisterRequestMessage()
			: base(ProtocolMessageType.PMT_REGISTER_REQUEST)
		{
		}

		public RegisterRequestMessage(string str)
			: base(ProtocolMessageType.PMT_REGISTER_REQUEST)
		{
			bool success = false;
			try
			{
				Parse(str);
				success = true;
			}
			finally
			{
				if (!success)
				{
					base.Dispose(true);
				}
			}
		}

		public RegisterRequestMessage(LicenceRequestInfo licenceInfo, bool checkLicenceOnline)
			: base(licenceInfo, ProtocolMessageType.PMT_REGISTER_REQUEST)
		{
			_checkLicenceOnline = checkLicenceOnline;
		}

		public override void ToString(ref string output)
		{
			// Written before the licence fields, giving
			// "checkonline=true&licencekey=...&type=RegisterRequest".
			MessageParser.WriteAttribute(ref output, "checkonline", _checkLicenceOnline, true);
			base.ToString(ref output);
		}

		public override void Parse(string str)
		{
			MessageParser.ReadAttribute(str, "checkonline", ref _checkLicenceOnline, true);
			_licenceInfo.Parse(str);
		}

		public override ResponseMessage Exec(ILicenceServer server)
		{
			return server.RegisterLicence(this);
		}

		public bool GetOnlineLicenceChecking()
		{
			return _checkLicenceOnline;
		}

		public void SetOnlineLicenceChecking(bool checkOnline)
		{
			_checkLicenceOnline = checkOnline;
		}
	}
	#endregion

	#region CredentialRequest
	/// <summary>
	/// Username and password, carried as Base64 of their UTF-16 little-endian bytes with the
	/// substitute characters from Base64, so neither value can contain '&amp;' or a newline.
	/// </summary>
	public class UserCredentials
	{
		private string _username;
		private string _password;

		public UserCredentials()
		{
		}

		public UserCredentials(UserCredentials rhs)
		{
			_username = rhs._username;
			_password = rhs._password;
		}

		public UserCredentials(string str)
		{
			Parse(str);
		}

		public UserCredentials(string username, string password)
		{
			_username = username;
			_password = password;
		}

		public void ToString(ref string output)
		{
			string password = null, username = null;
			// Both fields must be non-null here, since Encoding.GetBytes throws on null. Example:
			// "ab" becomes bytes 61 00 62 00, Base64 "YQBiAA==", written as "YQBiAA((".
			Base64.Encode(Encoding.Unicode.GetBytes(_username), _username.Length*2, ref username);
			Base64.Encode(Encoding.Unicode.GetBytes(_password), _password.Length*2, ref password);
			MessageParser.WriteAttribute(ref output, "username", username, true);
			MessageParser.WriteAttribute(ref output, "password", password, true);
		}

		public void Parse(string str)
		{
			byte[] username = null;
			string usernameCode = null, passwordCode = null;
			MessageParser.ReadAttribute(str, "username", ref usernameCode, true);
			MessageParser.ReadAttribute(str, "password", ref passwordCode, true);

			// Both attributes must be present, because a missing one leaves its code null and the
			// Length access throws; FromBase64String also throws FormatException on text that is
			// not valid Base64 after the swap back.
			Base64.Decode(usernameCode, usernameCode.Length, ref username);
			_username = Encoding.Unicode.GetString(username);

			byte[] password = null;
			Base64.Decode(passwordCode, passwordCode.Length, ref password);
			_password = Encoding.Unicode.GetString(password);
		}

		public string GetUsername()
		{
			return _username;
		}

		public void SetUsername(string username)
		{
			_username = username;
		}

		public string GetPassword()
		{
			return _password;
		}

		public void SetPassword(string password)
		{
			_password = password;
		}

		#region Operators

		public UserCredentials op_Assign(UserCredentials rhs)
		{
			_username = rhs._username;
			_password = rhs._password;
			return this;
		}
		#endregion
	}

	public abstract class CredentialRequestMessage : LicencingRequestMessage
	{
		/// <summary>
		/// Follows the same rules as _licenceInfo: it is set by copying and returned as the live
		/// instance.
		/// </summary>
		protected readonly UserCredentials _userCredentials = new UserCredentials();

		public CredentialRequestMessage(ProtocolMessageType type)
			: base(type)
		{
		}

		public CredentialRequestMessage(string str, ProtocolMessageType type)
			: base(type)
		{
			bool success = false;
			try
			{
				Parse(str);
				success = true;
			}
			finally
			{
				if (!success)
				{
					base.Dispose(true);
				}
			}
		}

		public CredentialRequestMessage(LicenceRequestInfo licenceInfo, UserCredentials userCredentials, ProtocolMessageType type)
			: base(licenceInfo, type)
		{
			_userCredentials = new UserCredentials(userCredentials);
		}

		public override void ToString(ref string output)
		{
			// Output order is username, password, the licence fields, then type.
			_userCredentials.ToString(ref output);
			base.ToString(ref output);
		}

		public override void Parse(string str)
		{
			_userCredentials.Parse(str);
			_licenceInfo.Parse(str);
		}

		public UserCredentials GetUserCredentials()
		{
			return _userCredentials;
		}

		public void SetUserCredentials(UserCredentials credentials)
		{
			_userCredentials.op_Assign(credentials);
		}
	}

	public class ChangeRegistrationRequestMessage : CredentialRequestMessage
	{
		public ChangeRegistrationRequestMessage()
			: base(ProtocolMessageType.PMT_CHANGE_REG_REQUEST)
		{
		}

		public ChangeRegistrationRequestMessage(string str)
			: base(ProtocolMessageType.PMT_CHANGE_REG_REQUEST)
		{
			bool success = false;
			try
			{
				Parse(str);
				success = true;
			}
			finally
			{
				if (!success)
				{
					base.Dispose(true);
				}
			}
		}

		public ChangeRegistrationRequestMessage(LicenceRequestInfo licenceInfo, UserCredentials userCredentials)
			: base(licenceInfo, userCredentials, ProtocolMessageType.PMT_CHANGE_REG_REQUEST)
		{
		}

		public override ResponseMessage Exec(ILicenceServer server)
		{
			return server.ChangeRegistration(this);
		}
	}

	public class UnregisterRequestMessage : CredentialRequestMessage
	{
		public UnregisterRequestMessage()
			: base(ProtocolMessageType.PMT_UNREGISTER_REQUEST)
		{
		}

		public UnregisterRequestMessage(string str)
			: base(ProtocolMessageType.PMT_UNREGISTER_REQUEST)
		{
			bool success = false;
			try
			{
				Parse(str);
				success = true;
			}
			finally
			{
				if (!success)
				{
					base.Dispose(true);
				}
			}
		}

		public UnregisterRequestMessage(LicenceRequestInfo licenceInfo, UserCredentials userCredentials)
			: base(licenceInfo, userCredentials, ProtocolMessageType.PMT_UNREGISTER_REQUEST)
		{
		}

		public override ResponseMessage Exec(ILicenceServer server)
		{
			return server.Unregister(this);
		}
	}
	#endregion
	
}
