/*
 * Runs xUnit tests of KNmIngre against the stub server hosted in the same process. xUnit builds a
 * new class instance for each test, so each test gets its own port from the static counter (18730,
 * 18731, …), a host opened in the constructor and closed in Dispose. Connect points a KNmIngre at
 * that port and logs in; the tests then check that calls reach the server, that faults arrive as
 * COMException, that a lost session is reopened, and that a timed-out call is not sent again. The
 * stub's packet store is static, so data outlives a host restart, and each test uses its own
 * provider name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmIngreBD;
using Xunit;

namespace KNmIngreBD.Tests
{
    public class KNmIngreTests : IDisposable
    {
        static int nextPort = 18730;
        /// <summary>
        /// Reads and bumps the shared counter, so no two test instances open a host on the same
        /// port.
        /// </summary>
        readonly int port = nextPort++;
        ServiceHost host;

        public KNmIngreTests()
        {
            host = KNmIngreServer.Program.Open("net.tcp://127.0.0.1:" + port + "/KNmIngreWCF");
        }

        public void Dispose()
        {
            host.Close();
        }

        /// <summary>
        /// Login goes through the real server, whose sessions refuse every other call until
        /// ProgramLogin succeeds.
        /// </summary>
        KNmIngre Connect()
        {
            KNmIngre ingre = new KNmIngre();
            ingre.Set_Appserver("localhost:" + port, "KNmIngreWCF");
            object dataOut;
            string error;
            Assert.Equal(0, ingre.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            return ingre;
        }

        [Fact]
        public void CallBeforeSetAppserverIsCOMException()
        {
            // No Set_Appserver call comes first, so there is no address to connect to.
            Assert.Throws<COMException>(() => new KNmIngre().BuscarFechaServidor());
        }

        [Fact]
        public void LoginIsAcceptedOrRefusedByTheServer()
        {
            KNmIngre ingre = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, ingre.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            // The stub answers a good login with the user name as the only element.
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            // An empty user name is refused with code 1 and a message containing "obligatorios".
            Assert.Equal(1, ingre.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Contains("obligatorios", error);
        }

        [Fact]
        public void ProviderDataRoundTrip()
        {
            KNmIngre ingre = Connect();
            byte[] packet = Encoding.UTF8.GetBytes("fila 1");
            object ownerData = null;
            int errorCount;
            // The stub returns null here, yet the test expects DBNull.Value from KNmIngre.
            Assert.Equal(DBNull.Value, ingre.AS_ApplyUpdates("Nomina", packet, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            object parameters = DBNull.Value;
            int recsOut;
            Assert.Equal(packet, ingre.AS_GetRecords("Nomina", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            // The stub never assigns Params, so the "" seen here comes from KNmIngre's handling of
            // the DBNull passed in.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void OtherProviderCallsReachTheServer()
        {
            KNmIngre ingre = Connect();
            object ownerData = null;
            int errorCount;
            ingre.AS_ApplyUpdates("Cargos", new byte[] { 1 }, 0, out errorCount, ref ownerData);
            Assert.Contains("Cargos", (string)ingre.AS_GetProviderNames());
            Assert.Equal("Cargos", ingre.AS_GetParams("Cargos", ref ownerData));
            // The stub echoes Row (5) and puts RequestType (2) into OwnerData.
            Assert.Equal(5, ingre.AS_RowRequest("Cargos", 5, 2, ref ownerData));
            Assert.Equal(2, ownerData);
            // The stub returns the array length, so the DBNull must reach it as a one-element
            // array.
            Assert.Equal(1, ingre.AS_DataRequest("Cargos", DBNull.Value));
            object parameters = null;
            ingre.AS_Execute("Cargos", "UPDATE cargos", ref parameters, ref ownerData);
            Assert.Equal("UPDATE cargos", parameters);
        }

        [Fact]
        public void SayCallsReachTheServer()
        {
            KNmIngre ingre = Connect();
            object dataOut;
            string error;
            // Generic echoes its input, so DBNull is sent as one element and comes back as {""}.
            Assert.Equal(1, ingre.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            // Server and test share one clock, so the server date is within a minute of now.
            Assert.True((DateTime.Now - ingre.BuscarFechaServidor()).Duration() < TimeSpan.FromMinutes(1));
            TextWriter console = Console.Out;
            StringWriter written = new StringWriter();
            // The stub writes to Console in this process, so redirecting Console.Out captures its
            // output; the finally restores it.
            Console.SetOut(written);
            try
            {
                ingre.ActualizarSalidas("NM001");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("NM001", written.ToString());
            ingre.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "p", "A", "ana", out dataOut);
            Assert.Equal(new object[] { 2, "p", "A", "ana" }, (object[])dataOut);
            Assert.Equal(2, ingre.GenerarRMT(new object[] { "a", "b" }));
            Assert.Equal(2, ingre.DiviPol(new object[] { "05", "001" }, out dataOut, out error));
            // Must come before EjecutarSQL: the per-session stub keeps the company and returns it
            // with the statement.
            ingre.AsignaEmpresa(new object[] { "EMP1" });
            Assert.Equal(0, ingre.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1", "EMP1" }, (object[])dataOut);
        }

        [Fact]
        public void LostSessionIsOpenedAgainWithTheLastLogin()
        {
            KNmIngre ingre = Connect();
            object ownerData = null;
            int errorCount;
            ingre.AS_ApplyUpdates("Reingreso", new byte[] { 7 }, 0, out errorCount, ref ownerData);
            object parameters = DBNull.Value;
            int recsOut;
            // The restart ends the session, so the new one has no login; the read only succeeds if
            // KNmIngre logs in again with the last credentials.
            RestartServer();
            Assert.Equal(new byte[] { 7 }, ingre.AS_GetRecords("Reingreso", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            // A second restart checks that the reopening works more than once.
            RestartServer();
            Assert.Equal(new byte[] { 7 }, ingre.AS_GetRecords("Reingreso", -1, out recsOut, 0, "", ref parameters, ref ownerData));
        }

        [Fact]
        public void TimedOutUpdateOrStatementIsNotSentAgain()
        {
            KNmIngre ingre = Connect();
            object ownerData = null;
            int errorCount;
            object dataOut;
            string error;
            // A 3-second reply delay against a 1-second operation timeout makes both calls time
            // out. The stub stores the packet before it sleeps.
            KNmIngreServer.KNmIngreService.ReplyDelay = TimeSpan.FromSeconds(3);
            try
            {
                // Called before each call, so the channel held in com at that moment gets the
                // short timeout.
                ShortenOperationTimeout(ingre);
                Assert.Contains("Timeout", Assert.Throws<COMException>(() => ingre.AS_ApplyUpdates("Una vez", new byte[] { 3 }, 0, out errorCount, ref ownerData)).Message);
                ShortenOperationTimeout(ingre);
                Assert.Contains("Timeout", Assert.Throws<COMException>(() => ingre.EjecutarSQL(new object[] { "DELETE FROM nomina" }, out dataOut, out error)).Message);
            }
            finally
            {
                // ReplyDelay is static and shared, so it is reset even when an assertion fails.
                KNmIngreServer.KNmIngreService.ReplyDelay = TimeSpan.Zero;
            }
            object parameters = DBNull.Value;
            int recsOut;
            // Exactly one packet {3} proves the update was not resent; a resend would give {3, 3}.
            Assert.Equal(new byte[] { 3 }, ingre.AS_GetRecords("Una vez", -1, out recsOut, 0, "", ref parameters, ref ownerData));
        }

        static void ShortenOperationTimeout(KNmIngre ingre)
        {
            // Reads the private com field by reflection; the channel is cast to IContextChannel to
            // reach OperationTimeout.
            object channel = typeof(KNmIngre).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ingre);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
        }

        [Fact]
        public void FaultsReachTheCallerAsCOMExceptions()
        {
            KNmIngre ingre = new KNmIngre();
            ingre.Set_Appserver("localhost:" + port, "KNmIngreWCF");
            // No login yet, so the stub's fault text naming ProgramLogin arrives in the
            // COMException message.
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => ingre.BuscarFechaServidor()).Message);
            ingre = Connect();
            object parameters = DBNull.Value, ownerData = null;
            int recsOut;
            // No packet was ever applied to "Desconocido", so the stub faults with a message
            // naming it.
            Assert.Contains("Desconocido", Assert.Throws<COMException>(() => ingre.AS_GetRecords("Desconocido", -1, out recsOut, 0, "", ref parameters, ref ownerData)).Message);
            ingre.Dispose();
            Assert.Contains("Disposed", Assert.Throws<COMException>(() => ingre.BuscarFechaServidor()).Message);
        }

        void RestartServer()
        {
            host.Close();
            host = KNmIngreServer.Program.Open("net.tcp://127.0.0.1:" + port + "/KNmIngreWCF");
        }
    }
}
