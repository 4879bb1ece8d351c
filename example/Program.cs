// Does a COM client's part: creates KNmIngreBD.KNmIngre by its ProgId and calls it through
// IKNmIngre and Midas.IAppServer.
// Usage: Example.exe host:port service user password text
using System;
using System.Text;
using KNmIngreBD;
using Microsoft.VisualBasic;

class Program
{
    static void Main(string[] args)
    {
        // An empty server name makes CreateObject create the component on this machine.
        object component = Interaction.CreateObject("KNmIngreBD.KNmIngre", "");
        IKNmIngre ingre = (IKNmIngre)component;
        // Both casts refer to the one component; no second instance is created.
        Midas.IAppServer appServer = (Midas.IAppServer)component;

        ingre.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        // User and password go as a two-element array; 0 means the login was accepted.
        int login = ingre.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + error);

        object ownerData = null;
        int errorCount;
        // The text is sent as UTF-8 bytes under the provider name Example, which the read below
        // uses as well.
        appServer.AS_ApplyUpdates("Example", Encoding.UTF8.GetBytes(args[4]), 0, out errorCount, ref ownerData);
        object parameters = DBNull.Value;
        int recsOut;
        // A Count of -1 asks for all records; the result is cast to byte[] so it can be decoded
        // back to text.
        byte[] packets = (byte[])appServer.AS_GetRecords("Example", -1, out recsOut, 0, "", ref parameters, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + recsOut + " " + Encoding.UTF8.GetString(packets));
        Console.WriteLine("BuscarFechaServidor: " + ingre.BuscarFechaServidor());
        ((IDisposable)component).Dispose();
    }
}
