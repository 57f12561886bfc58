/*
 * Declares the COM-visible contract, under a fixed interface GUID, that a COM client uses to point
 * the component at an application server by host and port, log in, and then make remote requests.
 * Loosely typed object parameters carry the data across the COM boundary.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KSoTipseBD
{
    #region IKSoTipse
    [ComVisible(true)]
    [Guid("87DD924A-EE71-4F22-8358-2F95672B3724")]
    public interface IKSoTipse
    {
        #region Setup AppServer
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        #endregion
    }
    #endregion
}
