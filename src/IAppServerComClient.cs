/*
 * Declares the session and program calls that COM callers reach on AppServerComClient alongside
 * its AS_ methods. Array arguments are typed as object so COM variants can pass, and the class
 * casts them to object[] itself.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;


namespace AppServerBridge
{
    [ComVisible(true)]
    [Guid("7C6B8137-593D-41D5-B3CC-EFBACE9A6CBC")]
    public interface IAppServerComClient
    {
        /// <summary>
        /// Must be called before any other member, because it creates the channel that all of them
        /// use.
        /// </summary>
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int Procesar(object pDataIn, out object pDataOut, out string pStError);

        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}
