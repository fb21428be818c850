/*
 * Declares the COM-visible contract that AppServerComProxy implements. Its fixed Guid identifies
 * the interface to COM, so changing it or reordering members breaks compiled callers.
 */
using System;
using System.Runtime.InteropServices;

namespace KactusComBridge
{
    [ComVisible(true)]
    [Guid("2DF64496-56BD-45F0-A0D9-A39CE9203F73")]

    public interface IAppServerComProxy
    {
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Returns the service's result code; 1 marks a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
