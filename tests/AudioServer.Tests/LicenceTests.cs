/*
 * Tests the licence component's client side. LicenceClient is built from a fresh RSA public key
 * and a new registry location, so no data carries over between tests. A separate
 * LicenceDataRepository opened on the same location reads back what was stored. The tests also
 * turn messages into text and parse them back with MessageParser, and send them over HTTP to
 * LicenceServerStandIn.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using LicencingComponent.Client;
using LicencingComponent.Protocol;
using Stubs;
using Xunit;

namespace AudioServer.Tests
{
    /// <summary>The licence check, its stored data, and the licence protocol.</summary>
    public class LicenceTests
    {
        static LicenceClient Client(string location, int port = 80)
        {
            // A new 1024-bit key pair on each call, of which only the public modulus and exponent
            // are passed, Base64-encoded.
            RSAParameters key = new RSACryptoServiceProvider(1024).ExportParameters(false);
            return new LicenceClient(Convert.ToBase64String(key.Modulus), Convert.ToBase64String(key.Exponent), 5, 5,
                location, false, "127.0.0.1", port, "ProductRegistration.aspx");
        }

        [Fact]
        public void CheckWithNothingStoredRefuses()
        {
            // With nothing stored at the location, the check answers RS_WRONG_LICENCE_KEY.
            Assert.Equal(ResponseStatus.RS_WRONG_LICENCE_KEY, Client(Harness.NewLicenceLocation()).CheckLicence());
        }

        [Fact]
        public void ImportStoresTheFileAndChecksIt()
        {
            string location = Harness.NewLicenceLocation();
            LicenceFile file = new LicenceFile("KEY-1", true, "bm90IGEgc2lnbmF0dXJl", 30, ResponseStatus.RS_OK, "01.12.2026", 2);
            LicenceClient client = Client(location);
            // The import does not answer RS_OK, yet the reads below show that every field of the
            // file was stored anyway.
            Assert.NotEqual(ResponseStatus.RS_OK, client.ImportLicenceFile(file));
            // A second repository on the same location reads the values the client wrote.
            LicenceDataRepository stored = new LicenceDataRepository(location, false);
            Assert.Equal("KEY-1", stored.GetStoredLicenceKey());
            Assert.Equal("bm90IGEgc2lnbmF0dXJl", stored.GetStoredSignature());
            Assert.True(stored.GetOnlineCheckFlag());
            Assert.Equal(30, stored.GetTrialPeriod());
            Assert.Equal("01.12.2026", stored.GetRegistrationDate());
            Assert.Equal(2, stored.GetLicenceType());
            // Its registry handle stays open until the data is read back (see Harness.Settings).
            GC.KeepAlive(client);
        }

        [Fact]
        public void TrialExpiry()
        {
            LicenceDataRepository r = new LicenceDataRepository(Harness.NewLicenceLocation(), false);
            r.StoreTrialPeriod(30);
            r.StoreRegistrationDate(DateTime.Now.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
            // A trial that never ran is expired; once its last run is stored it is not.
            Assert.True(r.IsExpired());
            r.StoreSignature("s");
            Assert.False(r.IsExpired());
            // Thirty-one days back exceeds the 30-day trial, and a date not in dd.MM.yyyy form
            // also counts as expired.
            r.StoreRegistrationDate(DateTime.Now.AddDays(-31).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
            Assert.True(r.IsExpired());
            r.StoreRegistrationDate("2026-01-01");
            Assert.True(r.IsExpired());
            // A trial period of -1 never expires, even with the unreadable date still stored.
            r.StoreTrialPeriod(-1);
            Assert.False(r.IsExpired());
        }

        [Fact]
        public void MessagesToTextAndBack()
        {
            string text = null;
            new ChangeRegistrationRequestMessage(new LicenceRequestInfo("KEY-1", 5, 6, "host"), new UserCredentials("user?", "pass>")).ToString(ref text);
            Assert.DoesNotContain("+", text);
            Assert.DoesNotContain("=(", text);
            // The flag picks the kind of message: true parses this request, false gives null for
            // the same text, and false parses the response below.
            ChangeRegistrationRequestMessage request = Assert.IsType<ChangeRegistrationRequestMessage>(MessageParser.ParseMessage(text, true));
            Assert.Equal("user?", request.GetUserCredentials().GetUsername());
            Assert.Equal("pass>", request.GetUserCredentials().GetPassword());
            Assert.Equal("KEY-1", request.GetLicenceInfo().GetLicenceKey());
            Assert.Equal(6, request.GetLicenceInfo().GetVersionID());
            Assert.Null(MessageParser.ParseMessage(text, false));

            text = null;
            // The arguments are signature, trial period, date, licence type and status.
            new RegisterResponseMessage("sig", 30, "01.12.2026", 1, ResponseStatus.RS_LICENCE_EXPIRED).ToString(ref text);
            RegisterResponseMessage response = Assert.IsType<RegisterResponseMessage>(MessageParser.ParseMessage(text, false));
            Assert.Equal(ResponseStatus.RS_LICENCE_EXPIRED, response.GetStatus());
            Assert.Equal("sig", response.GetSignature());
            Assert.Equal("01.12.2026", response.GetDate());
        }

        [Fact]
        public void HttpRoundTripToTheLicenceServer()
        {
            int port = Harness.FreePort();
            HTTPClient client = new HTTPClient("127.0.0.1", port, "ProductRegistration.aspx");
            LicenceRequestInfo info = new LicenceRequestInfo("KEY-1", 5, 5, "host");
            using (new LicenceServerStandIn(port))
            {
                ResponseMessage r = client.SendRequest(new CheckLicenceRequestMessage(info));
                Assert.Equal(ResponseStatus.RS_WRONG_LICENCE_KEY, Assert.IsType<CheckLicenceResponseMessage>(r).GetStatus());
                r = client.SendRequest(new ChangeRegistrationRequestMessage(info, new UserCredentials("user", "pass")));
                // A change of registration is answered with a RegisterResponseMessage.
                Assert.Equal(ResponseStatus.RS_WRONG_LICENCE_KEY, Assert.IsType<RegisterResponseMessage>(r).GetStatus());
            }
            Assert.Null(client.SendRequest(new CheckLicenceRequestMessage(info)));
        }
    }
}
