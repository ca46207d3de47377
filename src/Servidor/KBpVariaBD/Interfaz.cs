using System;
using Midas;
using System.ServiceModel;
using System.Runtime.InteropServices;


namespace KBpVariaBD
{
    /// <summary>
    /// The GUID, the member order and the signatures together fix the COM interface that clients
    /// bind to, so changing any of them breaks clients built against the current registration.
    /// Parameters typed object arrive as VARIANTs. The implementation casts them to object arrays,
    /// and only Generic, AS_DataRequest and AS_GetRecords also accept DBNull.
    /// </summary>
    [ComVisible(true),Guid("C5B653A9-E670-432C-88F0-5FF29DDF2E57")]
    public interface IKBpVaria
    {
        /// <summary>
        /// Agrega la configuracion como la URL y el puerto donde hostea el servicio
        /// </summary>
        /// <param name="pStIpDestino">IP DESTINO</param>
        /// <param name="pStPuerto">PUERTO</param>
        void Set_Appserver(string pStIpDestino, string pStPuerto);
        /// <summary>
        /// Realiza la autenticacion de cada usuario
        /// </summary>
        /// <param name="p_data_in">objeto con codigo compañia,codigo usuario,codigo de programa</param>
        /// <param name="p_data_out">objeto para retornar la informacion necesaria para el usuario</param>
        /// <param name="p_txtError">objeto para retornar el error</param>
        /// <returns>retorna un valor si hubo error o si realizo la autenticacion</returns>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        /// <summary>
        /// Forwards pDataIN to the service and returns the service's code and output array. A
        /// DBNull input is sent as a one-element array holding an empty string.
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);
        ///// <summary>
        ///// Obtiene la fecha que tiene instalado el SQl Server
        ///// </summary>
        ///// <returns>retorna la fecha del servidor</returns>
        DateTime BuscarFechaServidor();
        ///// <summary>
        ///// Actualiza el campo programas en la tabla Rl_rept_prog cuando se crear un reporte y para la misma empresa se usa en otra
        ///// opción del arbol
        ///// </summary>
        ///// <param name="pStCodProg">Codigo del Programa q se va actualizar</param>
        void ActualizarSalidas(string pStCodProg);
        /// <summary>
        /// Cuando es un reporte de tipo local, se obtiene el nombre del rdlc que se debe llamar en el cliente
        /// </summary>
        /// <param name="pArrPrograma">Arreglo de Codigo del Programa</param>
        /// <param name="pStTipUsua">Codigo del cual tipo de Usuario se</param>
        /// <param name="pStCodUsua">Codigo del Usuario</param>
        /// <param name="pDataOUT">objeto para retornar el nombre del reporte en cliente</param>
        void BuscarPathProgramaArreglo(object pArrPrograma,string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        /// <summary>
        /// Método que realiza la opción genera el archivo TXT del RMT
        /// </summary>
        /// <param name="pDataIN">Arreglo con los datos necesarios</param>
        /// <returns></returns>
        int GenerarRMT(object pDataIN);
        /// <summary>
        /// Metodo para asignar la Empresa seleccionada en al cabecera a las tablas temporales
        /// </summary>
        /// <param name="pDataIN">Arreglo con los datos necesarios</param>
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// Método para ejecutar sql y retornar un valor de error
        /// </summary>
        /// <param name="pDataIN">Arreglo con los datos necesarios</param>
        /// <returns></returns>
        int EjecutarSQL(object pDataIN,out object pDataOUT, out string pStError);
    }
}
