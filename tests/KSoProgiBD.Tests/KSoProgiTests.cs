using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KSoProgiBD;
using KSoProgiWCF;
using Xunit;

namespace KSoProgiBD.Tests
{
    // Cada prueba arranca el servidor de aplicaciones (stand-in) en un puerto libre y llama a KSoProgi como el cliente Kactus.
    public class KSoProgiTests : IDisposable
    {
        static readonly Dictionary<string, string> Usuarios = new Dictionary<string, string> { { "admin", "clave" } };
        readonly int puerto;
        readonly KSoProgi kactus = new KSoProgi();
        ServidorKactus servidor;
        object datos;
        string error;

        public KSoProgiTests()
        {
            // Binding port 0 makes the system assign a free port. The listener is stopped right
            // away so the server can bind that port number.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            servidor = new ServidorKactus(puerto, Usuarios);
            servidor.Iniciar();
            kactus.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            kactus.Dispose();
            servidor.Detener();
        }

        void Ingresar()
        {
            // A correct user and password make the server return 0, and datos then holds the user
            // name the server echoes back.
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "admin", "clave" }, out datos, out error));
        }

        /// <summary>
        /// Stopping the server closes every session. The new ServidorKactus has its own empty
        /// in-memory database and builds a new ServicioKactus for each session, so the client's
        /// next call reaches a server where nobody has logged in.
        /// </summary>
        void Reiniciar(Dictionary<string, string> usuarios)
        {
            servidor.Detener();
            servidor = new ServidorKactus(puerto, usuarios);
            servidor.Iniciar();
        }

        [Fact]
        public void ProgramLoginAceptaSoloLaClaveDelUsuario()
        {
            // The wrong password makes ProgramLogin return 1 with the server's error text, and the
            // client keeps no session.
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "admin", "otra" }, out datos, out error));
            Assert.Equal("Usuario o clave no valida", error);
            Ingresar();
            Assert.Equal(new object[] { "admin" }, datos);
        }

        [Fact]
        public void UnaLlamadaSinIngresarDaElTextoDelFallo()
        {
            // The login check in Responder throws a FaultException, and the client is expected to
            // raise it as a COMException that keeps the same message.
            Assert.Equal("Debe ingresar al sistema", Assert.Throws<COMException>(() => kactus.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void GenericEnviaUnTextoVacioPorDBNull()
        {
            Ingresar();
            // The server's Generic returns the length of the array it receives and echoes that
            // array. So 1 and [""] show that DBNull was sent as a one-item array holding an empty
            // string.
            Assert.Equal(1, kactus.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void LlamadasDelPrograma()
        {
            Ingresar();
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            kactus.BuscarPathProgramaArreglo(new object[] { "NM", "CT" }, "-p", "A", "admin", out datos);
            // The server appends a space and the params to each name, so "NM" becomes "NM -p".
            Assert.Equal(new object[] { "NM -p", "CT -p" }, datos);
            Assert.Equal(2, kactus.GenerarRMT(new object[] { "a", "b" }));
            kactus.AsignaEmpresa(new object[] { "01" });
            kactus.ActualizarSalidas("NM");
            Assert.Equal(0, kactus.Procesar(new object[] { "p" }, out datos, out error));
            Assert.Equal(new object[] { "p" }, datos);
            Assert.Equal(0, kactus.Progreso(new object[] { 50 }, out datos, out error));
            Assert.Equal(new object[] { 50 }, datos);
        }

        [Fact]
        public void EjecutarSQLDevuelveLasFilasOElError()
        {
            Ingresar();
            // Each item after the SQL text binds, in order, to $1, $2 and so on. SQLite gives
            // integers back as long, which is why 1 is expected as 1L.
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "create table t (a integer, b text)" }, out datos, out error));
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "insert into t values ($1, $2)", 1, "uno" }, out datos, out error));
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "select * from t" }, out datos, out error));
            Assert.Equal(new object[] { new object[] { 1L, "uno" } }, datos);
            // A malformed statement makes the server return 1 with an empty array and SQLite's
            // message.
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "selec" }, out datos, out error));
            Assert.Empty((object[])datos);
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ApplyUpdatesYGetRecords()
        {
            Ingresar();
            object propios = "propios";
            object parametros = new object[0];
            kactus.AS_Execute("t", "create table t (a integer, b text)", ref parametros, ref propios);
            int cantidad;
            // With no failed inserts the server returns null, which the client is expected to hand
            // back as DBNull.Value with a count of 0 and OwnerData left unchanged.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("t", new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } }, -1, out cantidad, ref propios));
            Assert.Equal(0, cantidad);
            Assert.Equal("propios", propios);
            parametros = DBNull.Value;
            // A null CommandText reads the whole table, and Count 1 keeps only the first row.
            // Params is expected back as an empty string.
            object filas = kactus.AS_GetRecords("t", 1, out cantidad, 0, null, ref parametros, ref propios);
            Assert.Equal(new object[] { new object[] { 1L, "uno" } }, filas);
            Assert.Equal(1, cantidad);
            Assert.Equal("", parametros);
            parametros = 2;
            // The single value 2 binds to $1, so only row (2, "dos") matches. A Count of -1 keeps
            // every row.
            filas = kactus.AS_GetRecords("t", -1, out cantidad, 0, "select b from t where a = $1", ref parametros, ref propios);
            Assert.Equal(new object[] { new object[] { "dos" } }, filas);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void LlamadasDelProveedor()
        {
            Ingresar();
            object propios = null;
            object parametros = 7;
            // The server wraps a Params value that is not an array into a one-item array, so 7
            // binds to $1. The two statements create the table and its row.
            kactus.AS_Execute("t", "create table t (a integer, b text); insert into t values ($1, 'siete')", ref parametros, ref propios);
            Assert.Equal("t", kactus.AS_GetProviderNames());
            Assert.Equal(new object[] { "a", "b" }, kactus.AS_GetParams("t", ref propios));
            // RowRequest compares the first column of each row with Row as invariant strings, so
            // "7" finds the row (7, "siete").
            Assert.Equal(new object[] { 7L, "siete" }, kactus.AS_RowRequest("t", 7, 0, ref propios));
            Assert.Equal(new object[] { "x", 1 }, kactus.AS_DataRequest("t", new object[] { "x", 1 }));
        }

        [Fact]
        public void LaSesionPerdidaIngresaDeNuevoYReintenta()
        {
            // Each call below follows a restart with the same users. It must still succeed, so the
            // client has to log in again and repeat the call. "select 1" needs no table, which
            // matters because each restart empties the database.
            Ingresar();
            Reiniciar(Usuarios);
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
            Reiniciar(Usuarios);
            Assert.Equal(0, kactus.Progreso(new object[] { 1 }, out datos, out error));
            Reiniciar(Usuarios);
            object parametros = DBNull.Value;
            object propios = null;
            int cantidad;
            kactus.AS_GetRecords("", -1, out cantidad, 0, "select 1", ref parametros, ref propios);
            Assert.Equal(1, cantidad);
        }

        [Fact]
        public void LaSesionPerdidaSinReintentoOSinIngreso()
        {
            Ingresar();
            Reiniciar(Usuarios);
            string inactividad = "El tiempo de inactividad ha sido superado";
            // These two operations are expected to fail after a restart, with the inactivity text,
            // instead of logging in again.
            Assert.Contains(inactividad, Assert.Throws<COMException>(() => kactus.Generic(DBNull.Value, out datos)).Message);
            Assert.Contains(inactividad, Assert.Throws<COMException>(() => kactus.BuscarFechaServidor()).Message);
            // With no users the new login fails, and its error text becomes the exception message.
            Reiniciar(new Dictionary<string, string>());
            Assert.Equal("Usuario o clave no valida", Assert.Throws<COMException>(() => kactus.EjecutarSQL(new object[] { "select 1" }, out datos, out error)).Message);
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            Ingresar();
            kactus.Dispose();
            // After Dispose the next call is expected to fail with a COMException whose message
            // names ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => kactus.Generic(DBNull.Value, out datos)).Message);
        }
    }
}
