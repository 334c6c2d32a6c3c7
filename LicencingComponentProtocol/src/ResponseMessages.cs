/*
 * Response messages a server returns, plus a licence file, all written as newline-separated
 * attributes. ResponseMessage carries a status sent as its integer ordinal. Check and register
 * responses add a trial time, where -1 means no trial, and a register response adds a signature, a
 * date and a licence type. LicenceFile extends the register response with the licence key and the
 * online-check flag.
 */
using LicencingComponent.Protocol;

namespace LicencingComponent.Protocol
{
	/// <summary>
	/// Sent as its ordinal, so reordering or inserting members changes the meaning of texts already
	/// exchanged.
	/// </summary>
	public enum ResponseStatus
	{
		RS_OK,
		RS_WRONG_LICENCE_KEY,
		RS_LICENCE_EXPIRED,
		RS_LICENCE_KEY_TAKEN,
		RS_WRONG_CREDENTIALS,
		RS_ACTION_NOT_ALLOWED,
		RS_UNKNOWN_ERROR
	}

	public class ResponseMessage : ProtocolMessage
	{
		protected ResponseStatus _status = ResponseStatus.RS_OK;

		public ResponseMessage(ProtocolMessageType type)
			: base(false, type)
		{
		}

		public ResponseMessage(string str, ProtocolMessageType type)
			: base(false, type)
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

		public ResponseMessage(ResponseStatus status, ProtocolMessageType type)
			: base(false, type)
		{
			_status = status;
		}

		public override void ToString(ref string output)
		{
			// Status always comes before type, e.g. "status=0\ntype=UnregisterResponse".
			MessageParser.WriteAttribute(ref output, "status", (int)_status, false);
			MessageParser.WriteAttribute(ref output, "type", MessageParser.MESSAGE_TYPE_NAMES[(int)_type], _isRequest);
		}

		public override void Parse(string str)
		{
			int statusBuff = 0;
			MessageParser.ReadAttribute(str, "status", ref statusBuff, false);
			// A missing or non-numeric status parses as 0, which is RS_OK; an undeclared number is
			// cast without error and matches no member.
			_status = (ResponseStatus)statusBuff;
		}

		public ResponseStatus GetStatus()
		{
			return _status;
		}

		public void SetStatus(ResponseStatus status)
		{
			_status = status;
		}
	}

	public class CheckLicenceResponseMessage : ResponseMessage
	{
		/// <summary>
		/// -1 marks a response with no trial; IsTrial counts any value from 0 upward as a trial.
		/// </summary>
		protected int _trialTime = -1;

		public CheckLicenceResponseMessage()
			: base(ProtocolMessageType.PMT_CHECK_LIC_RESPONSE)
		{
		}

		public CheckLicenceResponseMessage(ResponseStatus status)
			: base(status, ProtocolMessageType.PMT_CHECK_LIC_RESPONSE)
		{
		}

		public CheckLicenceResponseMessage(string str)
			: base(ProtocolMessageType.PMT_CHECK_LIC_RESPONSE)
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

		public CheckLicenceResponseMessage(int trialTime, ResponseStatus status)
			: base(status, ProtocolMessageType.PMT_CHECK_LIC_RESPONSE)
		{
			_trialTime = trialTime;
		}

		public override void ToString(ref string output)
		{
			// Always written, even as -1, so writing and parsing again keeps the no-trial marker;
			// text without trialtime parses as 0, which IsTrial reports as a trial.
			MessageParser.WriteAttribute(ref output, "trialtime", _trialTime, false);
			base.ToString(ref output);
		}

		public override void Parse(string str)
		{
			MessageParser.ReadAttribute(str, "trialtime", ref _trialTime, false);
			int statusBuff = 0;
			MessageParser.ReadAttribute(str, "status", ref statusBuff, false);
			_status = (ResponseStatus)statusBuff;
		}

		public int GetTrialTime()
		{
			return _trialTime;
		}

		public void SetTrialTime(int trialPeriod)
		{
			_trialTime = trialPeriod;
		}

		public bool IsTrial()
		{
			return (_trialTime >= 0);
		}
	}

	public class RegisterResponseMessage : ResponseMessage
	{
		/// <summary>
		/// Empty by default, so ToString omits signature and date until they are set, and parsing
		/// text that lacks them leaves them empty.
		/// </summary>
		protected string _signature = "";
		protected int _trialTime = -1;
		protected string _date = "";
		protected int _licenceType = -1;

		public RegisterResponseMessage()
			: base(ProtocolMessageType.PMT_REGISTER_RESPONSE)
		{
		}

		public RegisterResponseMessage(ResponseStatus status)
			: base(status, ProtocolMessageType.PMT_REGISTER_RESPONSE)
		{
		}

		public RegisterResponseMessage(string str)
			: base(ProtocolMessageType.PMT_REGISTER_RESPONSE)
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

