/*
 * Runs the audio server as a Windows service. Main hands one instance to ServiceBase.Run. OnStart
 * creates the server only after the licence check passes, and OnStop closes it only if it was
 * created.
 */
using System;
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;
using AudioServer;
using System.Runtime.InteropServices;
using LicencingComponent.Client;
using System.Net.Sockets;

namespace AudioServer
{
	public class AudioServis : System.ServiceProcess.ServiceBase
	{
		private System.ComponentModel.Container components=null;
		private Server server;
        private LicenceClient licencingClient;
		[DllImport("winmm.dll")]
		private static extern long mciSendString(string strCommand,System.Text.StringBuilder strReturn, int iReturnLength, IntPtr hwndCallback);

		public AudioServis()
		{
			this.InitializeComponent();
		}

		static void Main()
		{
			ServiceBase[] ServicesToRun;
			ServicesToRun = new ServiceBase[] { new AudioServis() };
			ServiceBase.Run(ServicesToRun);
		}
		/// <summary>
		/// This name must match the one the service was installed under.
		/// </summary>
		private void InitializeComponent()
		{
			this.ServiceName = "Galrovia Audio Server";
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        
		protected override void OnStart(string[] args)
		{
            licencingClient = new LicenceClient("y3tYSMzcTyi9cQpiTIgNxkQPwh6mmW1ssroRAABo8+W1Zx0uNS8QJR9X/F87sCfwTq/yCp/H6skjPayPCRLXM0Mf3r7L40OtUKQNQEW2ewF72iyN/XNbfp68Ysx2ZGQKADNo3Qj4MP/eABh4+YitcNrnLoTFzL226qpKHjyv6N4=", "AQAB", 5, 5, "Galrovia\\AudioServer\\Licence", false, "www.licensing.example", 80, "ProductRegistration.aspx");
            // If the check returns anything but RS_OK, no Server is created, and the service keeps
            // running without serving anything.
            if (licencingClient.CheckLicence() == LicencingComponent.Protocol.ResponseStatus.RS_OK)
            {
                server = new Server(); 
            }
		}

		protected override void OnStop()
		{
            // The server can be null here when the licence check failed in OnStart.
            if (server != null)
                server.Zatvori();
		}
	}
}
