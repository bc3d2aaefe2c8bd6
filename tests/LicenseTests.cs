/*
 * Checks AppLicense through what it visibly does: text it writes to the console, values it reads
 * from the machine, and an HTTP request it sends. ConsoleOf captures console output for one call.
 * Tests that change shared static state, such as the signed-in gamer slot or the stats server
 * address, restore it in finally blocks. That keeps the original values for later tests, which
 * xunit runs one at a time within the Game collection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using SollaRio;
using Xunit;

namespace Discovery.Tests
{
    /// <summary>
    /// AppLicense's activity is the one that the game's start hands it.
    /// </summary>
    [Collection("Game")]
    public class LicenseTests
    {
        public LicenseTests(GameFixture fixture)
        {
        }

        /// <summary>
        /// Returns everything written to the console while action runs. The old writer is restored
        /// even if action throws, so a failing call cannot leave later output going into this
        /// buffer.
        /// </summary>
        static string ConsoleOf(Action action)
        {
            StringWriter output = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }
            return output.ToString();
        }

        [Fact]
        public void SuggestBuyOpensTheStorePage()
        {
            string shown = ConsoleOf(AppLicense.SuggestBuy);

            Assert.Contains("Lite version", shown);
            Assert.Contains("android.intent.action.VIEW, data: market://details?id=com.rentaza.discovery", shown);
        }

        [Fact]
        public void BuyingNeedsASignedInGamerAllowedToPurchase()
        {
            Assert.False(AppLicense.CanBuyGame(PlayerIndex.One));

            SignedInGamer gamer = new SignedInGamer();
            Gamer.SignedInGamers[PlayerIndex.One] = gamer;
            try
            {
                // The purchase privilege alone is not enough: the gamer must also be signed in to
                // Live, and clearing either flag makes the result false again.
                gamer.Privileges.AllowPurchaseContent = true;
                Assert.False(AppLicense.CanBuyGame(PlayerIndex.One));
                gamer.IsSignedInToLive = true;
                Assert.True(AppLicense.CanBuyGame(PlayerIndex.One));
                gamer.Privileges.AllowPurchaseContent = false;
                Assert.False(AppLicense.CanBuyGame(PlayerIndex.One));
            }
            finally
            {
                // Empties the slot so other tests in the collection again find no signed-in gamer.
                Gamer.SignedInGamers[PlayerIndex.One] = null;
            }
        }

        [Fact]
        public void DeviceAndAppInfoDescribeThisMachine()
        {
            AppLicense.DetermineAssemblyInfo();

            Assert.Equal("Discovery ( 1.0.0.0 )", AppLicense.AssemblyInfo);
            // The first line of /proc/meminfo reads like "MemTotal: 8000000 kB". Splitting without
            // empty entries leaves the kilobyte count at index 1, and 8000000 / 1024 = 7812 MB,
            // which is at least 384, so Is512MB must be true. This check needs a Linux host.
            string[] memTotal = File.ReadAllLines("/proc/meminfo")[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(long.Parse(memTotal[1]) / 1024 >= 384, AppLicense.Is512MB);

            string id = AppLicense.GetWindowsLiveAnonymousID();
            // The expected ID is the MD5 of a fixed ASCII string, which Convert.ToHexString writes
            // as 32 uppercase hex characters.
            Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes("amalthea"))), id);
            Assert.Equal(32, AppLicense.GetDeviceAnonymousID().Length);
        }

        [Fact]
        public void SendInfoRequestsTheStatsPage()
        {
            // Port 0 lets the OS pick a free port, which goes into mServer so that SendInfo talks
            // to this listener. The old address is put back in finally.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string server = AppLicense.mServer;
            AppLicense.mServer = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                // The request must carry extra1=101 for an argument of 100, so the value sent is
                // one more than the value passed.
                AppLicense.SendInfo(100);

                var accept = listener.AcceptTcpClientAsync();
                Assert.True(accept.Wait(10000));
                using (TcpClient client = accept.Result)
                {
                    StreamReader reader = new StreamReader(client.GetStream());
                    string request = reader.ReadLine();
                    Assert.StartsWith("GET /rentazastats/devices_chk.php?di=", request);
                    Assert.Contains("&extra1=101&", request);
                    // An empty 200 response with Content-Length 0 lets the client's request finish
                    // without waiting for a body.
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n");
                    client.GetStream().Write(answer, 0, answer.Length);
                }
            }
            finally
            {
                AppLicense.mServer = server;
                listener.Stop();
            }
        }

        [Fact]
        public void MailsStartAChooserWithSubjectAndText()
        {
            string share = ConsoleOf(() => AppLicense.SendEmail("Discovery"));
            Assert.Contains("android.intent.action.CHOOSER", share);
            Assert.Contains("target: { action: android.intent.action.SEND, type: text/plain", share);
            Assert.Contains("android.intent.extra.SUBJECT=Discovery for Android", share);
            Assert.Contains("android.intent.extra.TEXT=Hi, check out the Discovery for Android.", share);

            AppLicense.DetermineAssemblyInfo();
            string feedback = ConsoleOf(() => AppLicense.SendBugReport("Discovery"));
            Assert.Contains("android.intent.extra.SUBJECT=[Discovery+] Feedback - FULL ( v1.0.0.0 )", feedback);
            Assert.Contains("android.intent.extra.TEXT=Hi Bellatia,", feedback);
            Assert.Contains("action: android.intent.action.SENDTO, data: mailto:", feedback);
            Assert.Contains("android.intent.extra.EMAIL=[feedback@mail.example]", feedback);
        }
    }
}
