/*
 * Declares the COM-visible contract that COM clients use to reach a remote service. A client first
 * points the object at a server and port, then logs in, then passes variant payloads that the
 * implementation casts to object arrays. Several methods return an int status together with out
 * data and an error string.
 */
using System.Runtime.InteropServices;
using System;
using Midas;
using System.ServiceModel;
using System.Xml.Serialization;

namespace KSoProgiBD
{
    [ComVisible(true)]
    [Guid("71D78415-E4B1-47C8-A3AD-26E9296BFAA7")]
    public interface IKSoProgi
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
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
