/*
 * Builds a three-level assembly of plain-text part files in a temporary folder, runs Program's
 * collection and report steps on its root component in that order, and compares the two report
 * files written beside the top part, with line endings normalised to "\n"; a second test checks
 * the unload option Program returns.
 */
using System;
using System.IO;
using NXOpen;
using Xunit;

public class ProgramTests
{
    [Fact]
    public void WritesBothReportsForAThreeLevelAssembly()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "top.prt"),
            "attribute|Design Tracking Properties|Author|Ann\n" +
            "component|sub.prt|1 2 3|1 0 0 0 1 0 0 0 1\n\n" +
            "component|bolt.prt|0 0 5|0 -1 0 1 0 0 0 0 1\n");
        File.WriteAllText(Path.Combine(dir, "sub.prt"),
            "attribute|User Defined Properties|Material|Steel\n" +
            "attribute|Other|Hidden|x\n" +
            "component|bolt.prt|4 0 0|1 0 0 0 1 0 0 0 1\n" +
            "component|gone.prt|0 0 7|1 0 0 0 1 0 0 0 1\n");
        File.WriteAllText(Path.Combine(dir, "bolt.prt"), "attribute||Material|Brass\n");
        string top = Path.Combine(dir, "top.prt");

        new Program();
        PartLoadStatus status;
        Part part = Session.GetSession().Parts.Open(top, out status);
        var root = (NXOpen.Assemblies.Component)NXOpen.Utilities.NXObjectManager.Get(
            NXOpen.UF.UFSession.GetUFSession().Assem.AskRootPartOcc(part.Tag));
        Program.CollectPartQuantities(root);
        Program.propertiesList.Add("File Name");
        Program.ReportPropCompToWholeAsm(root);
        Program.ReportParentChildWithTransform(root);
        Program.WriteResultsToFile(top);

        // Only the Author and Material columns appear, so the "Other" attribute from sub is left
        // out of this report.
        Assert.Equal("File Name|Author|Material\ntop|Ann|\nsub||Steel\nbolt||Brass\ngone||\n",
            File.ReadAllText(Path.Combine(dir, "top_Section1.txt")).Replace("\r\n", "\n"));
        // Each matrix is row-major with the origin closing each row: top's bolt line, orientation
        // 0 -1 0 1 0 0 0 0 1 at origin 0 0 5, gives 0 -1 0 0, 1 0 0 0, 0 0 1 5, 0 0 0 1.
        Assert.Equal("Parent Name|Child Name|Transformation Matrix|Quantity\n" +
            "top|sub|1 0 0 1 0 1 0 2 0 0 1 3 0 0 0 1|1\n" +
            "sub|bolt|1 0 0 4 0 1 0 0 0 0 1 0 0 0 0 1|2\n" +
            "sub|gone|1 0 0 0 0 1 0 0 0 0 1 7 0 0 0 1|1\n" +
            "top|bolt|0 -1 0 0 1 0 0 0 0 0 1 5 0 0 0 1|2\n",
            File.ReadAllText(Path.Combine(dir, "top_Section2.txt")).Replace("\r\n", "\n"));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void UnloadsExplicitly()
    {
        Assert.Equal((int)Session.LibraryUnloadOption.Explicitly, Program.GetUnloadOption(""));
    }
}
