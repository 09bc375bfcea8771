using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmIcimpBD;
using Xunit;

namespace WinBD.Tests
{
    public class KNmIcimpTests : IDisposable
    {
        readonly ServiceHost host;
        readonly int puerto;

        public KNmIcimpTests()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = AppServerStandIn.Iniciar(puerto, "admin", "secreto");
        }

        public void Dispose()
        {
            // ErroresLleganComoCOMException closes the host itself, so Close is called here only
            // on a host that is still open.
            if (host.State == CommunicationState.Opened)
                host.Close();
        }

        KNmIcimp Conectar(bool iniciarSesion = true)
        {
            KNmIcimp servidor = new KNmIcimp();
            servidor.Set_Appserver("localhost:" + puerto, "AppServer");
            object salida;
            string error;
            if (iniciarSesion)
                Assert.Equal(0, servidor.ProgramLogin(new object[] { "admin", "secreto" }, out salida, out error));
            return servidor;
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioYClaveYRechazaClaveErrada()
        {
            KNmIcimp servidor = Conectar(false);
            object salida;
            string error;
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "admin", "secreto" }, out salida, out error));
            // A successful login echoes the user name back as a one-element array.
            Assert.Equal(new object[] { "admin" }, salida);

            // A second connection is needed because the first one's session is already logged in.
            KNmIcimp otro = Conectar(false);
            Assert.NotEqual(0, otro.ProgramLogin(new object[] { "admin", "mala" }, out salida, out error));
            Assert.Equal("Usuario o clave no válidos", error);
        }

        [Fact]
        public void EjecutarSQL_DevuelveValoresOElError()
        {
            KNmIcimp servidor = Conectar();
            object salida;
            string error;
            servidor.EjecutarSQL(new object[] { "create table Sql1 (a integer, b text)" }, out salida, out error);
            servidor.EjecutarSQL(new object[] { "insert into Sql1 values (7, 'siete')" }, out salida, out error);
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "select a, b from Sql1" }, out salida, out error));
            Assert.Equal(new object[] { 7L, "siete" }, salida);

            // On a SQL error the return code is non-zero and error carries the SQLite message,
            // which names the missing table.
            Assert.NotEqual(0, servidor.EjecutarSQL(new object[] { "select * from NoExiste" }, out salida, out error));
            Assert.Contains("NoExiste", error);
        }

        [Fact]
        public void MidasEscribeYLee()
        {
            KNmIcimp servidor = Conectar();
            object salida;
            string error;
            servidor.EjecutarSQL(new object[] { "create table Midas1 (codigo text, nombre text)" }, out salida, out error);
            int cuenta;
            object owner = null;
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("Midas1", "1\tAna\n2\tLuis", -1, out cuenta, ref owner));
            Assert.Equal(0, cuenta);

            object parametros = DBNull.Value;
            // Count 1 keeps a single row and RecsOut reports 1. A null CommandText is expected to
            // read the whole table just as an empty string does, and Params is expected to come
            // back as an empty string.
            Assert.Equal("1\tAna", servidor.AS_GetRecords("Midas1", 1, out cuenta, 0, null, ref parametros, ref owner));
            Assert.Equal(1, cuenta);
            Assert.Equal("", parametros);

            servidor.AS_Execute("Midas1", "delete from Midas1 where codigo = '1'", ref parametros, ref owner);
            // Once row 1 is deleted, reading every row (Count -1) leaves only Luis.
            Assert.Equal("2\tLuis", servidor.AS_GetRecords("Midas1", -1, out cuenta, 0, "", ref parametros, ref owner));
        }

        [Fact]
        public void MidasOtrasLlamadas()
        {
            KNmIcimp servidor = Conectar();
            object salida;
            string error;
            servidor.EjecutarSQL(new object[] { "create table Midas2 (codigo text, nombre text)" }, out salida, out error);
            servidor.EjecutarSQL(new object[] { "insert into Midas2 values ('1', 'Ana'), ('2', 'Luis')" }, out salida, out error);
            object owner = null;
            // The provider list names every table in the shared database, one per line, so the
            // test only checks that Midas2 is among them.
            Assert.Contains("Midas2", ((string)servidor.AS_GetProviderNames()).Split('\n'));
            // The column names come back tab-separated, in table order.
            Assert.Equal("codigo\tnombre", servidor.AS_GetParams("Midas2", ref owner));
            // The first column is compared as text, so key "2" picks the Luis row.
            Assert.Equal("2\tLuis", servidor.AS_RowRequest("Midas2", "2", 0, ref owner));
            Assert.Equal("", servidor.AS_DataRequest("Midas2", DBNull.Value));
        }

        [Fact]
        public void LlamadasDeKactus()
        {
            KNmIcimp servidor = Conectar();
            object salida;
            // Generic echoes its input and returns its length. The results 1 and { "" } therefore
            // show that DBNull.Value reaches the server as one empty string; the same holds for
            // the AS_DataRequest check above.
            Assert.Equal(1, servidor.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
            Assert.Equal(3, servidor.GenerarRMT(new object[] { "a", "b", "c" }));
            servidor.AsignaEmpresa(new object[] { "01" });
            servidor.BuscarPathProgramaArreglo(new object[] { "KNM001" }, "p", "A", "u1", out salida);
            // Each program code is joined by tabs with the three other arguments, giving one entry
            // per code.
            Assert.Equal(new object[] { "KNM001\tp\tA\tu1" }, salida);
            servidor.ActualizarSalidas("KNM001");
            // Client and server share one clock here, so one minute either side is enough.
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ErroresLleganComoCOMException()
        {
            Assert.Contains("Sesión no iniciada", Assert.Throws<COMException>(() => Conectar(false).AS_GetProviderNames()).Message);

            KNmIcimp servidor = Conectar();
            // With the host closed, the next call fails at the transport level, and this too is
            // expected as a COMException.
            host.Close();
            Assert.Throws<COMException>(() => servidor.AS_GetProviderNames());
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            KNmIcimp servidor = Conectar();
            servidor.Dispose();
            // After Dispose even a call that reads no data is expected to throw COMException.
            Assert.Throws<COMException>(() => servidor.BuscarFechaServidor());
        }
    }
}