		public RegisterResponseMessage(string signature, int trialTime, string date, int licenceType, ResponseStatus status)
			: base(status, ProtocolMessageType.PMT_REGISTER_RESPONSE)
		{
			_signature = signature;
			_trialTime = trialTime;
			_date = date;
			_licenceType = licenceType;
		}

		public override void ToString(ref string output)
		{
			// Example output:
			// "trialtime=-1\nsignature=S\ndate=D\nlicencetype=2\nstatus=0\ntype=RegisterResponse".
			MessageParser.WriteAttribute(ref output, "trialtime", _trialTime, false);
			MessageParser.WriteAttribute(ref output, "signature", _signature, false);
			MessageParser.WriteAttribute(ref output, "date", _date, false);
			MessageParser.WriteAttribute(ref output, "licencetype", _licenceType, false);
			base.ToString(ref output);
		}

		public override void Parse(string str)
		{
			MessageParser.ReadAttribute(str, "trialtime", ref _trialTime, false);
			MessageParser.ReadAttribute(str, "signature", ref _signature, false);
			MessageParser.ReadAttribute(str, "date", ref _date, false);
			MessageParser.ReadAttribute(str, "licencetype", ref _licenceType, false);
			int statusBuff = 0;
			MessageParser.ReadAttribute(str, "status", ref statusBuff, false);
			_status = (ResponseStatus)statusBuff;
		}

		public string GetSignature()
		{
			return _signature;
		}

		public void SetSignature(string signature)
		{
			_signature = signature;
		}

		public int GetTrialTime()
		{
			return _trialTime;
		}

		public void SetTrialTime(int trialPeriod)
		{
			_trialTime = trialPeriod;
		}

		public bool IsTrial()
		{
			return (_trialTime >= 0);
		}

		public string GetDate()
		{
			return _date;
		}

		public void SetDate(string date)
		{
			_date = date;
		}

		public int GetLicenceType()
		{
			return _licenceType;
		}

		public void SetLicenceType(int type)
		{
			_licenceType = type;
		}
	}

	public class LicenceFile : RegisterResponseMessage
	{
		protected string _licenceKey = "";
		protected bool _checkLicenceOnline;

		public LicenceFile()
		{
			// The base constructor set the register-response type, so it is overwritten here; the
			// finally block calls Dispose(true) only if the assignment did not complete.
			bool b = false;
			try
			{
				_type = ProtocolMessageType.PMT_LICENCE_FILE;
				b = true;
			}
			finally
			{
				if (!b)
				{
					base.Dispose(true);
				}
			}
		}

		public LicenceFile(ResponseStatus status)
			: base(status)
		{
			bool b = false;
			try
			{
				_type = ProtocolMessageType.PMT_LICENCE_FILE;
				b = true;
			}
			finally
			{
				if (!b)
				{
					base.Dispose(true);
				}
			}
		}

		public LicenceFile(string str)
		{
			bool b = false;
			try
			{
				Parse(str);
				b = true;
			}
			finally
			{
				if (!b)
				{
					base.Dispose(true);
				}
			}
		}

		public LicenceFile(string licenceKey, bool checkOnline, string signature, int trialTime, ResponseStatus status, string date, int licenceType)
			: base(signature, trialTime, date, licenceType, status)
		{
			_licenceKey = licenceKey;
			_checkLicenceOnline = checkOnline;
			bool b = false;
			try
			{
				_type = ProtocolMessageType.PMT_LICENCE_FILE;
				b = true;
			}
			finally
			{
				if (!b)
				{
					base.Dispose(true);
				}
			}
		}

		public override void ToString(ref string output)
		{
			// The licence key and flag come first, followed by the register fields, status and
			// type.
			MessageParser.WriteAttribute(ref output, "licencekey", _licenceKey, false);
			MessageParser.WriteAttribute(ref output, "checkonline", _checkLicenceOnline, false);
			base.ToString(ref output);
		}

		public override void Parse(string str)
		{
			// A missing checkonline reads as false; base.Parse then fills the register fields and
			// the status.
			MessageParser.ReadAttribute(str, "licencekey", ref _licenceKey, false);
			MessageParser.ReadAttribute(str, "checkonline", ref _checkLicenceOnline, false);
			base.Parse(str);
		}

		public string GetLicenceKey()
		{
			return _licenceKey;
		}

		public void SetLicenceKey(string key)
		{
			_licenceKey = key;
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

	public class UnregisterResponseMessage : ResponseMessage
	{
		public UnregisterResponseMessage()
			: base(ProtocolMessageType.PMT_UNREGISTER_RESPONSE)
		{
		}

		public UnregisterResponseMessage(string str)
			: base(ProtocolMessageType.PMT_UNREGISTER_RESPONSE)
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

		public UnregisterResponseMessage(ResponseStatus status)
			: base(status, ProtocolMessageType.PMT_UNREGISTER_RESPONSE)
		{
		}
	}
}
