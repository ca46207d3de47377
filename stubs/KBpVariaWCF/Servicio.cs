// Parte del servidor que sustituye al de Kactus: el servicio IKBpVariaWCF sobre tablas en memoria.
using KBpVariaBD.ServiceReference;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;

namespace KBpVariaWCF
{
    /// <summary>
    /// Una instancia por sesion; las tablas (listas de filas) son comunes a todas las sesiones del proceso
    /// </summary>
    class Servicio : IKBpVariaWCF
    {
        public static Dictionary<string, List<object[]>> Tablas = new Dictionary<string, List<object[]>>();
        public string Usuario;
        string Empresa;
        static List<object[]> Tabla(string nombre)
        {
            List<object[]> tabla;
            if (!Tablas.TryGetValue(nombre, out tabla))
                tabla = new List<object[]>();
            return tabla;
        }
        static void Agregar(string nombre, IEnumerable<object[]> filas)
        {
            if (!Tablas.ContainsKey(nombre))
                Tablas[nombre] = new List<object[]>();
            Tablas[nombre].AddRange(filas);
        }
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (Convert.ToString(pDataIN[1]) == "")
            {
                pDataOUT = new object[0];
                pStError = "Falta el codigo del usuario";
                return 1;
            }
            Empresa = Convert.ToString(pDataIN[0]);
            Usuario = Convert.ToString(pDataIN[1]);
            pDataOUT = new object[] { pDataIN[0], pDataIN[1], pDataIN[2] };
            pStError = "";
            return 0;
        }
        public void AsignaEmpresa(object[] pDataIN)
        {
            Empresa = Convert.ToString(pDataIN[0]);
        }
        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }
        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("Falta el codigo del programa");
            Agregar("Rl_rept_prog", new[] { new object[] { Empresa, pStCodProg } });
        }
        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(programa => (object)(programa + ".rdlc")).ToArray();
        }
        public int GenerarRMT(object[] pDataIN)
        {
            File.WriteAllLines(Path.Combine(Path.GetTempPath(), "RMT.txt"), pDataIN.Select(Convert.ToString));
            return pDataIN.Length;
        }
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sentencia = Convert.ToString(pDataIN[0]);
            if (sentencia == "")
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = new object[] { Empresa, sentencia };
            pStError = "";
            return 0;
        }
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Agregar(ProviderName, ((object[])Delta).Cast<object[]>());
            ErrorCount = 0;
            return null;
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object[]> tabla = Tabla(ProviderName);
            object[] filas = (Count >= 0 ? tabla.Take(Count) : tabla).ToArray<object>();
            RecsOut = filas.Length;
            return filas;
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Tabla(ProviderName).Find(fila => Equals(fila[0], Row));
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            // CommandText is not run, unlike IAppServer.AS_Execute; rows whose first value equals
            // Params are removed instead.
            object clave = Params;
            Tabla(ProviderName).RemoveAll(fila => Equals(fila[0], clave));
        }
        public object AS_GetProviderNames()
        {
            return string.Join(",", Tablas.Keys);
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Tabla(ProviderName).Count;
        }
        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }
    }
}
