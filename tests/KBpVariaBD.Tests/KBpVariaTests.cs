/*
 * Starts the substitute WCF server as a separate dotnet process on a free loopback port, then
 * checks through KBpVaria what each call returns, how server faults arrive and how a lost
 * connection is handled. xUnit builds one Servidor for the test class and gives it to every test,
 * so all tests share one server process and its in-memory tables; for that reason each test writes
 * to its own provider name. One test kills and restarts that process on the same port, which
 * empties every table while KBpVaria instances created earlier still point at it.
 */
using KBpVariaBD;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Xunit;

namespace KBpVariaBD.Tests
{
    /// <summary>
    /// El servidor sustituto de stubs/KBpVariaWCF como proceso propio, en un puerto libre
    /// </summary>
    public class Servidor : IDisposable
    {
        /// <summary>
        /// Chosen once when the fixture is built and kept across restarts, so clients created
        /// before Iniciar runs again still reach the new process.
        /// </summary>
        public string Puerto = PuertoLibre();
        Process proceso;
        public Servidor()
        {
            Iniciar();
        }
        public static string PuertoLibre()
        {
            // Port 0 lets the system assign a free port. The listener is stopped at once so that
            // the child process can bind that number, or so that a test can use a port nobody
            // listens on.
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto.ToString();
        }
        public void Iniciar()
        {
            // Runs the server from the test output folder, which is where KBpVariaWCF.dll has to
            // be.
            ProcessStartInfo inicio = new ProcessStartInfo("dotnet", "KBpVariaWCF.dll " + Puerto);
            inicio.WorkingDirectory = AppContext.BaseDirectory;
            inicio.RedirectStandardOutput = true;
            proceso = Process.Start(inicio);
            // The server prints its Escuchando line only after its listener has started, so
            // blocking on that first line keeps tests from connecting too early.
            Assert.StartsWith("Escuchando", proceso.StandardOutput.ReadLine());
        }
        public void Dispose()
        {
            // Kill(true) ends the whole process tree, and waiting for the exit frees the port
            // before Iniciar binds it again.
            proceso.Kill(true);
            proceso.WaitForExit();
        }
    }

    public class KBpVariaTests : IClassFixture<Servidor>
    {
        Servidor servidor;
        object owner = null;
        public KBpVariaTests(Servidor servidor)
        {
            this.servidor = servidor;
        }
        /// <summary>
        /// The login is needed because the server rejects every call other than ProgramLogin on a
        /// session whose user is still null.
        /// </summary>
        KBpVaria Conectar()
        {
            KBpVaria kbp = new KBpVaria();
            kbp.Set_Appserver("127.0.0.1", servidor.Puerto);
            object datos;
            string error;
            Assert.Equal(0, kbp.ProgramLogin(new object[] { "EMP01", "ADMIN", "KPROG01" }, out datos, out error));
            return kbp;
        }
        object[] Registros(KBpVaria kbp, string proveedor, object parametros)
        {
            int recs;
            // Count -1 asks for every row, because the server takes only Count rows when Count is
            // zero or more; recs must match the rows actually returned.
            object[] filas = (object[])kbp.AS_GetRecords(proveedor, -1, out recs, 0, null, ref parametros, ref owner);
            Assert.Equal(filas.Length, recs);
            return filas;
        }

