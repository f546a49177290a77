// Converts a PDF into DXF (or DWG) files, one per page:
//   dotnet run --project example -- <PIN> <input.pdf> <outDir> [DXF|DWG]
using System;
using System.IO;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: example <PIN> <input.pdf> <outDir> [DXF|DWG]");
    return 2;
}
var format = args.Length > 3 ? Enum.Parse<PDF2AutoCAD.Format>(args[3], true) : PDF2AutoCAD.Format.DXF;
try
{
    PDF2AutoCAD.Initialize(args[0]);
    var document = new PDF2AutoCAD.Document(args[1]);
    Console.WriteLine($"{args[1]}: {document.GetPagesNum()} pages");
    document.Convert(args[2], Path.GetFileNameWithoutExtension(args[1]), format);
    document.Close();
    PDF2AutoCAD.UnInitialize();
    Console.WriteLine($"written to {args[2]}");
    return 0;
}
catch (IXRORIO.Exception e)
{
    Console.Error.WriteLine($"failed: {e.GetErrorCode()} ({(uint)e.GetErrorCode()})");
    return 1;
}
