// Does the COM host's part: creates KSoTipse, connects, logs in, calls each member of IKSoTipse
// and IAppServer once with a small sample, prints each answer, and disposes it.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KSoTipseBD;
using Midas;

class Example
{
    /// <summary>
    /// Turns a COMException into its message so that one failing member does not stop the run. It
    /// also flattens one level of nesting, so { {1, "Ana"}, 2 } prints as [[1, Ana], 2].
    /// </summary>
    static void Show(string name, Func<object> call)
    {
        object lvAnswer;
        try
        {
            lvAnswer = call();
        }
        catch (COMException e)
        {
            lvAnswer = "COMException: " + e.Message;
        }
        object[] lvItems = lvAnswer as object[];
        Console.WriteLine(name + ": " + (lvItems == null ? lvAnswer : "[" + string.Join(", ", lvItems.Select(i => i is object[] ? "[" + string.Join(", ", (object[])i) + "]" : i)) + "]"));
    }

    static void Main(string[] args)
    {
        KSoTipse lvKSoTipse = new KSoTipse();
        IKSoTipse lvApp = lvKSoTipse;
        IAppServer lvProvider = lvKSoTipse;
        object lvOut = null, lvOwner = null, lvParams;
        string lvError = null;
        int lvCount = 0;

        // args[0] is the host, args[1] the port and args[2] the user, and fewer arguments throw
        // before anything is sent. Set_Appserver must come before ProgramLogin.
        lvApp.Set_Appserver(args[0], args[1]);
        Show("ProgramLogin", () => lvApp.ProgramLogin(new object[] { args[2] }, out lvOut, out lvError) + " " + lvError);
        // Each call runs inside Show, so this line reads the lvOut that the call above just
        // filled. Keep each pair in order.
        Show("  datos", () => lvOut);
        Show("Generic", () => lvApp.Generic(new object[] { "uno", 2 }, out lvOut));
        Show("  datos", () => lvOut);
        Show("BuscarFechaServidor", () => lvApp.BuscarFechaServidor());
        Show("ActualizarSalidas", () => { lvApp.ActualizarSalidas("NOM001"); return "hecho"; });
        Show("BuscarPathProgramaArreglo", () => { lvApp.BuscarPathProgramaArreglo(new object[] { "NOM001", "CON002" }, "modo=1", "ADM", "U01", out lvOut); return lvOut; });
        Show("GenerarRMT", () => lvApp.GenerarRMT(new object[] { "ENE", "FEB", "MAR" }));
        Show("AsignaEmpresa", () => { lvApp.AsignaEmpresa(new object[] { "EMP01" }); return "hecho"; });
        Show("EjecutarSQL", () => lvApp.EjecutarSQL(new object[] { "SELECT 1" }, out lvOut, out lvError) + " " + lvError);
        // GetType() relies on KSoTipse answering DBNull.Value rather than null. Show does not
        // catch a NullReferenceException.
        Show("AS_ApplyUpdates", () => lvProvider.AS_ApplyUpdates("Empleados", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out lvCount, ref lvOwner).GetType().Name + ", errores " + lvCount);
        Show("AS_GetProviderNames", () => lvProvider.AS_GetProviderNames());
        lvParams = new object[] { "activo" };
        Show("AS_GetRecords", () => lvProvider.AS_GetRecords("Empleados", -1, out lvCount, 0, "", ref lvParams, ref lvOwner));
        Show("  registros", () => lvCount);
        lvParams = 7;
        Show("AS_Execute", () => { lvProvider.AS_Execute("Empleados", "UPDATE", ref lvParams, ref lvOwner); return "hecho"; });
        Show("AS_GetParams", () => lvProvider.AS_GetParams("Empleados", ref lvOwner));
        Show("AS_RowRequest", () => lvProvider.AS_RowRequest("Empleados", new object[] { 1, "Ana" }, 0, ref lvOwner));
        Show("AS_DataRequest", () => lvProvider.AS_DataRequest("Empleados", new object[] { "dato" }));
        lvKSoTipse.Dispose();
        Console.WriteLine("Dispose: conexión cerrada");
    }
}
