/*
 * A COM-visible interface, under a fixed GUID, for the service calls that are not Midas IAppServer
 * members. Parameters typed object carry variants that the implementing class casts or wraps into
 * arrays.
 */
namespace KNmCtaCoBD
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [GuidAttribute("C2590F6A-EB47-4D5A-9E9E-BC1B2E6EE29E")]
    public interface IKNmCtaCo
    {
        /// <summary>
        /// The implementing class creates its service channel only here, so this must be called
        /// before any other member.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
