using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace AppServerBridge.Tests
{
    /// <summary>One test a job of AppServerComClient, called as a COM client calls it, against the stand-in server.</summary>
    public class JobTests : IClassFixture<StandInServer>
    {
        readonly StandInServer server;

        public JobTests(StandInServer server)
        {
            this.server = server;
        }

        [Fact]
        public void ProgramLoginAcceptsRejectsAndReportsTransportFailure()
        {
            Assert.Equal(2, server.Client().ProgramLogin(new object[] { "ana", "clave" }, out object data, out string error));
            Assert.Equal(new object[] { "ana", "clave" }, (object[])data);

            Assert.Equal(1, server.Client().ProgramLogin(new object[] { "" }, out data, out error));
            Assert.Contains("no user", error);

            var nowhere = new AppServerComClient();
            nowhere.Set_Appserver("127.0.0.1", "1");
            // A client that cannot connect, with nothing expected on loopback port 1, should
            // return 0, put 0 in the data and fill the error instead of throwing.
            Assert.Equal(0, nowhere.ProgramLogin(new object[] { "ana" }, out data, out error));
            Assert.Equal(0, data);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void CallBeforeLoginReportsTheServerReason()
        {
            var ex = Assert.Throws<COMException>(() => server.Client().GenerarRMT(new object[] { 1 }));
            Assert.Contains("not logged in", ex.Message);
        }

        [Fact]
        public void CompanyGenericDateExitPathsAndRmt()
        {
            var client = server.LoggedIn("eva");
            client.AsignaEmpresa(new object[] { "01" });
            Assert.True(server.Printed("AsignaEmpresa user=eva [\"01\"]"));

            // DBNull should reach the server as {""}, so the echo returns length 1 and that
            // one-element array.
            Assert.Equal(1, client.Generic(DBNull.Value, out object generic));
            Assert.Equal(new object[] { "" }, (object[])generic);

            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            client.ActualizarSalidas("NOM01");
            Assert.True(server.Printed("ActualizarSalidas user=eva \"NOM01\""));

            client.BuscarPathProgramaArreglo(new object[] { "NOM01", "NOM02" }, "p", "A", "eva", out object paths);
            Assert.Equal(new object[] { "NOM01", "NOM02" }, (object[])paths);

            Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void SqlAndProcessingWithItsProgress()
        {
            var client = server.LoggedIn("ana");
            Assert.Equal(2, client.EjecutarSQL(new object[] { "SELECT 1", 5 }, out object rows, out string error));
            Assert.Equal(new object[] { "SELECT 1", 5 }, (object[])rows);

            Assert.Equal(1, client.Procesar(new object[] { "NOM" }, out object started, out error));
            Assert.Equal(new object[] { "NOM" }, (object[])started);
            Assert.Equal(1, client.Progreso(new object[] { "NOM" }, out object progress, out error));
            Assert.Equal(new object[] { "NOM" }, (object[])progress);
        }

        [Fact]
        public void AppliedUpdatesAreReadBackAndTheProviderNamed()
        {
            var client = server.LoggedIn("ana");
            object owner = null, parameters = new object[] { "x" };
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Clientes", new object[] { "Ana", "Luis" }, 0, out int errors, ref owner));
            Assert.Equal(0, errors);

            // Count 1 takes the first of the stored {"Ana", "Luis"}, giving {"Ana"} and RecsOut 1.
            Assert.Equal(new object[] { "Ana" }, (object[])client.AS_GetRecords("Clientes", 1, out int count, 0, "SELECT", ref parameters, ref owner));
            Assert.Equal(1, count);
            Assert.Contains("Clientes", ((string)client.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void GetRecordsWrapsScalarAndNullParamsAndClearsThem()
        {
            var client = server.LoggedIn("luis");
            object owner = null, parameters = 7;
            // Nothing is stored under Vacio, so the result is empty. The printed line shows 7 sent
            // as [7] and the null CommandText sent as an empty string, and parameters comes back
            // as an empty string.
            Assert.Empty((object[])client.AS_GetRecords("Vacio", -1, out int count, 0, null, ref parameters, ref owner));
            Assert.Equal("", parameters);
            Assert.True(server.Printed("AS_GetRecords user=luis \"Vacio\" -1 0 \"\" [7] null"));

            parameters = DBNull.Value;
            // DBNull parameters should go out as [""] and also come back as an empty string.
            client.AS_GetRecords("Vacio", -1, out count, 0, "SELECT", ref parameters, ref owner);
            Assert.Equal("", parameters);
            Assert.True(server.Printed("AS_GetRecords user=luis \"Vacio\" -1 0 \"SELECT\" [\"\"] null"));
        }

        [Fact]
        public void ParamsRowAndDataRequestsAndExecute()
        {
            var client = server.LoggedIn("ana");
            object owner = "dueño", parameters = new object[] { 1 };
            Assert.Equal("dueño", client.AS_GetParams("Clientes", ref owner));
            Assert.Equal(new object[] { "fila" }, (object[])client.AS_RowRequest("Clientes", new object[] { "fila" }, 1, ref owner));
            Assert.Equal(new object[] { "" }, (object[])client.AS_DataRequest("Clientes", DBNull.Value));
            Assert.Equal(new object[] { 1, 2 }, (object[])client.AS_DataRequest("Clientes", new object[] { 1, 2 }));

            client.AS_Execute("Clientes", "DELETE", ref parameters, ref owner);
            Assert.True(server.Printed("AS_Execute user=ana \"Clientes\" \"DELETE\" [1] \"dueño\""));
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            var client = server.LoggedIn("ana");
            client.Dispose();
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }

    public class ReconnectTests
    {
        [Fact]
        public void RetriedCallsLogInAgainAndTheOthersReportTheLostChannel()
        {
            using var server = new StandInServer();
            var client = server.LoggedIn("ana");

            // With the login lost, EjecutarSQL, AS_GetRecords and Progreso should log in again and
            // retry, each returning its usual result.
            server.Restart();
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT 1" }, out object rows, out string error));

            server.Restart();
            object parameters = DBNull.Value, owner = null;
            Assert.Empty((object[])client.AS_GetRecords("Nada", -1, out int count, 0, "", ref parameters, ref owner));

            server.Restart();
            Assert.Equal(1, client.Progreso(new object[] { "NOM" }, out object progress, out error));

            server.Restart();
            // AS_Execute and Procesar are not retried: the first throws, and the second returns 0
            // with the error text.
            Assert.Throws<COMException>(() => client.AS_Execute("Nada", "DELETE", ref parameters, ref owner));
            Assert.Equal(0, client.Procesar(new object[] { "NOM" }, out object started, out error));
            Assert.NotEmpty(error);
            client.Dispose();

            // A call that times out may have run on the server already: SQL and updates are not sent again.
            // Both clients log in first, as the stand-in loses a connection made while a dropped call runs.
            server.Restart(2000);
            AppServerComClient sql = TimingOut(server), updates = TimingOut(server);
            Assert.Contains("ingrese nuevamente", Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "INSERT" }, out rows, out error)).Message);
            Assert.Contains("ingrese nuevamente", Assert.Throws<COMException>(() => updates.AS_ApplyUpdates("Clientes", new object[] { "Ana" }, 0, out _, ref owner)).Message);
        }

        static AppServerComClient TimingOut(StandInServer server)
        {
            var client = server.LoggedIn("ana");
            var channel = (IContextChannel)typeof(AppServerComClient).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            channel.OperationTimeout = TimeSpan.FromSeconds(1);
            return client;
        }
    }
}
