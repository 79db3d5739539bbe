/*
 * Declares the COM-visible contract, under a fixed GUID, that COM clients use to reach KNmAsniv
 * beyond the Midas calls. The implementing class builds its channel in Set_Appserver and forwards
 * the other members to the remote service.
 */
namespace KNmAsnivBD
{
    using System.Runtime.InteropServices;

    [Guid("BCECEC83-5197-4922-84C7-39417C2709B0")]
    [ComVisible(true)]
    public interface IKNmAsniv
    {
        void Set_Appserver(string host, string port);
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