        [Fact]
        public void ProgramLogin_conUsuarioDevuelveDatos_sinUsuarioElError()
        {
            KBpVaria kbp = new KBpVaria();
            kbp.Set_Appserver("127.0.0.1", servidor.Puerto);
            object datos;
            string error;
            Assert.Equal(1, kbp.ProgramLogin(new object[] { "EMP01", "", "KPROG01" }, out datos, out error));
            Assert.Contains("usuario", error);
            Assert.Equal(0, kbp.ProgramLogin(new object[] { "EMP01", "ADMIN", "KPROG01" }, out datos, out error));
            Assert.Equal(new object[] { "EMP01", "ADMIN", "KPROG01" }, (object[])datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_ApplyUpdates_yAS_GetRecords_conParamsNuloOArreglo()
        {
            KBpVaria kbp = Conectar();
            int errores;
            object delta = new object[] { new object[] { "1", "Ana" }, new object[] { "2", "Luis" } };
            // The server stores the two rows and returns null, which the test expects the client
            // to turn into DBNull.Value.
            Assert.Equal(DBNull.Value, kbp.AS_ApplyUpdates("Empleados", delta, 0, out errores, ref owner));
            Assert.Equal(delta, Registros(kbp, "Empleados", DBNull.Value));
            // The server ignores Params when reading, so passing a key array gives back the same
            // two rows.
            Assert.Equal(delta, Registros(kbp, "Empleados", new object[] { "1" }));
        }

        [Fact]
        public void AS_RowRequest_encuentraLaFila_yAS_ExecuteLaBorra()
        {
            KBpVaria kbp = Conectar();
            int errores;
            kbp.AS_ApplyUpdates("Cargos", new object[] { new object[] { "C1", "Jefe" }, new object[] { "C2", "Auxiliar" } }, 0, out errores, ref owner);
            // The server returns the first row whose first value equals the key, here C2.
            Assert.Equal(new object[] { "C2", "Auxiliar" }, (object[])kbp.AS_RowRequest("Cargos", "C2", 0, ref owner));
            object clave = "C2";
            // The server ignores the command text and deletes every row whose first value equals
            // the key passed in Params.
            kbp.AS_Execute("Cargos", "DELETE FROM Cargos WHERE codigo = :codigo", ref clave, ref owner);
            Assert.Equal(new object[] { new object[] { "C1", "Jefe" } }, Registros(kbp, "Cargos", DBNull.Value));
        }

        [Fact]
        public void AS_GetProviderNames_AS_GetParams_yAS_DataRequest()
        {
            KBpVaria kbp = Conectar();
            int errores;
            kbp.AS_ApplyUpdates("Sedes", new object[] { new object[] { "S1" }, new object[] { "S2" }, new object[] { "S3" } }, 0, out errores, ref owner);
            // The check uses Contains rather than Equal because other tests leave their own tables
            // on the shared server.
            Assert.Contains("Sedes", ((string)kbp.AS_GetProviderNames()).Split(','));
            Assert.Equal(3, kbp.AS_GetParams("Sedes", ref owner));
            // The server sends Data straight back. Getting a single empty string back means the
            // client is expected to send DBNull.Value as a one-element array holding "".
            Assert.Equal(new object[] { "" }, (object[])kbp.AS_DataRequest("Sedes", DBNull.Value));
        }

        [Fact]
        public void Generic_devuelveLosDatosYSuCantidad()
        {
            KBpVaria kbp = Conectar();
            object salida;
            Assert.Equal(2, kbp.Generic(new object[] { "A", 7 }, out salida));
            Assert.Equal(new object[] { "A", 7 }, (object[])salida);
            // Generic returns the array it received together with its length. A count of 1 with
            // {""} therefore traces the same DBNull.Value conversion on the client side.
            Assert.Equal(1, kbp.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_esLaFechaActual()
        {
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_yBuscarPathProgramaArreglo_laFallaLlegaComoCOMException()
        {
            KBpVaria kbp = Conectar();
            // AsignaEmpresa replaces the company kept by this session, so the next row written
            // carries EMP77 instead of EMP01 from the login.
            kbp.AsignaEmpresa(new object[] { "EMP77" });
            kbp.ActualizarSalidas("KREP01");
            Assert.Contains(new object[] { "EMP77", "KREP01" }, Registros(kbp, "Rl_rept_prog", DBNull.Value));
            object rutas;
            kbp.BuscarPathProgramaArreglo(new object[] { "KREP01", "KREP02" }, "", "A", "ADMIN", out rutas);
            Assert.Equal(new object[] { "KREP01.rdlc", "KREP02.rdlc" }, (object[])rutas);
            // An empty program code makes the server throw a FaultException, and the test expects
            // that text unchanged as the COMException message.
            Assert.Equal("Falta el codigo del programa", Assert.Throws<COMException>(() => kbp.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void GenerarRMT_devuelveCuantasLineas()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { "uno", "dos", "tres" }));
        }

        [Fact]
        public void EjecutarSQL_conSentencia_yVacia()
        {
            KBpVaria kbp = Conectar();
            object salida;
            string error;
            Assert.Equal(0, kbp.EjecutarSQL(new object[] { "UPDATE bi_emple SET activo = 'S'" }, out salida, out error));
            // The output repeats the session's company from the login, EMP01, followed by the
            // statement.
            Assert.Equal(new object[] { "EMP01", "UPDATE bi_emple SET activo = 'S'" }, (object[])salida);
            Assert.Equal(1, kbp.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.NotEqual("", error);
        }

        [Fact]
        public void Dispose_cierraElCanal()
        {
            KBpVaria kbp = Conectar();
            kbp.Dispose();
            object salida;
            Assert.Throws<COMException>(() => kbp.Generic(new object[] { "A" }, out salida));
        }

        [Fact]
        public void ConexionPerdida_abreOtroCanalEIngresaDeNuevo()
        {
            KBpVaria registros = Conectar();
            KBpVaria sql = Conectar();
            // The new process on the same port starts with empty tables and no logged-in sessions,
            // while both KBpVaria instances still hold their old channels.
            servidor.Dispose();
            servidor.Iniciar();
            Assert.Empty(Registros(registros, "Empleados", DBNull.Value));
            object salida;
            string error;
            // This call must succeed against a server that answers only sessions that have logged
            // in. The client is therefore expected to open a new channel and log in again, and
            // EMP01 in the output shows it resent the same company.
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "EMP01", "SELECT 1" }, (object[])salida);
        }

        [Fact]
        public void SinServidor_GenericYBuscarFechaServidor_danCOMException()
        {
            KBpVaria kbp = new KBpVaria();
            // A port that PuertoLibre has just released has no listener behind it.
            kbp.Set_Appserver("127.0.0.1", Servidor.PuertoLibre());
            object salida;
            string mensaje = Assert.Throws<COMException>(() => kbp.Generic(new object[] { "A" }, out salida)).Message;
            Assert.Contains("System.ServiceModel.EndpointNotFoundException", mensaje);
            Assert.Contains("El tiempo de inactividad ha sido superado", mensaje);
            mensaje = Assert.Throws<COMException>(() => kbp.BuscarFechaServidor()).Message;
            Assert.Contains("System.ServiceModel", mensaje);
            Assert.Contains("El tiempo de inactividad ha sido superado", mensaje);
        }
    }
}
