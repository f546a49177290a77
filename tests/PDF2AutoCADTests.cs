/*
 * Exercises the PDF2AutoCAD wrapper against the native library. xUnit builds a new class instance
 * for every test, so the constructor and Dispose run around each one. The constructor unlocks the
 * licence state, and Dispose removes that test's temp folder. Tests build tiny PDFs, then check
 * either the files a conversion writes or the code carried by an IXRORIO.Exception. Tests that
 * call UnInitialize still start the next test unlocked.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;
using ErrorCode = IXRORIO.Exception.ErrorCode;

// The engine stand-in holds one process-wide state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PDF2AutoCADTests : IDisposable
{
    // Test-only export of the engine stand-in: the state behind the licence check, with no PIN.
    [DllImport("PDF2AutoCAD.dll", EntryPoint = "StandInUnlock")]
    static extern void StandInUnlock();

    /// <summary>
    /// A random folder name keeps each test's files apart. Dispose deletes it recursively,
    /// including the "dwg" subfolder.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    public PDF2AutoCADTests() => StandInUnlock();

    public void Dispose() => Directory.Delete(dir, true);

    string Pdf(string name, int pages)
    {
        var path = Path.Combine(dir, name);
        // For pages = 2 this writes object 1 with /Count 2, then object 2 with "/Type /Page" and
        // object 3 with "/Type/Page". A correct page count therefore has to accept both spellings.
        var body = "%PDF-1.4\n1 0 obj << /Type /Pages /Count " + pages + " >> endobj\n";
        for (var i = 0; i < pages; i++)
            body += (i + 2) + " 0 obj << " + (i % 2 == 0 ? "/Type /Page" : "/Type/Page") + " /Parent 1 0 R >> endobj\n";
        File.WriteAllText(path, body + "%%EOF\n");
        return path;
    }

    /// <summary>
    /// Leaves out the source PDFs written into the same folder. It sorts the names so the
    /// comparison does not depend on the order the directory lists them.
    /// </summary>
    string[] Written(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).Where(n => !n.EndsWith(".pdf")).OrderBy(n => n).ToArray();

    /// <summary>
    /// Assert.Throws needs exactly this exception type and fails if nothing is thrown.
    /// </summary>
    static ErrorCode Code(Action call) => Assert.Throws<IXRORIO.Exception>(call).GetErrorCode();

    [Fact]
    public void LicenceRefusesEveryPinAndNothingConvertsBeforeIt()
    {
        // This undoes the constructor's unlock, so the PIN checks and the conversion below run
        // with no licence.
        PDF2AutoCAD.UnInitialize();
        Assert.Equal(ErrorCode.WrongParam, Code(() => PDF2AutoCAD.Initialize("")));
        Assert.Equal(ErrorCode.LMLInvalidPIN, Code(() => PDF2AutoCAD.Initialize("1234-5678")));
        Assert.Equal(ErrorCode.NotInitialized, Code(() => PDF2AutoCAD.Convert(Pdf("a.pdf", 1), dir, "a", PDF2AutoCAD.Format.DXF)));
    }

    [Fact]
    public void OneCallConvertWritesAFilePerPageInTheChosenFormat()
    {
        var pdf = Pdf("Zeichnung-ä.pdf", 3);
        PDF2AutoCAD.Convert(pdf, dir, "plan", PDF2AutoCAD.Format.DXF);
        // Each name is the prefix, an underscore, the 1-based page number and the extension of the
        // chosen format.
        Assert.Equal(new[] { "plan_1.dxf", "plan_2.dxf", "plan_3.dxf" }, Written(dir));

        var dwg = Directory.CreateDirectory(Path.Combine(dir, "dwg")).FullName;
        PDF2AutoCAD.Convert(pdf, dwg, "plan", PDF2AutoCAD.Format.DWG);
        Assert.Equal(new[] { "plan_1.dwg", "plan_2.dwg", "plan_3.dwg" }, Written(dwg));
    }

    [Fact]
    public void DocumentCountsItsPageObjects()
    {
        var document = new PDF2AutoCAD.Document(Pdf("two.pdf", 2));
        Assert.Equal(2u, document.GetPagesNum());
        document.Close();
    }

    [Fact]
    public void DocumentConvertsTheSelectedPages()
    {
        var document = new PDF2AutoCAD.Document(Pdf("three.pdf", 3));
        // Page numbers start at 1, so this yields only one_2.dxf. SelectPageRange(2, 3) includes
        // both ends, and after RemoveSelection every page is written.
        document.SelectPage(2);
        document.Convert(dir, "one", PDF2AutoCAD.Format.DXF);
        document.RemoveSelection();
        document.SelectPageRange(2, 3);
        document.Convert(dir, "range", PDF2AutoCAD.Format.DXF);
        document.RemoveSelection();
        document.Convert(dir, "all", PDF2AutoCAD.Format.DXF);
        document.Close();
        Assert.Equal(new[] { "all_1.dxf", "all_2.dxf", "all_3.dxf", "one_2.dxf", "range_2.dxf", "range_3.dxf" }, Written(dir));
    }

    [Fact]
    public void CloseTwiceIsHarmlessAndUnInitializeEndsTheSession()
    {
        var pdf = Pdf("one.pdf", 1);
        var document = new PDF2AutoCAD.Document(pdf);
        document.Close();
        document.Close();
        // The Document is unreachable once the lambda returns, so the collection at the end can
        // reclaim it after the session has ended.
        new Action(() => new PDF2AutoCAD.Document(pdf))(); // left open and dropped
        PDF2AutoCAD.UnInitialize();
        Assert.Equal(ErrorCode.NotInitialized, Code(() => new PDF2AutoCAD.Document(pdf)));
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

    [Fact]
    public void FailingNativeCallsSurfaceTheirCode()
    {
        File.WriteAllText(Path.Combine(dir, "text.pdf"), "not a PDF");
        Assert.Equal(ErrorCode.PCVFileOpen, Code(() => new PDF2AutoCAD.Document(Path.Combine(dir, "missing.pdf"))));
        Assert.Equal(ErrorCode.UnrecognizedFileType, Code(() => new PDF2AutoCAD.Document(Path.Combine(dir, "text.pdf"))));

        var document = new PDF2AutoCAD.Document(Pdf("three.pdf", 3));
        // The document has three pages, so page 4 is outside the range.
        Assert.Equal(ErrorCode.PCVOutOfRange, Code(() => document.SelectPage(4)));
        // A missing output folder is not created; the conversion fails with PCVFileCreate.
        Assert.Equal(ErrorCode.PCVFileCreate, Code(() => document.Convert(Path.Combine(dir, "missing"), "x", PDF2AutoCAD.Format.DXF)));
        document.Close();
    }
}
