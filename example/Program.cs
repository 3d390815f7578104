// Does the COM host's part: dotnet run --project example -- HOST PORT USER PASSWORD [SQL ...]
using System;
using System.Linq;
using KNmGirteBD;

// Set_Appserver runs before ProgramLogin so the login has an address to connect to.
KNmGirte girte = new KNmGirte();
girte.Set_Appserver(args[0], args[1]);
// ProgramLogin takes the user and password in an object array. Only code 0 with an empty error
// lets the SQL and provider reads below run.
int code = girte.ProgramLogin(new object[] { args[2], args[3] }, out object data, out string error);
Console.WriteLine($"ProgramLogin: {code} {Show(data)} {error}");
if (code == 0 && string.IsNullOrEmpty(error))
{
    foreach (string sql in args.Skip(4))
    {
        code = girte.EjecutarSQL(new object[] { sql }, out data, out error);
        Console.WriteLine($"EjecutarSQL {sql}: {code} {Show(data)} {error}");
    }
    // AS_GetProviderNames returns one comma-separated string. RemoveEmptyEntries makes an empty
    // list give no providers, so nothing is read.
    foreach (string provider in ((string)girte.AS_GetProviderNames()).Split(',', StringSplitOptions.RemoveEmptyEntries))
    {
        object parameters = DBNull.Value, ownerData = null;
        object rows = girte.AS_GetRecords(provider, -1, out int count, 0, null, ref parameters, ref ownerData);
        Console.WriteLine($"AS_GetRecords {provider}: {count} {Show(rows)}");
    }
}
girte.Dispose();

// Prints object arrays in braces, recursing into nested ones: one row of 1 and Ana prints {{1,
// Ana}}. Any other value goes through Convert.ToString, so null prints as empty.
static string Show(object value) => value is object[] items ? "{" + string.Join(", ", items.Select(Show)) + "}" : Convert.ToString(value);
